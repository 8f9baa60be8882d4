/*
 * Drives the chart views the way the pages do, through App: it opens a page, calls the entry
 * points a page calls, and checks the returned HTML by counting markers, reading their order and
 * looking for names. Called as App.Call, an entry point answers with an array whose first element
 * is the list's HTML and whose second is a heading or the view name. The view counters are read
 * straight from the database before and after a click. The offline half of the plate test builds
 * Plates and Airports directly and works through the shared SimPlatesHelper.PlatesFilter.
 */
using System.Linq;
using System.Text.RegularExpressions;
using SimPlatesUltra.Core;
using Vici.CoolStorage;
using Xunit;

namespace SimPlatesUltra.Tests
{
    /// <summary>
    /// Plates by country, airport plates, search, airport info and navaid info on the shipped
    /// database, called the way the pages call them.
    /// </summary>
    public class ChartTests
    {
        /// <summary>
        /// AllTypes sets bits 0 to 21, the single type bits the tests pick with 1 &lt;&lt; 2 and 1
        /// &lt;&lt; 21. NewestOnly is bit 22, just above them, so AllTypes | NewestOnly is
        /// 0x7FFFFF.
        /// </summary>
        private const int AllTypes = 0x3FFFFF;
        private const int NewestOnly = 0x400000;

        /// <summary>
        /// Regex.Escape makes the marker literal; unescaped, "onFlagClick(" would open a group with
        /// no close and throw. Matches do not overlap.
        /// </summary>
        private static int Count(string html, string text)
        {
            return Regex.Matches(html, Regex.Escape(text)).Count;
        }

        [Fact]
        public void RecentAndAlphabeticalCountryLists()
        {
            App.Open("Plates.htm");

            var recent = App.Call("GetRecentCountries");
            Assert.Equal("PLATES", (string)recent[1]);
            string html = (string)recent[0];
            Assert.Equal(10, Count(html, "onclick='onFlagClick("));
            // If either id were missing, IndexOf would give -1 and this order check could pass, so
            // the count on the next line and the ten flags above are needed too.
            Assert.True(html.IndexOf("onFlagClick(this,32)") < html.IndexOf("onFlagClick(this,10090)"));
            Assert.Equal(1, Count(html, "onFlagClick(this,32)"));
            Assert.Contains("flags/flag_hawaii.png", html);

            string u = App.Answer("GetCountriesByAlphabet", "U");
            Assert.Contains("<span>USA</span>", u);
            Assert.Contains("<span>United Kingdom</span>", u);
            Assert.DoesNotContain("Iceland", u);
            // A letter that matches no country still gives the empty table, not an empty string.
            Assert.Equal("<table class=\"tablePlates\"></table>", App.Answer("GetCountriesByAlphabet", "Q"));

            App.Open("Airports.htm");
            var airportInfo = App.Call("GetRecentCountries");
            Assert.Equal("AIRPORTINFO", (string)airportInfo[1]);
            // The same call in the airport info view names that view and lists 16 flags, against
            // 10 in the plates view.
            Assert.Equal(16, Count((string)airportInfo[0], "onclick='onFlagClick("));
        }

        [Fact]
        public void UsaGivesTheStatesAndAStateItsAirportsWithPlates()
        {
            App.Open("Plates.htm");

            var states = App.Call("OnCountryClick", 10199, AllTypes);
            Assert.Contains("onFlagClick(this,32)", (string)states[0]);
            Assert.Contains("<span>Hawaii</span>", (string)states[0]);
            Assert.Contains("<span>USA</span>", (string)states[1]);

            // The counter is read before and after the click, so the check holds whatever count
            // the database or earlier tests left.
            int viewsBefore = CSDatabase.GetScalar<int>("SELECT CountryStateViewCount FROM CountryStates WHERE CountryStateID = 32");
            var airports = App.Call("OnCountryClick", 32, AllTypes);
            Assert.Contains("onTableAirportRowClick(this, 1)", (string)airports[0]);
            Assert.Contains("KAHULUI", (string)airports[0]);
            // San Francisco is a USA airport (see the search in CoreTests), so its absence shows
            // that the list is cut to the clicked state.
            Assert.DoesNotContain("SAN FRANCISCO", (string)airports[0]);
            Assert.Contains("onFlagClick(this,10199)", (string)airports[1]);
            Assert.Contains("<span>HI</span>", (string)airports[1]);
            Assert.Equal(viewsBefore + 1, CSDatabase.GetScalar<int>("SELECT CountryStateViewCount FROM CountryStates WHERE CountryStateID = 32"));
        }

