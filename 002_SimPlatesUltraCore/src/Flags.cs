/*
 * Builds the list of country flags shown for a view and answers id-to-file-name and
 * id-to-display-name lookups against it. The constructor picks one SQL query from the view and the
 * SimPlatesHelper.CountryList setting. Initial then runs that query, appends four extra flags with
 * high ids, and in recent mode rewrites ids through SortList. GetFlagPath and GetName scan the
 * list linearly by CountryId, and GetName turns a flag file name into a readable name with
 * Capitalize. State lookups by id or abbreviation query the CountryStates table directly instead
 * of the list.
 */
using System;
using System.Collections.Generic;
using System.Web;
using SimPlatesUltra.Core.Model;
using Vici.CoolStorage;

namespace SimPlatesUltra.Core
{
    public class Flags
    {
        
        //added support for United Kingdom UK = flag_united_kingdom.png
        public static int UKId = 19999999;
        /// <summary>
        /// Each id in the 1999999x range is paired with the database id declared after it;
        /// Navaids.FillByCountryId swaps the high id for its pair before querying the Navaids
        /// table.
        /// </summary>
        public static int GBId = 10198;

        //added support for Myanmar = flag_myanmar.png
        public static int MyanmarId = 19999998;
        public static int BurmaId = 10132;

        //added support for Timor_Lesete = flag_timor_lesete.png
        public static int TimorLeseteId = 19999997;
        public static int EastTimorId = 10059;

        //added support for North Macedonia = flag_north_macedonia.png
        public static int NorthMacedoniaId = 19999996;
        public static int MacedoniaId = 10365;

        public List<Flag> ListEntry
        {
            get
            {
                
                return mListEntry;
            }
        }


        /// <summary>
        /// Backing store for ListEntry; the getter returns this same list object, so callers see
        /// each refill done by Initial.
        /// </summary>
        private  List<Flag> mListEntry = new List<Flag>();
        /// <summary>
        /// Stays empty when the constructor gets a view other than PLATES, NAVAIDINFO or
        /// AIRPORTINFO; it is public, so a caller may change it before calling Initial again.
        /// </summary>
        public string baseSqlQuery = "";
    
        public Flags(ViewNames pSelectedMenuItem)
        {
            switch (pSelectedMenuItem)
            {
                case ViewNames.PLATES:
                    if (SimPlatesHelper.CountryList == CountryListOptions.COUNTRIESALFABET)
                    {
                        baseSqlQuery = "SELECT * FROM Country_Flag WHERE Country_Flag.hasPlates=1  ORDER BY Country_Flag.FileName";
                    }
                    else
                    {
                        // Recent mode joins view counts from safelog_countries with Country_Flag
                        // and adds every CountryStates row through UNION. It orders by ViewCount
                        // descending, with Cou2 breaking ties, and this branch also drops
                        // CountryID 0.
                        baseSqlQuery = "SELECT * FROM (SELECT sflc.CountryID, sflc.ViewCount, sflc.Cou2, cf.FileName FROM safelog_countries sflc " + 
                            " JOIN Country_Flag cf ON sflc.CountryID=cf.CountryId AND hasPlates =1 WHERE sflc.canonical=1 AND sflc.CountryID <>0) sfl UNION SELECT CountryStateID, CountryStateViewCount, CountryStateName, CountryStateFileName FROM [CountryStates]" +
                             " ORDER BY ViewCount DESC, cou2";
                        
                    }

                    
                    break;
                
                // Same two modes as PLATES but filtered on hasNavaids, and the recent query here
                // keeps CountryID 0.
                case ViewNames.NAVAIDINFO:
                    if (SimPlatesHelper.CountryList == CountryListOptions.COUNTRIESALFABET)
                    {
                        baseSqlQuery = "SELECT * FROM Country_Flag WHERE Country_Flag.hasNavaids=1 ORDER BY Country_Flag.FileName";
                    }
                    else
                    {
                        baseSqlQuery = "SELECT * FROM (SELECT sflc.CountryID, sflc.ViewCount, sflc.Cou2, cf.FileName FROM safelog_countries sflc " + 
                            " JOIN Country_Flag cf ON sflc.CountryID=cf.CountryId AND hasNavaids =1 WHERE sflc.canonical=1) sfl UNION SELECT CountryStateID, CountryStateViewCount, CountryStateName, CountryStateFileName FROM [CountryStates]" +
                             " ORDER BY ViewCount DESC, cou2";
                    }
                    break;
                // Airport info uses no has-filter; alphabetical mode selects only three columns.
                case ViewNames.AIRPORTINFO:
                    if (SimPlatesHelper.CountryList == CountryListOptions.COUNTRIESALFABET)
                    {
                        baseSqlQuery = "SELECT Country_Flag.CountryFlagId, Country_Flag.CountryId, Country_Flag.FileName FROM Country_Flag " +
                            " ORDER BY Country_Flag.FileName";
                    }
                    else
                    {
                        baseSqlQuery = "SELECT * FROM (SELECT sflc.CountryID, sflc.ViewCount, sflc.Cou2, cf.FileName FROM safelog_countries sflc " + 
                            " JOIN Country_Flag cf ON sflc.CountryID=cf.CountryId WHERE sflc.canonical=1) sfl UNION SELECT CountryStateID, CountryStateViewCount, CountryStateName, CountryStateFileName FROM [CountryStates]" +
                            " ORDER BY ViewCount DESC, cou2";
                    }
                    break;
            }
            
            Initial();
        }


