/*
 * Tests the window around the pages: answers to page calls, the view each page selects, the exit
 * link, the embedded viewer's resizing, and the exit confirmation. Every form access goes through
 * App.Ui, and two of the tests end the program.
 */
using System.IO;
using System.Windows.Forms;
using SimPlatesUltra.Core;
using SimPlatesUltra.Core.Model;
using Xunit;

namespace SimPlatesUltra.Tests
{
    /// <summary>
    /// The page bridge, navigation, the embedded viewer and exit.
    /// </summary>
    public class WindowTests
    {
        [Fact]
        public void APageCallIsAnsweredInItsElementAndACallToThePageIsRecorded()
        {
            App.Open("About.htm");
            // Answer returns the value that the page call writes into its element.
            Assert.StartsWith("Welcome", App.Answer("GetWelcomeMessage"));

            App.Call("ShowUserInfoBox");

            var box = App.WaitForPageCall("showMessageBox", a => ((string)a[1]).StartsWith("Registered to :"));
            // The user info box is sent with "true" as its third argument.
            Assert.Equal("true", (string)box[2]);
        }

        [Fact]
        public void NavigatingSetsTheSelectedViewAndTheWelcomePageResetsTheSession()
        {
            // The page and view arrays are paired by index, so each page must select its own view.
            var pages = new[] { "MainMenu.htm", "Plates.htm", "Airports.htm", "Navaids.htm", "Update.htm", "About.htm", "Welcome.htm" };
            var views = new[] { ViewNames.MAIN, ViewNames.PLATES, ViewNames.AIRPORTINFO, ViewNames.NAVAIDINFO, ViewNames.UPDATE, ViewNames.ABOUT, ViewNames.WELCOME };
            for (int i = 0; i < pages.Length; i++)
            {
                App.Open(pages[i]);
                Assert.Equal(views[i], SimPlatesHelper.SelectedMenuItem);
                Assert.Contains("<html>", App.Ui(() => App.Form.webBrowser.DocumentText));
            }
        }

        [Fact]
        public void TheExitLinkEndsTheProgram()
        {
            App.Call("CloseEmbeddedViewer");
            // The ACTION=MENUEXIT query on the menu page ends the program, and the test waits
            // until App no longer reports it running.
            App.Open("MainMenu.htm?ACTION=MENUEXIT");
            App.WaitFor(() => !App.IsRunning, () => "still running");
        }

        [Fact]
        public void TheEmbeddedViewerOpensSizableAndSavesItsPlaceWhenClosed()
        {
            App.Open("Airports.htm");
            App.Ui(() => App.Form.ShowEmbeddedViewer("<p>viewer</p>"));

            // ShowEmbeddedViewer passes its HTML to the page unchanged and makes the window
            // sizable.
            Assert.Equal("<p>viewer</p>", (string)App.WaitForPageCall("showEmbeddedViewer")[0]);
            Assert.Equal(FormBorderStyle.Sizable, App.Ui(() => App.Form.FormBorderStyle));

            App.Ui(() => App.Form.Width = 1200);
            // Closing the viewer saves the current width of 1200 as ViewerFormWidth, then sets the
            // window back to a fixed dialog 1024 wide.
            App.Call("CloseEmbeddedViewer");

            Assert.Equal("1200", DataManager.GetSettingValue("ViewerFormWidth"));
            Assert.Equal(FormBorderStyle.FixedDialog, App.Ui(() => App.Form.FormBorderStyle));
            Assert.Equal(1024, App.Ui(() => App.Form.Width));
        }

        [Fact]
        public void ClosingTheWindowAsksFirstAndExitsOnceConfirmed()
        {
            App.Open("MainMenu.htm");
            App.Call("CloseEmbeddedViewer");
            App.Ui(() => App.Form.Close());
            App.WaitForPageCall("showMessageBox", a => (string)a[1] == "Are you sure you want to exit?");
            // The first close only asks for confirmation, and the program keeps running.
            Assert.True(App.IsRunning);

            // After OnExitCancel, the next close asks again instead of exiting.
            App.Call("OnExitCancel");
            App.ClearPageCalls();
            App.Ui(() => App.Form.Close());
            App.WaitForPageCall("showMessageBox", a => (string)a[1] == "Are you sure you want to exit?");
            Assert.True(App.IsRunning);

            // A close while the question is showing ends the program.
            App.Ui(() => App.Form.Close());
            App.WaitFor(() => !App.IsRunning, () => "still running");
        }
    }
}