        [Fact]
        public void ACountryAndTheUnitedKingdomFlagGiveTheirAirportsWithPlates()
        {
            App.Open("Plates.htm");
            // A country's counter is Safelog_Countries.ViewCount, while a state's counter is
            // CountryStates.CountryStateViewCount.
            int viewsBefore = CSDatabase.GetScalar<int>("SELECT ViewCount FROM Safelog_Countries WHERE CountryID = 10090");

            var iceland = App.Call("OnCountryClick", 10090, AllTypes);
            Assert.Contains("KEFLAVIK INTL", (string)iceland[0]);
            // Akureyri is in Iceland and the airport info view lists it, but it has no plates, so
            // the plates view leaves it out.
            Assert.DoesNotContain("AKUREYRI", (string)iceland[0]);
            Assert.Contains("onFlagClick(this,10090)", (string)iceland[1]);
            Assert.Equal(viewsBefore + 1, CSDatabase.GetScalar<int>("SELECT ViewCount FROM Safelog_Countries WHERE CountryID = 10090"));

            var uk = App.Call("OnCountryClick", Flags.UKId, AllTypes);
            Assert.Contains("HEATHROW", (string)uk[0]);
            Assert.Contains("<span>United Kingdom</span>", (string)uk[1]);
            Assert.Contains("onTableAirportRowClick(this, 9)", (string)App.Call("OnAirportClick", 9, AllTypes)[1]);
        }