        public void Initial()
        {
            // Clearing first makes repeated calls refill the list rather than append duplicates,
            // including the four fixed flags below.
            mListEntry.Clear();

            foreach (Flag theFlag in CSDatabase.RunQuery<Flag>(baseSqlQuery))
            {
                mListEntry.Add(theFlag);
            }

            //Add the United Kingdom!
            Flag UKFlag = new Flag
            {
                CountryID = UKId,
                CountryId = UKId,
                FileName = "flag_united_kingdom.png",
                bUS = false
            };
            // The fixed flags go after the query rows, so they sit at the end of the list in both
            // modes, outside file-name or view-count order. CountryID and CountryId are set alike
            // so every lookup matches them.
            mListEntry.Add(UKFlag);

            //now add the Myanmar here:
            Flag MyanmarFlag = new Flag
            {
                CountryID = MyanmarId,
                CountryId = MyanmarId,
                FileName = "flag_myanmar.png",
                bUS = false
            };
            mListEntry.Add(MyanmarFlag);


            //now add the Timor Lesete here:
            Flag TimorLeseteFlag = new Flag
            {
                CountryID = TimorLeseteId,
                CountryId = TimorLeseteId,
                FileName = "flag_timor_lesete.png",
                bUS = false
            };
            mListEntry.Add(TimorLeseteFlag);

            //now add the North Macedonia here:
            Flag NorthMacedoniaFlag = new Flag
            {
                CountryID = NorthMacedoniaId,
                CountryId = NorthMacedoniaId,
                FileName = "flag_north_macedonia.png",
                bUS = false
            };
            mListEntry.Add(NorthMacedoniaFlag);

            //if the combo box is in recent mode, we need to have order of the countries:
            if (SimPlatesHelper.CountryList == CountryListOptions.COUNTRIESRECENT)
            {
                SortList();
            }
            
        }

        /// <summary>
        /// Reorders nothing: it rewrites ids in place and leaves the order from the query's ORDER
        /// BY.
        /// </summary>
        public void SortList()
        {
            for (int i = 0; i < mListEntry.Count; i++)
            {
                // Rows with CountryID 10199 and a nonzero CountryStateID take the state id as
                // their CountryID.
                if (mListEntry[i].CountryID == 10199 && mListEntry[i].CountryStateID != 0)
                {
                    mListEntry[i].CountryID = mListEntry[i].CountryStateID;
                }

                // Every row then copies CountryID into CountryId, the field GetFlagPath and
                // GetName match on; without this the rewritten ids would not be found.
                mListEntry[i].CountryId = mListEntry[i].CountryID;
            }
        }



