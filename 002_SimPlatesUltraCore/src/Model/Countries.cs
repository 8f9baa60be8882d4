namespace SimPlatesUltra.Core.Model
{
    /// <summary>
    /// The areas open in the demo (see SimPlatesHelper.IsHawaiiOrIcelandCountry): the state
    /// Hawaii and the country Iceland.
    /// </summary>
    public enum Countries
    {
        Hawaii = 32,
        Iceland = 10090
    }
}