        [Fact]
        public void AirportPlatesFollowTheTypeAndNewestFilters()
        {
            App.Open("Plates.htm");
            App.Call("OnCountryClick", 32, AllTypes);

            var all = App.Call("OnAirportClick", 1, AllTypes);
            string html = (string)all[0];
            // Six matches GetNumberPlatesForAirport(1) in CoreTests, so AllTypes filters none of
            // Honolulu's plates out.
            Assert.Equal(6, Count(html, "onPlateClick("));
            Assert.Contains("AIRPORT DIAGRAM <span style='color:#cccccc'>#2</span>", html);
            Assert.Contains("<li>PHNL</li><li>HNL</li>", (string)all[1]);
            Assert.Contains("onPlatesClick(1)", (string)all[1]);

            string ilsOnly = App.Answer("OnAirportClick", 1, 1 << 2);
            // Bit 2 alone keeps only plate 1, and bit 21 alone keeps only plate 6.
            Assert.Equal(new[] { "onPlateClick(1)" }, Regex.Matches(ilsOnly, @"onPlateClick\(\d+\)").Cast<Match>().Select(m => m.Value));

            string otherOnly = App.Answer("OnAirportClick", 1, 1 << 21);
            Assert.Equal(new[] { "onPlateClick(6)" }, Regex.Matches(otherOnly, @"onPlateClick\(\d+\)").Cast<Match>().Select(m => m.Value));

            string newest = App.Answer("OnAirportClick", 1, AllTypes | NewestOnly);
            // With the newest bit, plates 3 and 6 drop out and no "#2" version marker is left.
            Assert.Equal(new[] { 1, 2, 4, 5 }, Regex.Matches(newest, @"onPlateClick\((\d+)\)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).OrderBy(i => i));
            Assert.DoesNotContain("#2", newest);

            Assert.Contains("onPlateClick(7)", App.Answer("OnAirportClick", 2, AllTypes | NewestOnly));

            // Offline, downloaded plates of airport 1 by the shared filter: ILS plate 1 and plate 6
            // of no type; the newest bit picks no type.
            SimPlatesHelper.PlatesFilter.Flags = 1 << 2;
            // The shared filter is static state: setting its flags here changes what every later
            // reader of SimPlatesHelper.PlatesFilter sees. The plates are marked downloaded
            // between Initialize and FillAirportsVec because the offline fill is asked for
            // downloaded plates.
            var offline = new Plates();
            var honolulu = new Airports().FillByAirport(1);
            offline.Initialize(honolulu, SimPlatesHelper.PlatesFilter, true);
            offline.PlateList.ForEach(p => p.bDownloaded = true);
            offline.FillAirportsVec(honolulu, SimPlatesHelper.PlatesFilter, true);
            Assert.Equal(new[] { 1, 6 }, honolulu[0].vecPlates.Select(p => p.PlateId).OrderBy(i => i));
            SimPlatesHelper.PlatesFilter.Flags |= NewestOnly;
            offline.FillAirportsVec(honolulu, SimPlatesHelper.PlatesFilter, true);
            Assert.Equal(new[] { 1, 6 }, honolulu[0].vecPlates.Select(p => p.PlateId).OrderBy(i => i));
        }

        [Fact]
        public void SearchInEachViewAndTheNoMatchImage()
        {
            App.Open("Plates.htm");
            // Lower-case "kef" finds airport 6, so the search ignores case.
            Assert.Contains("onTableAirportRowClick(this, 6);", App.Answer("OnSearchClick", "kef"));
            // Each view shows its own no-match image: the plates view uses imgNomatch-plates.png
            // and the others use imgNomatch-other.png.
            Assert.Contains("imgNomatch-plates.png", App.Answer("OnSearchClick", "AKUREYRI"));

            App.Open("Airports.htm");
            Assert.Contains("AKUREYRI", App.Answer("OnSearchClick", "AKUREYRI"));
            Assert.Contains("imgNomatch-other.png", App.Answer("OnSearchClick", "ZZZZ"));

            App.Open("Navaids.htm");
            Assert.Contains("<span>KEFLAVIK KEF VOR/DME </span>", App.Answer("OnSearchClick", "KEF"));
            // The apostrophe gives a no-match page rather than an error.
            Assert.Contains("imgNomatch-other.png", App.Answer("OnSearchClick", "O'HARE"));
        }

        [Fact]
        public void AirportInfoOpensInTheViewerInTheDemoAreasAndIsLockedElsewhere()
        {
            App.Open("Airports.htm");
            // In the airport info view the type flags are 0.
            string list = App.Answer("OnCountryClick", 10090, 0);
            Assert.Contains("AKUREYRI", list);

            App.Call("OnAirportClick", 6, 0);
            // WaitForPageCall gives the arguments of the page call, and the first one holds the
            // viewer's HTML with the iframe address.
            Assert.Contains("src=\"http://www.airportinfo.example/BIKF.htm\"", (string)App.WaitForPageCall("showEmbeddedViewer")[0]);
            App.Call("CloseEmbeddedViewer");

            App.Call("OnCountryClick", 10071, 0);
            // Clearing first means the wait and the DoesNotContain below see only calls made by
            // this click, not the viewer call above.
            App.ClearPageCalls();
            // A locked airport gives null instead of an answer and raises the page's message box.
            Assert.Null(App.Call("OnAirportClick", 10, 0));
            App.WaitForPageCall("showMessageBox", a => ((string)a[1]).Contains("only information for USA-HAWAII and ICELAND"));
            Assert.DoesNotContain(App.PageCalls(), c => c.Key == "showEmbeddedViewer");
        }

        [Fact]
        public void NavaidInfoOpensInTheViewerInTheDemoAreasAndIsLockedElsewhere()
        {
            App.Open("Navaids.htm");
            var hawaii = App.Call("OnCountryClick", 32, 0);
            Assert.Contains("onNavaidClick(this, 2)", (string)hawaii[0]);
            Assert.DoesNotContain("SAN FRANCISCO", (string)hawaii[0]);

            App.Call("OnNavaidClick", 1);
            Assert.Contains("src=\"http://www.navaidinfo.example/HNL.htm\"", (string)App.WaitForPageCall("showEmbeddedViewer")[0]);
            App.Call("CloseEmbeddedViewer");

            // This UK country list comes from the navaid view, where navaid 5 lies outside the
            // demo areas.
            Assert.Contains("BOVINGDON", App.Answer("OnCountryClick", Flags.UKId, 0));
            App.ClearPageCalls();
            App.Call("OnNavaidClick", 5);
            App.WaitForPageCall("showMessageBox", a => ((string)a[1]).Contains("only information for USA-HAWAII and ICELAND"));
            Assert.DoesNotContain(App.PageCalls(), c => c.Key == "showEmbeddedViewer");
        }
    }
}
