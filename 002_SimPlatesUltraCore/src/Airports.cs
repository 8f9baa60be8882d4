/*
 * Loads Airport lists from the CoolStorage database that DataManager connects, choosing the SQL by
 * the country id passed in. FillBySearch treats the ids 10000 and 10199 specially and
 * FillByCountry treats 10199 specially, and both pass their results through ReplaceStates.
 * ReplaceStates needs Initialize to have loaded mFlagStates first. The other Fill methods run one
 * query each and return the rows as read. GetHTML fetches a page over HTTP and does not touch the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vici.CoolStorage;
using System.Net;



namespace SimPlatesUltra.Core
{
    public class Airports
    {
        /// <summary>
        /// Country lookup used by ReplaceStates; Initialize must load it before any Fill method
        /// that calls ReplaceStates.
        /// </summary>
        private FlagsStates mFlagStates = new FlagsStates();

        /// <summary>
        /// Column list shared by the FillBySearch queries for ids other than 10199; a WHERE clause
        /// is appended to it.
        /// </summary>
        private const string baseSqlQuery = "SELECT Airports.AIRPORTID, Airports.FAAAirportID, Airports.ICAOAirportID, Airports.IATAAIRPORTID, Airports.CountryID, Airports.City, Airports.State, Airports.strAirport, Airports.Latitude, Airports.Longitude, Airports.Altitude, Airports.URL FROM Airports";

        

        /// <summary>
        /// Must be called before any other operation is done with ths class instance.
        /// </summary>
        public void Initialize()
        {
            mFlagStates.Initialize();
        }
        

        /// <summary>
        /// Rewrites only entries whose CountryID is 10199, giving each the code that mFlagStates
        /// returns for its State; other entries are left as they are.
        /// </summary>
        public void ReplaceStates(ref List<Airport> vecAirports)
        {
            for (int i = 0; i < vecAirports.Count; i++)
            {
                if (vecAirports[i].CountryID == 10199)
                {
                    vecAirports[i].CountryID = mFlagStates.GetCountryCodeFromState(vecAirports[i].State);
                }
            }
        }

        /// <summary>
        /// Returns airports whose city, FAA, ICAO or IATA code, or name matches searchText. The id
        /// picks one of three exclusive branches. With 10000 the text may match anywhere ("%KS%"
        /// finds "PARKS"); with 10199 and with every other id it must match as a prefix ("KS%").
        /// Results are ordered by name and then passed through ReplaceStates.
        /// </summary>
        public List<Airport> FillBySearch(string searchText, int CountryId)
        {
            List<Airport> lAirports = new List<Airport>();
            Boolean states = false;
            if (CountryId == 10000)
            {
                foreach (Airport airport in CSDatabase.RunQuery<Airport>(baseSqlQuery+
                    " WHERE City Like @search or FAAAirportID Like @search or ICAOAirportID Like @search or IATAAIRPORTID Like @search or strAirport Like @search ORDER BY strAirport",
                    "@search", "%" + searchText + "%"))
                {
                    lAirports.Add(airport);
                }

            }
            if(CountryId!=10199 && CountryId != 10000)
            {
                // Finds the US_State row whose name equals this country's Cou1 value; the GROUP BY
                // on the single MasterId leaves at most one row. CountryId is an int, so
                // concatenating it adds only digits to the SQL.
                State[] linkedStates = CSDatabase.RunQuery<State>("SELECT US_State.* FROM Safelog_Countries, US_State Where Safelog_Countries.Cou1 = US_State.strName and Safelog_Countries.MasterId = "+
                    CountryId.ToString()+ " GROUP BY Safelog_Countries.MasterId  ORDER BY US_State.strName");
				foreach (var state in linkedStates)
				{
					// Only linkedStates[0] is tested, so any returned row sets states.
					if(linkedStates[0]!=null)
                    {
                        states = true;
                    }
				}
                string whereClause = "";
                Airport[] matches;
                // Without a linked state, only the country's own airports match. With one,
                // airports whose State equals that state's strCode match as well: a country tied
                // to a state with code "XY" also returns airports stored with State "XY".
                if (!states)
                {
                    whereClause = string.Format(" Where CountryID={0} and (City Like @search or FAAAirportID Like @search or ICAOAirportID Like @search or IATAAIRPORTID Like @search or strAirport Like @search)  ORDER BY strAirport", CountryId);
                    matches = CSDatabase.RunQuery<Airport>(baseSqlQuery+whereClause, "@search", searchText + "%");
                } else
                {
                    whereClause = string.Format(" Where (CountryID={0} or State = @state) and (City Like @search or FAAAirportID Like @search or ICAOAirportID Like @search or IATAAIRPORTID Like @search or strAirport Like @search)  ORDER BY strAirport", CountryId);
                    matches = CSDatabase.RunQuery<Airport>(baseSqlQuery+whereClause, "@state", linkedStates[0].strCode, "@search", searchText + "%");
                }

                foreach (Airport airport in matches)
				{

                    {
                        lAirports.Add(airport);
                    }

                }
            }
            // For 10199 the left joins keep every airport row. The filter admits airports with
            // CountryID 10199 and those whose country has Cou2 'UNITED STATES'.
            if (CountryId == 10199)
            {

                foreach (Airport airport in CSDatabase.RunQuery<Airport>(

                "select * FROM Airports left JOIN Safelog_Countries on Airports.CountryID = Safelog_Countries.CountryID left JOIN US_State ON Safelog_Countries.Cou1 = US_State.strName where (Airports.CountryID = 10199 OR Airports.CountryID in (SELECT CountryID from Safelog_Countries WHERE Cou2='UNITED STATES')) and (City Like @search or FAAAirportID Like @search or ICAOAirportID Like @search or IATAAIRPORTID Like @search or strAirport Like @search) ORDER BY strAirport",
                "@search", searchText + "%"
                ))
                {

                    {
                        lAirports.Add(airport);
                    }

                }
            }
            // Runs after every branch, so rows with CountryID 10199 from any query get their
            // country code from their State.
            ReplaceStates(ref lAirports);
            return lAirports;
        }

        /// <summary>
        /// Treats the id as a CountryStateId and matches airports by their State abbreviation. The
        /// inner join on Plates drops airports without plates, and GROUP BY gives one row per
        /// airport however many plates it has. CountryID is then overwritten with the state id, so
        /// callers see the id they asked for.
        /// </summary>
        public List<Airport> FillByStates(int CountryId)
        {
            List<Airport> lAirports = new List<Airport>();
            foreach (Airport airport in CSDatabase.RunQuery<Airport>("SELECT * FROM Airports a inner join CountryStates cs on cs.CountryStateAbbr=a.State inner join Plates p on p.airportid=a.airportid Where CountryStateId = "+CountryId.ToString()+" GROUP BY a.AIRPORTID  ORDER BY strAirport"))
            {
                airport.CountryID = CountryId;
                lAirports.Add(airport);
            }
            return lAirports;
        }
        /// <summary>
        /// Returns each airport of the country that has at least one plate, one row per airport, in
        /// no set order.
        /// </summary>
        public List<Airport> FillByPlates(int CountryId)
        {
            List<Airport> lAirports = new List<Airport>();
            foreach (Airport airport in CSDatabase.RunQuery<Airport>("SELECT * FROM Airports a inner join Plates p on p.airportid=a.airportid Where CountryID=" + CountryId.ToString() + " GROUP BY a.AIRPORTID"))
            {
                lAirports.Add(airport);
            }
            return lAirports;
        }

        /// <summary>
        /// Returns a list holding zero or one airport for the id.
        /// </summary>
        public List<Airport> FillByAirport(int AirportId)
        {
            List<Airport> lAirports = new List<Airport>();
            foreach (Airport airport in CSDatabase.RunQuery<Airport>("SELECT * FROM Airports Where AirportID=" + AirportId.ToString()+ " GROUP BY AIRPORTID"))
            {
                lAirports.Add(airport);
            }
            return lAirports;
        }

        /// <summary>
        /// Returns all airports of a country, ordered by name. For ids other than 10199, a few ids
        /// are read under another id, and each row's CountryID is then reset to the requested id.
        /// So asking with Flags.UKId reads rows stored under Flags.GBId but returns them labeled
        /// UKId.
        /// </summary>
        public List<Airport> FillByCountry(int CountryId)
        {
            List<Airport> lAirports = new List<Airport>();
            // Fix for United Kingdom, Myanmar(Burma), Timor-Leste(East Timor), North Macedonia(Macedonia)

            if (CountryId!=10199)
            {
			    int id = CountryId;
				if (id == Flags.UKId)
				{
					id = Flags.GBId;
				}
				else if (id == Flags.MyanmarId)
				{
					id = Flags.BurmaId;
				}
				else if (id == Flags.TimorLeseteId)
				{
					id = Flags.EastTimorId;
				}
				else if (id == Flags.NorthMacedoniaId)
				{
					id = Flags.MacedoniaId;
				}
				foreach (Airport airport in CSDatabase.RunQuery<Airport>("SELECT Airports.AIRPORTID, Airports.FAAAirportID, Airports.ICAOAirportID, Airports.IATAAIRPORTID, Airports.CountryID, Airports.City, Airports.State, Airports.strAirport, Airports.Latitude, Airports.Longitude, Airports.Altitude, Airports.URL FROM Airports Where CountryID=" + id.ToString() + " ORDER BY strAirport"))
                {
                    airport.CountryID = CountryId;
                    lAirports.Add(airport);
                }
            }
            // Same selection as the 10199 branch of FillBySearch but without the text filter;
            // ReplaceStates then fills in country codes from State.
            if (CountryId == 10199)
            {

                foreach (Airport airport in CSDatabase.RunQuery<Airport>(
                
                string.Format("select * FROM Airports left JOIN Safelog_Countries on Airports.CountryID = Safelog_Countries.CountryID left JOIN US_State ON Safelog_Countries.Cou1 = US_State.strName where Airports.CountryID = 10199 OR Airports.CountryID in (SELECT CountryID from Safelog_Countries WHERE Cou2='UNITED STATES') ORDER BY strAirport")))
                {
                    lAirports.Add(airport);
                }
            }
            ReplaceStates(ref lAirports);
            return lAirports;
        }


        /// <summary>
        /// Downloads the page as a string. Any exception, whether from the URL or the network, is
        /// caught and returns the fixed text "Error! Try again".
        /// </summary>
        public string GetHTML(string Url)
        {

            try
            {
                using (WebClient webClient = new WebClient())
                {
                    return webClient.DownloadString(Url);
                }

            }
            catch
            {
                return "Error! Try again";
            }
        }
    }
}
