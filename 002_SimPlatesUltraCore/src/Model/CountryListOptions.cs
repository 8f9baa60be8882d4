namespace SimPlatesUltra.Core.Model
{
    /// <summary>
    /// Which country list a view shows: most viewed first, or A to Z.
    /// </summary>
    public enum CountryListOptions
    {
        COUNTRIESRECENT,
        COUNTRIESALFABET
    }
}
