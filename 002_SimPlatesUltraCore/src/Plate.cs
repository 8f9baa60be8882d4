/*
 * Holds one plate's fields, with one int field per approach or chart category plus a Flags mask.
 * The static members describe 23 indexed options, 0 to 22, by display name. SetAll fills the Flags
 * mask with a fixed bit pattern.
 */
using System;
using Vici.CoolStorage;

namespace SimPlatesUltra.Core
{
    public class Plate
    {
            public int PlateId;
            public int AIRPORTID;
            public string DESCRIPTION;
            public int VOR;
            public int DME;
            public int ILS;
            public int MLS;
            public int GPS;
            public int RNAV;
            public int VISUAL;
            public int COPTER;
            public int NDB;
            public int LOC;
            public int AIRPORTDIAGRAM;
            public int LDA;
            public int DEP;
            public int TACAN;
            public int ARR;
            public int ALTMIN;
            public int RADMIN;
            public int TOMIN;
            public int LAHSO;
            public int PAR;
            public int SDF;
            public string PathToFile;
            public int Flags;
            public bool bDownloaded;
            public bool isFilePdf;
            public int isNewest;

            public void SetAll()
            {
                // 0x3FFFFF sets the low 22 bits, 0 through 21. Bit 22, the index of the last
                // option in GetFlagName, stays clear.
                Flags = 0x3FFFFF;
            }

            public static int GetNFlags()
            {
                // Matches the 23 cases, 0 to 22, that GetFlagName names.
                return 23;
            }

            public static string GetFlagName(int n)
            {
                switch (n)
                {
                    case 0: return "VOR";
                    case 1: return "DME";
                    case 2: return "ILS";
                    case 3: return "MLS";
                    case 4: return "GPS/GNSS";
                    case 5: return "RNAV";
                    case 6: return "VISUAL";
                    case 7: return "COPTER";
                    case 8: return "NDB";
                    case 9: return "LOC";
                    case 10: return "Airport Diagrams";
                    case 11: return "LDA";
                    case 12: return "SIDs/Departures";
                    case 13: return "TACAN";
                    case 14: return "STARs, Arrivals";
                    case 15: return "ALTMIN";
                    case 16: return "RADMIN";
                    case 17: return "TOMIN";
                    case 18: return "LAHSO";
                    case 19: return "Precision Approach RADAR (PAR)";
                    case 20: return "SDF";
                    case 21: return "Other Plates";
                    case 22: return "Show Newest Plates for a Given Country/Airport Only";

                }

                // Any index outside 0 to 22 gets "?".
                return "?";

            }

    }

}
