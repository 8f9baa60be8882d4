/*
 * Loads CountryStates rows (id, abbreviation, file name) into VecFlags, ordered by file name, and
 * answers lookups by scanning that list. Initialize must run first, because before it every lookup
 * finds nothing. Navaids uses GetCountryCodeFromState to turn a state abbreviation into a state
 * id. GetFlagPath and GetName map a state id to a flag path or a readable name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Vici.CoolStorage;
namespace SimPlatesUltra.Core
{
    public class FlagState
    {
        public int CountryStateID;
        public string CountryStateAbbr;
        public string CountryStateFileName;
        
    }

    public class FlagsStates
    {
        const string baseSqlQuery = "SELECT CountryStateID, CountryStateAbbr, CountryStateFileName FROM CountryStates ORDER BY CountryStateFileName";


        public List<FlagState> ListEntry { get { return mListEntry;
        } }
                                         
        private  List<FlagState> mListEntry = new List<FlagState>();
        private List<FlagState> vecFlags = new List<FlagState>();

        public List<FlagState> VecFlags
        {
            get {                
                return vecFlags; }
            set { vecFlags = value; }
        }

        public void Initialize()
        {
            // Clearing first lets Initialize be called again without duplicating rows.
            VecFlags.Clear();
            foreach (FlagState theFlag in CSDatabase.RunQuery<FlagState>(baseSqlQuery))
            {
                VecFlags.Add(theFlag);
            }

        }


        /// <summary>
        /// Exact, case-sensitive match on the abbreviation; the first match wins, and -1 means no
        /// row matched, including when the list is empty.
        /// </summary>
        public int GetCountryCodeFromState(string stateShort)
        {
            for (int i = 0; i < VecFlags.Count; i++)
            {
                if (VecFlags[i].CountryStateAbbr.Equals(stateShort))
                    return VecFlags[i].CountryStateID;

            }
            return -1;
        }


        public string GetFlagPath(int nId)
        {

            for (int i = 0; i < VecFlags.Count; i++)
            {
                if (VecFlags[i].CountryStateID == nId)
                {
                    string path = VecFlags[i].CountryStateFileName;
                    // These five ids use a separate image: "flag_x.png" becomes
                    // "flag_x_state.png", and any directory in the stored name is dropped.
                    if (vecFlags[i].CountryStateID == 13 ||
                        vecFlags[i].CountryStateID == 10 ||
                        vecFlags[i].CountryStateID == 3 ||
                        vecFlags[i].CountryStateID == 25 ||
                        vecFlags[i].CountryStateID == 50)
                    {
                        
                        path = Path.GetFileNameWithoutExtension(path) + "_state" + Path.GetExtension(path);

                    }

                    return "flags/" + path;
                }
            }

            // Null, not a bare "flags/", comes back for an unknown id, so callers must check for
            // it.
            return null;
        }
        /// <summary>
        /// Same rule as Flags.Capitalize, but only a leading "Usa " with the space is fixed here.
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
            
            if (strNameFinal.StartsWith("Usa "))
            {
                strNameFinal = strNameFinal.Replace("Usa ", "USA ");
            }
            
            return strNameFinal;
        }


        /// <summary>
        /// Strips the text up to the first underscore and the last four characters:
        /// "flag_new_york.png" gives "new_york", then "New York". With no underscore after position
        /// 0, the whole file name is lowercased and capitalized, extension included.
        /// </summary>
        public string GetName(int nId)
        {
            string strName = "";
            for (int i = 0; i < VecFlags.Count; i++)
            {
                if (VecFlags[i].CountryStateID == nId)
                {
                    strName = VecFlags[i].CountryStateFileName;
                    int index = strName.IndexOf("_");
                    if (index > 0)
                    {


                        string strName_part1 = VecFlags[i].CountryStateFileName.Substring(index + 1, VecFlags[i].CountryStateFileName.Length - index - 5);

                        strName = Capitalize(strName_part1);
                    }
                    else
                    {
                        strName = Capitalize(strName.ToLower());
                    }

                    return strName;
                }
            }

            // "?" marks an unknown id here, where Flags.GetName returns "".
            return "?";
        }
    }
}
