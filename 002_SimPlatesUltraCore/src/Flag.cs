/*
 * Holds one flag row: a country's flag file, plus fields for US-airport and US-state flags.
 */
namespace SimPlatesUltra.Core
{
    public class Flag
    {
        public int CountryFlagId;
        public int CountryId;
        public string FileName;

        //US Airports
        public bool bUS;
        public int CountryID;

        //US States
        public int CountryStateID;
        public string CountryStateFileName;
    }
}
