/*
 * A Safelog_Countries row; Safelogs reads Cou1 and MasterId for state lookups.
 */
namespace SimPlatesUltra.Core
{
    public class Safelog
    {
        public int CountryID;
        public string Abbrev;
        public string Cou1;
        public string Cou2;
        public int Adds;
        public int Canonical;
        public int MasterId;
    }
}