        /// <summary>
        /// Returns "flags/" plus the file name of the first entry whose CountryId equals nId; when
        /// none matches, the result is just "flags/".
        /// </summary>
        public string GetFlagPath(int nId)
        {
            string path = "flags/";
            string name = string.Empty;


            //need for Cocos Keeling islands:
            if (nId == 10377)
            {
                // Id 10377 gets a fixed file name and skips the list scan.
                name = "flag_cocos_islands.png";
            }
            else
            {
                for (int i = 0; i < mListEntry.Count; i++)
                {
                    if (mListEntry[i].CountryId == nId)
                    {
                        name = mListEntry[i].FileName;
                        break;
                    }
                }
            }

            path += name;

            return path;
        }


        /// <summary>
        /// Uppercases the first character and each character after '_' or a space, turns other
        /// underscores into spaces, and keeps the rest as given; "united_kingdom" becomes "United
        /// Kingdom". An empty string makes the [0] index throw.
        /// </summary>
        public string Capitalize(string strName)
        {
            string strNameFinal = "";
            string strNameTemp = strName.ToUpper();

            strNameFinal = strNameFinal + strNameTemp[0].ToString();
            for (int i = 1; i < strName.Length; i++)
            {
                if (strName[i - 1] == '_' || strName[i - 1] == ' ')
                {
                    strNameFinal = strNameFinal + strNameTemp[i].ToString();
                }
                else
                {
                    if (strName[i] == '_')
                    {
                        strNameFinal = strNameFinal + " ";

                    }
                    else
                    {
                        strNameFinal = strNameFinal + strName[i].ToString();
                    }

                }
            }

            // Replace changes every "Usa" in the string, not only the leading one: "usa_texas"
            // becomes "Usa Texas", then "USA Texas".
            if (strNameFinal.StartsWith("Usa"))
            {
                strNameFinal = strNameFinal.Replace("Usa", "USA");
            }

            return strNameFinal;
        }


        public string GetStateAbbr(int nId)
        {
            return CSDatabase.GetScalar<string>(string.Format("SELECT CountryStateAbbr FROM CountryStates WHERE CountryStateID={0}", nId));
        }

        public static int GetStateId(string abbr)
        {
            // Doubling single quotes keeps the abbreviation inside the SQL string literal; a null
            // abbr is formatted as an empty string.
            string safeAbbr = abbr == null ? null : abbr.Replace("'", "''");
            // LIKE without % still treats '_' and '%' inside the abbreviation as wildcards.
            return CSDatabase.GetScalar<int>(string.Format("SELECT CountryStateID FROM CountryStates WHERE CountryStateAbbr LIKE '{0}'", safeAbbr));
        }


        /// <summary>
        /// Both id 0 and an id absent from the list give "".
        /// </summary>
        public string GetName(int nId)
        {
            string strName = "";
            if (nId != 0)
            {
                for (int i = 0; i < mListEntry.Count; i++)
                {
                    if (mListEntry[i].CountryId == nId)
                    {
                        // The "USA " prefix survives only when the file name has no underscore
                        // after position 0; otherwise the branch below replaces it.
                        if (mListEntry[i].bUS)
                        {
                            strName = "USA " + mListEntry[i].FileName;
                        }
                        else
                        {
                            strName = mListEntry[i].FileName;
                        }
                        // The index is taken in the file name itself, which the substring below
                        // cuts; for "flag_france.png" index is 4 and length 15, giving 15-4-5 = 6
                        // characters, "france".
                        int index = mListEntry[i].FileName.IndexOf("_");
                        // index > 0 sends file names with no underscore, or only one at position
                        // 0, to the else branch.
                        if (index > 0)
                        {
                            string strName_part1 = mListEntry[i].FileName.Substring(index + 1, mListEntry[i].FileName.Length - index - 5);
                            strName = Capitalize(strName_part1);
                        }
                        else
                        {
                            // This branch keeps the extension; for a US entry, "texas.png" becomes
                            // "usa texas.png", then "Usa Texas.png", then "USA Texas.png".
                            strName = Capitalize(strName.ToLower());
                        }


                        return strName;
                    }
                }

            }

            return "";
        }
  
    }
    
}
