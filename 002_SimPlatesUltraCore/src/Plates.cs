/*
 * Loads the plates for a set of airports from the CoolStorage database and gives each airport the
 * subset that matches a filter. Initialize must run first. It packs each plate's type columns and
 * newest flag into one bit mask, numbers repeated descriptions and groups the plates by airport id
 * in PlatesMap. FillAirport then reads PlatesMap and a filter Plate, whose Flags use the same bit
 * layout plus bit 0x200000 for plates of no type, and fills the airport's vecPlates.
 * FillAirportsVec does this for a list of airports, retrying any airport left empty under the
 * newest-only bit.
 */
using System;
using System.Collections.Generic;
using Vici.CoolStorage;

namespace SimPlatesUltra.Core
{
    public class Plates
    {
        /// <summary>
        /// Holds every plate loaded by the last Initialize, in query order (by DESCRIPTION).
        /// PlateById searches this list.
        /// </summary>
        private List<Plate> plateList = new List<Plate>();
        /// <summary>
        /// Holds the same plate objects grouped by AIRPORTID, with each list in query order. An
        /// airport with no plates has no key at all, not an empty list.
        /// </summary>
        private Dictionary<int, List<Plate>> platesMap = new Dictionary<int, List<Plate>>();
        /// <summary>
        /// Counts how often each "AIRPORTID/DESCRIPTION" key has been seen during Initialize, so
        /// repeats can be numbered. It is reset at the start of each Initialize.
        /// </summary>
        private Dictionary<string, int> PlatesDescription = new Dictionary<string, int>();

        public Plates()
        {
        }
        
        /// <summary>
        /// Scans PlateList in order and returns the first plate with that id. It returns null when
        /// nothing matches, including before Initialize or after a load that returned no rows.
        /// </summary>
        public Plate PlateById(int nId)
        {
            foreach (var plate in PlateList)
            {
                if (plate.PlateId == nId)
                {
                    return plate;
                }
            }
            return null;
        }

        /// <summary>
        /// Initialize appends its own WHERE and ORDER BY clauses to this column list, so the text
        /// must end at the table name.
        /// </summary>
        const string baseSqlQuery = "SELECT PlateId, AIRPORTID, DESCRIPTION, VOR, DME, ILS, MLS, GPS, RNAV, VISUAL, COPTER, " +
                 "NDB, LOC, AIRPORTDIAGRAM, LDA, DEP, TACAN, ARR, ALTMIN, RADMIN, TOMIN, LAHSO, PAR, SDF, PathToFile, isNewest FROM Plates";
        
