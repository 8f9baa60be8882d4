namespace SimPlatesUltra.Core
{
    /// <summary>
    /// A row of the Simplates_Countries table, as the country query in Safelogs reads it.
    /// </summary>
    public class SimplatesCountry
    {
        public int ID;
        public string CountryCode;
        public string Country;
        public string FlagFileName;
    }
}
