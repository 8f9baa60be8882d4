/*
 * Reads rows from the Navaids table by search text, navaid id, country id or state id, and returns
 * them as NavAid objects. FillBySearch and FillByNavaidId replace a CountryID of 10199 with a
 * state id looked up through the FlagsStates list that Initialize loads. Without Initialize, every
 * such row gets -1. FillByStateId sets the state id directly, and FillByCountryId first translates
 * the extra flag ids from Flags.
 */
using System;
using System.Collections.Generic;
using Vici.CoolStorage;
using SimPlatesUltra.Core;
using System.Net;

namespace SimPlatesUltra.Core
{
    public class NavAid
    {
        public int NavaidId;
        public string UniqueNavaidId;
        public string IDENT;
        public string NAVT;
        
        public string NAME;
        
        public string City;
        
        public string State;
                
        public string Channel;

        public string Frequency;
        
        public int Latitude;
        
        public int Longitude;
                
        public int Altitude;

        public string URL;

        public int CountryID;

    }



    public class Navaids
    {
        
        const string baseSqlQuery = "SELECT Navaids.NavaidId, Navaids.UniqueNavaidId, Navaids.IDENT, Navaids.NAVT, Navaids.NAME, Navaids.City, Navaids.State, Navaids.Channel, Navaids.Frequency, Navaids.Latitude, Navaids.Longitude, Navaids.Altitude, Navaids.URL, Navaids.CountryID FROM Navaids";
        
        public void Initialize()
        {
            mFlagStates.Initialize();
        }

        /// <summary>
        /// Only rows with CountryID 10199 change; their State must match a CountryStateAbbr
        /// exactly, or their CountryID becomes -1.
        /// </summary>
        public void ReplaceStates(ref List<NavAid> vecNavAid)
        {
            for (int i = 0; i < vecNavAid.Count;i++ )
            {
                if (vecNavAid[i].CountryID == 10199)
                {  vecNavAid[i].CountryID = mFlagStates.GetCountryCodeFromState(vecNavAid[i].State); }
            }
        }

        public List<NavAid> FillBySearch(string term)
        {
            List<NavAid> vecNavAid = new List<NavAid>();

            //added to fix the problem that cannot read single quote in query
            term = term.Replace("'", "''");

            // The term matches as a substring of IDENT, NAVT, NAME or City, sorted by NAME; a null
            // term makes Replace throw.
            foreach (NavAid theNavAids in CSDatabase.RunQuery<NavAid>(baseSqlQuery + string.Format(" WHERE IDENT LIKE '%{0}%' or NAVT LIKE '%{0}%' or NAME LIKE '%{0}%' or City LIKE '%{0}%' Order By NAME", term)))
            {
                vecNavAid.Add(theNavAids);                
            }
            ReplaceStates(ref vecNavAid);
            return vecNavAid;
        }

        public NavAid FillByNavaidId(int navaidId)
        {
            List<NavAid> vecNavAid = new List<NavAid>();

            // With no matching row, the [0] index below throws; with several, only the first is
            // used.
            NavAid[] theNavAidArray = CSDatabase.RunQuery<NavAid>(baseSqlQuery + string.Format(" WHERE NavaidId={0}", navaidId));
            vecNavAid.Add(theNavAidArray[0]);
            
            ReplaceStates(ref vecNavAid);
            return vecNavAid[0];
        }

        public List<NavAid> FillByCountryId(int countryID)
        {
            List<NavAid> vecNavAid = new List<NavAid>();

            // The four high ids set on the appended entries in Flags are swapped for their paired
            // ids before querying.
            if (countryID == Flags.UKId)
            {
                countryID =Flags.GBId;
            }
            else if (countryID == Flags.MyanmarId)
            {
                countryID = Flags.BurmaId;
            }
            else if (countryID == Flags.TimorLeseteId)
            {
                countryID = Flags.EastTimorId;
            }
            else if (countryID == Flags.NorthMacedoniaId)
            {
                countryID = Flags.MacedoniaId;
            }

            // ReplaceStates is not called here, so rows keep their stored CountryID.
            foreach (NavAid theNavAids in CSDatabase.RunQuery<NavAid>("SELECT Navaids.NavaidId, Navaids.UniqueNavaidId, Navaids.IDENT, Navaids.NAVT, Navaids.NAME, Navaids.City, Navaids.State, Navaids.Channel, Navaids.Frequency, Navaids.Latitude, Navaids.Longitude, Navaids.Altitude, Navaids.URL, Navaids.CountryID FROM Navaids WHERE Navaids.CountryID='" + countryID.ToString() + "' Order By Navaids.NAME"))
            {
                
                vecNavAid.Add(theNavAids);
            }
            return vecNavAid;
        }

        public List<NavAid> FillByStateId(int stateId)
        {
            List<NavAid> vecNavAid = new List<NavAid>();
            // Navaids join to their state by abbreviation, and each row's CountryID is overwritten
            // with stateId, so results carry the state id as ReplaceStates output does.
            foreach (NavAid theNavAids in CSDatabase.RunQuery<NavAid>("SELECT * FROM Navaids n inner join CountryStates cs on cs.CountryStateAbbr=n.State Where CountryStateId = " + stateId.ToString()))
            {
                theNavAids.CountryID = stateId;
                vecNavAid.Add(theNavAids);
            }
            return vecNavAid;
        }

        public string GetHTML(string Url)
        {
            WebClient client = new WebClient();

            // Blocks until the whole response body is downloaded and returns it as a string;
            // failures surface as exceptions from WebClient.
            return client.DownloadString(Url);
        }

       


        public List<NavAid> vecNavAids = new List<NavAid>();
        FlagsStates mFlagStates = new FlagsStates();
    }
}