        /// <summary>
        /// Replaces all loaded state: the three collections are cleared first, so plates from an
        /// earlier call for other airports are dropped, not merged. bOffline is not read here,
        /// because the offline choice is made in FillAirport. aFilter is read for its newest bit,
        /// so it must not be null.
        /// </summary>
        public void Initialize(List<Airport> vecAirports, Plate aFilter, bool bOffline)
        {
            PlatesDescription.Clear();
            PlatesMap.Clear();
            PlateList.Clear();
            // Collects the airport ids in input order. For ids 12 and 40, idVecStr becomes "12,40"
            // and the query reads WHERE AIRPORTID in (12,40).
            int[] ret = new int[vecAirports.Count];

            for (int i = 0; i < vecAirports.Count; i++)
            {
                ret[i] = vecAirports[i].AIRPORTID;
            }
            string idVecStr = string.Join(",", ret);

            // Sorting by DESCRIPTION decides which row of a repeated name stays unnumbered: the
            // first such row this query returns.
            var list = CSDatabase.RunQuery<Plate>(baseSqlQuery + " WHERE AIRPORTID in (" + idVecStr + ") ORDER BY DESCRIPTION");

            foreach (var plate in list)
            {
                // Worked example: a plate with ILS = 1, GPS = 1 and isNewest = 1 gets 0x4 | 0x10 |
                // 0x400000 = 0x400014. Bit 0x200000 is never set here, so a plate's mask never
                // matches the filter's no-type bit directly.
                int flags = 0;
                // Each type column, presumably 0 or 1, lands on the filter mask FillAirport tests
                // for it (VOR on 0x1, SDF on 0x100000). isNewest lands on 0x400000, the bit the
                // filter uses for "newest only".
                flags |=
                    plate.VOR << 0 | plate.DME << 1 | plate.ILS << 2 | plate.MLS << 3 | plate.GPS << 4 | plate.RNAV << 5 |
                    plate.VISUAL << 6 | plate.COPTER << 7 | plate.NDB << 8 | plate.LOC << 9 | plate.AIRPORTDIAGRAM << 10 | plate.LDA <<
                    11 | plate.DEP << 12 | plate.TACAN << 13 | plate.ARR << 14 | plate.ALTMIN << 15 | plate.RADMIN << 16 | plate.TOMIN << 17 | plate.LAHSO << 18 | plate.PAR << 19 | plate.SDF <<20 | plate.isNewest<<22;
                // Besides bDownloaded, Flags is the only part of the plate that the offline branch
                // of FillAirport tests.
                plate.Flags = flags;

                // The query orders by DESCRIPTION, so duplicate names run consecutively and
                // receive a numbered suffix, counted per airport.
                string key = plate.AIRPORTID + "/" + plate.DESCRIPTION;
                // The key is built from the description before any suffix is added, so every
                // repeat of a name at one airport counts against the same key.
                if (PlatesDescription.ContainsKey(key))
                    PlatesDescription[key] = PlatesDescription[key] + 1;
                else
                    PlatesDescription[key] = 1;
                // When the filter has the newest-only bit set, names are left bare. Example:
                // airport 7 has three rows "ILS RWY 9". Without that bit, the first stays as is
                // and the next two get grey "#2" and "#3" suffixes. The suffix changes DESCRIPTION
                // on the plate object itself, so both PlateList and PlatesMap show it.
                if (PlatesDescription[key] != 1 && (aFilter.Flags & 0x400000) <= 0)
                    plate.DESCRIPTION = plate.DESCRIPTION + " <span style='color:#cccccc'>#" +
                                        PlatesDescription[key].ToString() + "</span>";

                // Each plate goes into both PlateList and its airport's list in PlatesMap, as the
                // same object.
                PlateList.Add(plate);
                // The first plate of an airport creates that airport's list, and later plates
                // append to it, keeping query order.
                if (PlatesMap.ContainsKey(plate.AIRPORTID))
                    PlatesMap[plate.AIRPORTID].Add(plate);
                else
                {
                    List<Plate> temp = new List<Plate>();
                    temp.Add(plate);
                    PlatesMap[plate.AIRPORTID] = temp;
                }
            }
        }

        /// <summary>
        /// Fills each airport's vecPlates through FillAirport. If the filter asks for newest plates
        /// only and nothing matched, it fills the airport again with that bit removed, so the
        /// airport shows all matching plates of its types instead of none. Initialize must already
        /// have run for these airports.
        /// </summary>
        public void FillAirportsVec(List<Airport> vecAirports, Plate aFilter, bool bOffline)
        {
            for (int i = 0; i < vecAirports.Count; i++)
            {
                FillAirport(vecAirports[i], aFilter, bOffline);
                if (vecAirports[i].vecPlates.Count == 0 && (aFilter.Flags & 0x400000)>0)
                {
                    Plate temp = new Plate();
                    // Subtraction works as bit clearing here only because the check above has just
                    // confirmed the bit is set. Example: filter 0x400004 becomes 0x000004, meaning
                    // ILS plates of any age. The new Plate carries only Flags, which is all
                    // FillAirport reads from the filter. In offline mode the retry gives the same
                    // result, because that path masks the newest bit out.
                    temp.Flags = aFilter.Flags - 0x400000;
                    FillAirport(vecAirports[i], temp, bOffline);
                }
            }
        }

