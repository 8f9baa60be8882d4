/*
 * Loads Safelog_Countries rows into vecSafelog, then maps a US state name to a MasterId in memory,
 * or a MasterId to a country code by query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vici.CoolStorage;

namespace SimPlatesUltra.Core
{
    public class Safelogs
    {
        const string baseSqlQuery = "SELECT CountryID, Abbrev, Cou1, Cou2, Adds, Canonical, MasterId FROM Safelog_Countries";
        public List<Safelog> vecSafelog = new List<Safelog>();
        public void Initial() 
        {
            var list = CSDatabase.RunQuery<Safelog>(baseSqlQuery);
            foreach(var log in list)
            {
                vecSafelog.Add(log);
            }
        }

        public string GetCountryShort(int nCode) 
        {
            var list = CSDatabase.RunQuery<SimplatesCountry>(String.Format("Select * from Simplates_Countries JOIN Safelog_Countries on Safelog_Countries.Cou2 = upper(Simplates_Countries.Country) WHERE MasterId > 0 AND MasterId = {0} GROUP BY Country", nCode));
            // An empty result, as for any code of 0 or less, makes this index throw.
            return list[0].CountryCode;
        }

        public int GetCountryCodeFromUSState(string strUSState) 
        {
            // Exact, case-sensitive match on Cou1. Returns 0 when no row matches or Initial has
            // not run.
            for (int i = 0; i < vecSafelog.Count; i++ )
            {
                if (vecSafelog[i].Cou1.Equals(strUSState))
                {
                    return vecSafelog[i].MasterId;
                }
            }
            return 0;
        }
    }
}
