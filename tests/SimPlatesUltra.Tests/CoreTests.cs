/*
 * Exercises the core classes on the shipped database without going through the page calls. The
 * calls cover settings, airport search, flag lists in both list modes, state and plate lookups,
 * the database fix, packing a PDF to a piz file and back, zip and hex helpers, and length-prefixed
 * bucket text. Some tests change shared state: SimPlatesHelper.CountryList, the settings table,
 * the flag table and files under the temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using SimPlatesUltra.Core;
using SimPlatesUltra.Core.Model;
using SimPlatesUltra.Core.Utilities;
using SimPlatesUltra.Core.Utilities.Unlock;
using Vici.CoolStorage;
using Xunit;

namespace SimPlatesUltra.Tests
{
    /// <summary>
    /// The core's own classes on the shipped database, including the calls the window does not
    /// reach.
    /// </summary>
    public class CoreTests
    {
        /// <summary>
        /// The value is discarded and only the read matters; xUnit builds a new instance for each
        /// test, so this read comes before every test.
        /// </summary>
        public CoreTests()
        {
            var form = App.Form;
        }

        [Fact]
        public void SettingsAreReplacedByKeyAndAMissingKeyGivesAnEmptyString()
        {
            DataManager.SaveSetting("TestSetting", "first");
            DataManager.SaveSetting("TestSetting", "second");

            // The second save replaces the first rather than adding a row, as both GetSettingValue
            // and GetSettings show.
            Assert.Equal("second", DataManager.GetSettingValue("TestSetting"));
            Assert.Equal("second", DataManager.GetSettings()["TestSetting"]);
            // A missing key gives an empty string, not null or an exception.
            Assert.Equal(string.Empty, DataManager.GetSettingValue("NoSuchSetting"));
        }

        [Fact]
        public void AirportSearchTakesTheTextAsAParameterAndMapsUsAirportsToTheirState()
        {
            var airports = new Airports();
            airports.Initialize();

            // The apostrophe would end a quoted SQL literal, so an empty result instead of an
            // error shows that the text goes in as a parameter.
            Assert.Empty(airports.FillBySearch("O'HARE", 10000));
            var honolulu = airports.FillBySearch("honolulu", 10000).Single();
            // Searched under the USA (10000), Honolulu comes back under Hawaii (32).
            Assert.Equal(32, honolulu.CountryID);
            Assert.Equal("http://www.airportinfo.example/PHNL.htm", honolulu.URL);
            Assert.Equal(new[] { "KEFLAVIK INTL" }, airports.FillBySearch("KEF", 10090).Select(a => a.strAirport));
            Assert.Equal(new[] { "LUIS MUNOZ MARIN INTL", "SAN FRANCISCO INTL" }, airports.FillBySearch("SAN", 10199).Select(a => a.strAirport));
        }

        [Fact]
        public void FlagListsInBothModesCarryTheirIds()
        {
            // CountryList is static, so the mode must be set before each Flags is built.
            SimPlatesHelper.CountryList = CountryListOptions.COUNTRIESALFABET;
            var alphabetical = new Flags(ViewNames.PLATES);
            Assert.Contains(alphabetical.ListEntry, f => f.CountryId == 10199);
            Assert.Equal("USA", alphabetical.GetName(10199));
            // Hawaii is not an entry in the alphabetical list, so its name is empty there, while a
            // US flag added by hand gets its name from the file name: flag_new_york.png gives "New
            // York".
            Assert.Equal("", alphabetical.GetName(32));
            alphabetical.ListEntry.Add(new Flag { CountryId = 99, FileName = "flag_new_york.png", bUS = true });
            Assert.Equal("New York", alphabetical.GetName(99));

            SimPlatesHelper.CountryList = CountryListOptions.COUNTRIESRECENT;
            var recent = new Flags(ViewNames.NAVAIDINFO);
            Assert.Equal(24, recent.ListEntry.Count);
            Assert.DoesNotContain(recent.ListEntry, f => f.CountryId == 0);
            Assert.Equal("Hawaii", recent.GetName(32));
            Assert.Equal("flags/flag_hawaii.png", recent.GetFlagPath(32));
            // The recent list holds 24 flags, and entries 21 to 24 are the four named ids in this
            // order.
            Assert.Equal(new[] { Flags.UKId, Flags.MyanmarId, Flags.TimorLeseteId, Flags.NorthMacedoniaId }, recent.ListEntry.Skip(20).Select(f => f.CountryId));
            Assert.Equal("HI", recent.GetStateAbbr(32));
            Assert.Equal(32, Flags.GetStateId("HI"));
        }

        [Fact]
        public void CountryStateAndPlateLookupsTheWindowDoesNotReach()
        {
            var safelogs = new Safelogs();
            safelogs.Initial();
            Assert.Equal("US", safelogs.GetCountryShort(10199));

            var states = new States();
            states.Initial();
            states.FillStates(safelogs);
            Assert.Equal(10199, states.vecStates.Single(s => s.strCode == "PR").nCode);
            // Puerto Rico is tied to the USA id, while Hawaii has nCode 0.
            Assert.Equal(0, states.vecStates.Single(s => s.strCode == "HI").nCode);
            Assert.Equal("Hawaii", states.GetFullStateName("HI"));
            // An unknown state code gives "?".
            Assert.Equal("?", states.GetFullStateName("ZZ"));

            // Iceland's three plates lie at airports 6 and 7, the only Icelandic airports
            // FillByPlates returns.
            Assert.Equal(3, DataManager.GetNumberPlatesForCountry(10090));
            Assert.Equal(6, DataManager.GetNumberPlatesForAirport(1));
            Assert.Equal(new[] { 6, 7 }, new Airports().FillByPlates(10090).Select(a => a.AIRPORTID).OrderBy(i => i));
            Assert.True(DataManager.isCorrectDB());
        }

        [Fact]
        public void FixDbDropsTheStaleFlagsAndRenamesTheBritishOne()
        {
            DataManager.FixDb();

            // After FixDb the flag with id 10036 is gone and id 10198 uses
            // flag_united_kingdom.png.
            Assert.Equal(0, CSDatabase.GetScalar<int>("SELECT COUNT(*) FROM Country_Flag WHERE CountryId = 10036"));
            Assert.Equal("flag_united_kingdom.png", CSDatabase.GetScalar<string>("SELECT FileName FROM Country_Flag WHERE CountryId = 10198"));
        }

        [Fact]
        public void APdfPackedToPizUnpacksToTheSameBytes()
        {
            string folder = Path.Combine(Path.GetTempPath(), "piz-test");
            Directory.CreateDirectory(folder);
            string pdf = Path.Combine(folder, "plate.pdf");
            // The bytes i * 7 % 251 give fixed, varied content, so the unpacked file can be
            // compared byte for byte.
            byte[] content = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7 % 251)).ToArray();
            File.WriteAllBytes(pdf, new byte[] { 0x25, 0x50, 0x44, 0x46 }.Concat(content).ToArray());
            Assert.True(StringsHelper.IsPDF(pdf));
            // A stale piz of 10000 zero bytes already sits at the target name; MakePiz must
            // replace it, which the check on the last two bytes shows, since the stale file ends
            // in zeros.
            File.WriteAllBytes(Path.Combine(folder, "plate.piz"), new byte[10000]);

            string piz = new Downloader().MakePiz(pdf);
            byte[] packed = File.ReadAllBytes(piz);
            Assert.Equal(0x50, packed[packed.Length - 1]);
            Assert.Equal(0x4B, packed[packed.Length - 2]);

            string unpacked = ApplicationData.Instance.ExtractPlatePdf(piz);
            Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(unpacked));
            Assert.False(StringsHelper.IsPDF(piz));
        }

        [Fact]
        public void ZipCollectionsAndHexTextRoundTrip()
        {
            // The empty entry b.txt must come back as an empty array, not be dropped.
            var files = new Dictionary<string, byte[]> { { "a.txt", new byte[] { 1, 2, 3 } }, { "b.txt", new byte[0] } };
            var unzipped = ZipHelper.UnZipToCollection(new MemoryStream(ZipHelper.Zip(files)));
            Assert.Equal(new byte[] { 1, 2, 3 }, unzipped["a.txt"]);
            Assert.Empty(unzipped["b.txt"]);

            var streamed = new OneWayStream();
            using (var zip = new ZipOutputStream(streamed))
            {
                zip.PutNextEntry(new ZipEntry("c.txt"));
                zip.Write(new byte[] { 4, 5, 6 }, 0, 3);
            }
            // Unzipping this shows that UnZipToCollection reads entries whose sizes follow their
            // data.
            Assert.Equal(new byte[] { 4, 5, 6 }, ZipHelper.UnZipToCollection(new MemoryStream(streamed.ToArray()))["c.txt"]);

            string folder = Path.Combine(Path.GetTempPath(), "zip-test");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "bare.zip"), ZipHelper.Zip(files));
            string current = Environment.CurrentDirectory;
            // UnZip is given a bare file name and writes the entries next to it in the current
            // directory; the finally restores that directory so later tests do not run inside the
            // temp folder.
            Environment.CurrentDirectory = folder;
            try
            {
                Assert.Equal(Path.Combine(folder, "a.txt"), Path.GetFullPath(ZipHelper.UnZip("bare.zip")[0]));
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(folder, "a.txt")));

            // The hex form uses two lower-case digits a character, so U+00FF gives "ff".
            // EncryptData writes three decimal digits a character: 'A' is 65 and gives "065".
            Assert.Equal("41ff", StringsHelper.ConvertStringToHex("A\u00ff"));
            Assert.Equal("A\u00ff", StringsHelper.ConvertHexToString("41ff"));
            Assert.Equal("065066", DauntlessHelper.EncryptData("AB"));
            Assert.Equal("AB", DauntlessHelper.DecryptData("065066"));
        }

        /// <summary>
        /// A zip written where it cannot seek back keeps its entry sizes after the data.
        /// </summary>
        private class OneWayStream : MemoryStream
        {
            public override bool CanSeek
            {
                get { return false; }
            }
        }

        [Fact]
        public void BucketListReadsLengthPrefixedSections()
        {
            // Each record is preceded by its length: 22 covers "14;4;USER6;UserID10001", 24 covers
            // the next record and 22 the last. Inside a record, "4;USER" is the section name and
            // "6;UserID" the key, both length-prefixed, followed by the value. All three records
            // name USER, so they share one section.
            var bucket = new BucketList("22;14;4;USER6;UserID1000124;17;4;USER9;FirstNameAlex22;16;4;USER8;LastNameDoe");

            Assert.Equal("10001", bucket.Item("USER", "UserID"));
            Assert.Equal("Alex", bucket.Item("USER", "FirstName"));
            Assert.Equal("Doe", bucket.Item("USER", "LastName"));
            Assert.Null(bucket.Item("USER", "Email"));
            Assert.Single(bucket.Sections);
        }
    }
}
