/*
 * Drives the running app through page calls to test plate downloads, the external viewer,
 * cancelling, downloading all of an airport's plates and the data update. Most tests first reach
 * an airport's plate list with OpenAirport, then send clicks and check two things: the page calls
 * that App records, and the files left under ApplicationData.PlatesRootFolder. OpenPlateInViewer
 * recovers the PDF bytes from the embedded viewer's HTML so they can be compared with the sample
 * files. The tests share the plates folder and the viewer setting, so several of them reset these
 * before relying on them.
 */
using System;
using System.IO;
using System.Linq;
using SimPlatesUltra.Core;
using SimPlatesUltra.Core.Utilities.Unlock;
using Xunit;

namespace SimPlatesUltra.Tests
{
    /// <summary>
    /// Plates, info pages and updates from the server stand-in, reached through http_proxy.
    /// </summary>
    public class DownloadTests
    {
        /// <summary>
        /// Goes five levels up from App.Output and into the sample tree. Files there are compared
        /// byte for byte with what the viewer shows.
        /// </summary>
        private static readonly string Sample = Path.GetFullPath(Path.Combine(App.Output, "../../../../../stubs/server/sample"));

        /// <summary>
        /// Callers pass relative paths with forward slashes. Path.Combine keeps them as given, and
        /// the Windows file calls accept them.
        /// </summary>
        private static string Plates(string path)
        {
            return Path.Combine(ApplicationData.PlatesRootFolder, path);
        }

        private static void OpenAirport(int countryId, int airportId)
        {
            App.Open("Plates.htm");
            App.Call("OnCountryClick", countryId, 0x3FFFFF);
            App.Call("OnAirportClick", airportId, 0x3FFFFF);
            // Clears the country and airport calls so that later waits only see calls caused by
            // the plate click.
            App.ClearPageCalls();
        }

        private static byte[] OpenPlateInViewer(int plateId)
        {
            // Clearing first stops WaitForPageCall from matching a showEmbeddedViewer left over
            // from an earlier plate.
            App.ClearPageCalls();
            App.Call("OnPlateClick", plateId);
            string embed = (string)App.WaitForPageCall("showEmbeddedViewer")[0];
            App.Call("CloseEmbeddedViewer");
            // Takes the text after the first "base64," up to the next double quote, so the PDF
            // must be a quoted data URI. Without that marker, the [1] index throws
            // IndexOutOfRangeException.
            string base64 = embed.Split(new[] { "base64," }, StringSplitOptions.None)[1].Split('"')[0];
            return Convert.FromBase64String(base64);
        }

        [Fact]
        public void OpeningAPlateDownloadsPacksAndShowsIt()
        {
            // Emptying the cache forces the first open to download. The external viewer is turned
            // off so that plates reach showEmbeddedViewer.
            App.Call("DeleteAllPlates");
            App.Call("OnExternalPdfViewerClick", "false");
            // Before any download, OpenPlatePdf answers this plate with an empty string.
            Assert.Equal("", ApplicationData.Instance.OpenPlatePdf(new Plate { PathToFile = @"US\HI\PHNL_ILS04R.PDF" }));
            OpenAirport(32, 1);

            byte[] fromPdf = OpenPlateInViewer(1);
            Assert.Equal(File.ReadAllBytes(Path.Combine(Sample, "www.plates.example/SimPlates/iData/us/hi/phnl_ils04r.pdf")), fromPdf);
            // The plate is kept only as the packed .piz, and no unpacked .pdf stays in the plates
            // folder.
            Assert.True(File.Exists(Plates("us/hi/phnl_ils04r.piz")));
            Assert.False(File.Exists(Plates("us/hi/phnl_ils04r.pdf")));
            // The refreshed plate list now marks the downloaded plate with the checked icon.
            Assert.Contains("iconAirplaneChecked.png", (string)App.WaitForPageCall("refreshPlates")[0]);

            Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(OpenPlateInViewer(2), 0, 4));
            Assert.True(File.Exists(Plates("us/hi/phnl_rnav08l.piz")));

            // Plate 5 comes from the second host, and its .piz is stored under PlatesFAA instead
            // of the country folder.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Sample, "www.faaplates.example/d-tpp/PHNL_VOR04L.PDF")), OpenPlateInViewer(5));
            Assert.True(File.Exists(Plates("PlatesFAA/phnl_vor04l.piz")));

            App.ClearPageCalls();
            App.Call("OnPlateClick", 1);
            // A second open is served from the cached .piz, so showEmbeddedViewer is the only page
            // call and there is no refreshPlates.
            Assert.Equal(new[] { "showEmbeddedViewer" }, App.PageCalls().Select(c => c.Key));
            App.Call("CloseEmbeddedViewer");
        }

        [Fact]
        public void WithTheExternalViewerAPlateIsUnpackedForIt()
        {
            App.Call("OnExternalPdfViewerClick", "false");
            OpenAirport(10090, 6);
            // Opening the plate once in the embedded viewer caches its .piz. The external open
            // that follows then has something to unpack.
            OpenPlateInViewer(8);
            App.Call("OnExternalPdfViewerClick", "true");

            App.ClearPageCalls();
            App.Call("OnPlateClick", 8);

            // With the external viewer on, the plate is unpacked as a .pdf in the system temp
            // folder and is not sent to the page.
            Assert.True(File.Exists(Path.Combine(Path.GetTempPath(), "bikf_ils19.pdf")));
            Assert.DoesNotContain(App.PageCalls(), c => c.Key == "showEmbeddedViewer");
            // Sets the option back so later tests see the embedded viewer.
            App.Call("OnExternalPdfViewerClick", "false");
        }

