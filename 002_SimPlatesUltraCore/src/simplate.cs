namespace SimPlatesUltra.Core
{
    /// <summary>
    /// This class is the row shape used by the country query in Safelogs.
    /// </summary>
    public class simplate
    {
        public int ID;
        public string CountryCode;
        public string Country;
        public string FlagFileName;
    }
}