        /// <summary>
        /// Rebuilds aAirport.vecPlates from scratch, using the plates Initialize grouped under its
        /// id. Each plate is added at most once, in PlatesMap order.
        /// </summary>
        public void FillAirport(Airport aAirport, Plate aFilter, bool bOffline)
        {
            // Clearing first means a filter that matches nothing leaves an empty list, which is
            // what FillAirportsVec tests for its retry.
            aAirport.vecPlates.Clear();
            // An airport id missing from PlatesMap skips all matching and keeps the empty list.
            if (PlatesMap.ContainsKey(aAirport.AIRPORTID))
            {
                for (int i = 0; i < PlatesMap[aAirport.AIRPORTID].Count; i++)
                {
                    // Offline mode tests the packed Flags, while online mode reads the individual
                    // type columns instead.
                    if (bOffline)
                    {
                        // Offline mode tests only downloaded plates, comparing their stored type
                        // bits against the filter directly; the newest bit names no type. Plates
                        // with no type set always pass.
                        if (((PlatesMap[aAirport.AIRPORTID][i].Flags & aFilter.Flags & 0x3FFFFF) > 0 || (PlatesMap[aAirport.AIRPORTID][i].Flags & 0x3FFFFF) == 0 ) &&
                            PlatesMap[aAirport.AIRPORTID][i].bDownloaded)
                        {
                            // Example: with filter 0x000004, a downloaded plate with mask 0x400014
                            // gives 0x400014 & 0x4 & 0x3FFFFF = 0x4, so it is added. A plate with
                            // mask 0x400000 has no type bits and is added under any filter.
                            aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                        }
                    }
                    else
                    {
                        // tflag stays true until a type test adds the plate, and every later test
                        // checks it. A plate matching several selected types, say ILS and GPS, is
                        // therefore added once, by the first matching test in column order.
                        bool tflag = true;
                        // With the newest-only bit set, plates whose isNewest is not 1 are skipped
                        // entirely. The type tests inside repeat those of the else branch
                        // unchanged.
                        if ((aFilter.Flags & 0x400000) > 0)
                        {
                            if (PlatesMap[aAirport.AIRPORTID][i].isNewest == 1)
                            {
                                // Each column's filter bit matches the shift Initialize used for
                                // it, from 0x000001 for VOR up to 0x100000 for SDF. A column
                                // counts only when its value is exactly 1.
                                if ((aFilter.Flags & 0x000001) > 0 && PlatesMap[aAirport.AIRPORTID][i].VOR == 1)
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                    tflag = false;
                                }
                                if ((aFilter.Flags & 0x000002) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].DME == 1)
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                    tflag = false;
                                }
                                if ((aFilter.Flags & 0x000004) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].ILS == 1)
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                    tflag = false;
                                }
                                if ((aFilter.Flags & 0x000008) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].MLS == 1)
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                    tflag = false;
                                }
                                if ((aFilter.Flags & 0x000010) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].GPS == 1)
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                    tflag = false;
                                }
                                if ((aFilter.Flags & 0x000020) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].RNAV == 1)
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                    tflag = false;
                                }
                                if ((aFilter.Flags & 0x000040) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].VISUAL == 1)
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                    tflag = false;
                                }
                                if ((aFilter.Flags & 0x000080) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].COPTER == 1)
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                    tflag = false;
                                }
                                if ((aFilter.Flags & 0x000100) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].NDB == 1)
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                    tflag = false;
                                }
                                if ((aFilter.Flags & 0x000200) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].LOC == 1)
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                    tflag = false;
                                }
                                if ((aFilter.Flags & 0x000400) > 0 && tflag &&
                                    PlatesMap[aAirport.AIRPORTID][i].AIRPORTDIAGRAM == 1)
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                    tflag = false;
                                }
                                if ((aFilter.Flags & 0x000800) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].LDA == 1)
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                    tflag = false;
                                }
                                if ((aFilter.Flags & 0x001000) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].DEP == 1)
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                    tflag = false;
                                }
                                if ((aFilter.Flags & 0x002000) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].TACAN == 1)
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                    tflag = false;
                                }
                                if ((aFilter.Flags & 0x004000) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].ARR == 1)
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                    tflag = false;
                                }
                                if ((aFilter.Flags & 0x008000) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].ALTMIN == 1)
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                    tflag = false;
                                }
                                if ((aFilter.Flags & 0x010000) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].RADMIN == 1)
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                    tflag = false;
                                }
                                if ((aFilter.Flags & 0x020000) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].TOMIN == 1)
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                    tflag = false;
                                }
                                if ((aFilter.Flags & 0x040000) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].LAHSO == 1)
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                    tflag = false;
                                }
                                if ((aFilter.Flags & 0x080000) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].PAR == 1)
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                    tflag = false;
                                }
                                if ((aFilter.Flags & 0x100000) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].SDF == 1)
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                    tflag = false;
                                }

                                // Bit 0x200000 adds plates that have none of the 21 type columns
                                // equal to 1, and only if no type test above has already added
                                // them.
                                if ((aFilter.Flags & 0x200000) > 0 && tflag &&
                                    (PlatesMap[aAirport.AIRPORTID][i].VOR != 1
                                     && PlatesMap[aAirport.AIRPORTID][i].DME != 1
                                     && PlatesMap[aAirport.AIRPORTID][i].ILS != 1
                                     && PlatesMap[aAirport.AIRPORTID][i].NDB != 1
                                     && PlatesMap[aAirport.AIRPORTID][i].MLS != 1
                                     && PlatesMap[aAirport.AIRPORTID][i].GPS != 1
                                     && PlatesMap[aAirport.AIRPORTID][i].RNAV != 1
                                     && PlatesMap[aAirport.AIRPORTID][i].VISUAL != 1
                                     && PlatesMap[aAirport.AIRPORTID][i].COPTER != 1
                                     && PlatesMap[aAirport.AIRPORTID][i].LOC != 1
                                     && PlatesMap[aAirport.AIRPORTID][i].AIRPORTDIAGRAM != 1
                                     && PlatesMap[aAirport.AIRPORTID][i].LDA != 1
                                     && PlatesMap[aAirport.AIRPORTID][i].TACAN != 1
                                     && PlatesMap[aAirport.AIRPORTID][i].ARR != 1
                                     && PlatesMap[aAirport.AIRPORTID][i].ALTMIN != 1
                                     && PlatesMap[aAirport.AIRPORTID][i].RADMIN != 1
                                     && PlatesMap[aAirport.AIRPORTID][i].TOMIN != 1
                                     && PlatesMap[aAirport.AIRPORTID][i].LAHSO != 1
                                     && PlatesMap[aAirport.AIRPORTID][i].PAR != 1
                                     && PlatesMap[aAirport.AIRPORTID][i].SDF != 1
                                     && PlatesMap[aAirport.AIRPORTID][i].DEP != 1))
                                {
                                    aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                }
                            }
                        }
                        else
                        {
                            // Same chain as the newest-only branch, applied to every plate of the
                            // airport whatever its isNewest value.
                            if ((aFilter.Flags & 0x000001) > 0 && PlatesMap[aAirport.AIRPORTID][i].VOR == 1)
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                tflag = false;
                            }
                            if ((aFilter.Flags & 0x000002) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].DME == 1)
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                tflag = false;
                            }
                            if ((aFilter.Flags & 0x000004) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].ILS == 1)
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                tflag = false;
                            }
                            if ((aFilter.Flags & 0x000008) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].MLS == 1)
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                tflag = false;
                            }
                            if ((aFilter.Flags & 0x000010) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].GPS == 1)
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                tflag = false;
                            }
                            if ((aFilter.Flags & 0x000020) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].RNAV == 1)
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                tflag = false;
                            }
                            if ((aFilter.Flags & 0x000040) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].VISUAL == 1)
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                tflag = false;
                            }
                            if ((aFilter.Flags & 0x000080) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].COPTER == 1)
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                tflag = false;
                            }
                            if ((aFilter.Flags & 0x000100) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].NDB == 1)
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                tflag = false;
                            }
                            if ((aFilter.Flags & 0x000200) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].LOC == 1)
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                tflag = false;
                            }
                            if ((aFilter.Flags & 0x000400) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].AIRPORTDIAGRAM == 1)
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                tflag = false;
                            }
                            if ((aFilter.Flags & 0x000800) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].LDA == 1)
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                tflag = false;
                            }
                            if ((aFilter.Flags & 0x001000) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].DEP == 1)
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                tflag = false;
                            }
                            if ((aFilter.Flags & 0x002000) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].TACAN == 1)
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                tflag = false;
                            }
                            if ((aFilter.Flags & 0x004000) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].ARR == 1)
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                tflag = false;
                            }
                            if ((aFilter.Flags & 0x008000) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].ALTMIN == 1)
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                tflag = false;
                            }
                            if ((aFilter.Flags & 0x010000) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].RADMIN == 1)
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                tflag = false;
                            }
                            if ((aFilter.Flags & 0x020000) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].TOMIN == 1)
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                tflag = false;
                            }
                            if ((aFilter.Flags & 0x040000) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].LAHSO == 1)
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                tflag = false;
                            }
                            if ((aFilter.Flags & 0x080000) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].PAR == 1)
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                tflag = false;
                            }
                            if ((aFilter.Flags & 0x100000) > 0 && tflag && PlatesMap[aAirport.AIRPORTID][i].SDF == 1)
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                                tflag = false;
                            }

                            // Worked example: filter 0x200004 (ILS plus no-type) keeps a plate
                            // with ILS = 1 and GPS = 1 once, through the ILS test. It keeps a
                            // plate with all type columns 0 through this test, and drops a plate
                            // with only GPS = 1.
                            if (
                                (aFilter.Flags & 0x200000) > 0 && tflag &&
                                ( PlatesMap[aAirport.AIRPORTID][i].VOR != 1
                                  && PlatesMap[aAirport.AIRPORTID][i].DME != 1
                                  && PlatesMap[aAirport.AIRPORTID][i].ILS != 1
                                  && PlatesMap[aAirport.AIRPORTID][i].NDB != 1
                                  && PlatesMap[aAirport.AIRPORTID][i].MLS != 1
                                  && PlatesMap[aAirport.AIRPORTID][i].GPS != 1
                                  && PlatesMap[aAirport.AIRPORTID][i].RNAV != 1
                                  && PlatesMap[aAirport.AIRPORTID][i].VISUAL != 1
                                  && PlatesMap[aAirport.AIRPORTID][i].COPTER != 1
                                  && PlatesMap[aAirport.AIRPORTID][i].LOC != 1
                                  && PlatesMap[aAirport.AIRPORTID][i].AIRPORTDIAGRAM != 1
                                  && PlatesMap[aAirport.AIRPORTID][i].LDA != 1
                                  && PlatesMap[aAirport.AIRPORTID][i].TACAN != 1
                                  && PlatesMap[aAirport.AIRPORTID][i].ARR != 1
                                  && PlatesMap[aAirport.AIRPORTID][i].ALTMIN != 1
                                  && PlatesMap[aAirport.AIRPORTID][i].RADMIN != 1
                                  && PlatesMap[aAirport.AIRPORTID][i].TOMIN != 1
                                  && PlatesMap[aAirport.AIRPORTID][i].LAHSO != 1
                                  && PlatesMap[aAirport.AIRPORTID][i].PAR != 1
                                  && PlatesMap[aAirport.AIRPORTID][i].SDF != 1
                                  && PlatesMap[aAirport.AIRPORTID][i].DEP != 1 ))
                            {
                                aAirport.vecPlates.Add(PlatesMap[aAirport.AIRPORTID][i]);
                            }
                        }                        
                    }
                }
            }
        }
        
        /// <summary>
        /// Has a public setter. Initialize clears and fills whichever list is assigned here, and
        /// PlateById searches it.
        /// </summary>
        public List<Plate> PlateList {
            get { return plateList; }
            set { plateList = value; }
        }
        /// <summary>
        /// Assigning a different map here changes what FillAirport reads. Initialize clears and
        /// refills whichever map is current.
        /// </summary>
        public Dictionary<int, List<Plate>> PlatesMap {
            get { return platesMap; }
            set { platesMap = value; }
        }
        public bool IsReady { get; set; }
    }
}