        [Fact]
        public void APlateTheServerLacksEndsInAMessage()
        {
            OpenAirport(10090, 7);
            App.Call("OnPlateClick", 10);

            // Plate 10 is missing on the server, so the download ends in this message and leaves
            // no .piz.
            App.WaitForPageCall("showMessageBox", a => ((string)a[1]).Contains("this plate cannot be downloaded"));
            Assert.False(File.Exists(Plates("is/birk_vor13.piz")));

            // A plate folder that cannot be made stops the download as it starts.
            OpenAirport(10090, 6);
            // Creating and then deleting makes sure no "is" folder exists. The empty file written
            // in its place blocks the plate folder from being made.
            Directory.CreateDirectory(Plates("is"));
            Directory.Delete(Plates("is"), true);
            File.WriteAllText(Plates("is"), "");
            try
            {
                App.Call("OnPlateClick", 9);
                App.WaitForPageCall("showMessageBox", a => ((string)a[1]).Contains("this plate cannot be downloaded"));
            }
            finally
            {
                // Runs even if the wait fails, so that later tests can download into "is" again.
                File.Delete(Plates("is"));
            }
        }

        [Fact]
        public void CancelStopsTheDownloadQueue()
        {
            OpenAirport(10090, 6);
            // Removes the cached plate so the click must start a real download. File.Delete does
            // nothing if the file is absent.
            File.Delete(Plates("is/bikf_ndb11.piz"));

            // Each DocumentTitle set posts one page call as JSON with an id, a name and arguments.
            // Both are sent in one UI callback, so the cancel arrives before the download can
            // finish, and IsCancel is read at once.
            Assert.True(App.Ui(() =>
            {
                App.Form.webBrowser.DocumentTitle = "{\"id\": \"a\", \"name\": \"OnPlateClick\", \"arguments\": [9]}";
                App.Form.webBrowser.DocumentTitle = "{\"id\": \"b\", \"name\": \"OnCancelClick\", \"arguments\": []}";
                return App.Form.PlatesDownloader.IsCancel;
            }));
            // IsCancel goes back to false once the downloader has stopped the queue.
            App.WaitFor(() => !App.Ui(() => App.Form.PlatesDownloader.IsCancel));
            // The pause gives a late write time to appear before the file check.
            System.Threading.Thread.Sleep(500);
            Assert.False(File.Exists(Plates("is/bikf_ndb11.piz")));
            Assert.DoesNotContain(App.PageCalls(), c => c.Key == "showEmbeddedViewer");
        }

        [Fact]
        public void DownloadingAllPlatesOfAnAirportShowsProgressAndThenSaysTheyAreThere()
        {
            App.Call("DeleteAllPlates");
            OpenAirport(32, 1);

            App.Call("GetPlatesByAirportId", 1);
            // Splitting on the icon name gives one more piece than there are matches, so 7 pieces
            // means all six plates show as checked.
            App.WaitForPageCall("refreshPlates", a => ((string)a[0]).Split(new[] { "iconAirplaneChecked" }, StringSplitOptions.None).Length == 7);
            Assert.Contains(App.PageCalls(), c => c.Key == "updateProgressBar" && (string)c.Value[1] == "0 of 6 files complete");
            Assert.Contains(App.PageCalls(), c => c.Key == "updateProgressBar" && (string)c.Value[1] == "6 of 6 files complete");
            // DeleteAllPlates at the start makes this count across all subfolders exactly the
            // airport's six plates.
            Assert.Equal(6, Directory.GetFiles(ApplicationData.PlatesRootFolder, "*.piz", SearchOption.AllDirectories).Length);

            App.ClearPageCalls();
            App.Call("GetPlatesByAirportId", 1);
            // With every plate cached, a second request downloads nothing and only shows this
            // message.
            App.WaitForPageCall("showMessageBox", a => (string)a[1] == "All plates are downloaded already.");
        }

        [Fact]
        public void ANewerDataVersionIsOfferedDownloadedAndSwappedInKeepingTheSettings()
        {
            App.Open("MainMenu.htm");
            // Clears the cached server version, so GetAppInfo compares against the server again
            // and offers the update.
            UnlockManager.AppInfo.ResetVersionStringFromServer();
            Assert.Contains("onUpdateClick();", App.Answer("GetAppInfo"));
            App.Call("GetStartupUpdateNotification");
            // The fourth argument is the script run when the box is confirmed; here it opens
            // Update.htm.
            Assert.Equal("window.open('Update.htm', '_self');", (string)App.WaitForPageCall("showMessageBox", a => (string)a[0] == "New Updates Are Available!")[3]);

            // A setting saved before the update must survive the database swap.
            DataManager.SaveSetting("CarriedOver", "yes");
            App.Open("Update.htm");
            App.Call("OnUpdateClick");
            App.WaitForPageCall("showMessageBox", a => (string)a[0] == "Update complete!");

            Assert.Equal("2026.12", UnlockManager.AppInfo.ProgramDataVersion);
            Assert.Equal("yes", DataManager.GetSettingValue("CarriedOver"));
            // Once the versions match, GetAppInfo no longer offers the update link.
            Assert.DoesNotContain("onUpdateClick();", App.Answer("GetAppInfo"));

            App.ClearPageCalls();
            App.Call("OnUpdateClick");
            // A second update finds the same version and stops with this message.
            App.WaitForPageCall("showMessageBox", a => (string)a[0] == "Data is up to date.");
        }
    }
}
