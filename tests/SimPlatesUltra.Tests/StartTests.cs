/*
 * Restarts the app and checks its first window: it is visible on Welcome.htm, the database file
 * sits under the resources folder in the user's home, the server version string is fetched in the
 * background, and a plates query is answered with country flag links.
 */
using System.IO;
using SimPlatesUltra.Core;
using SimPlatesUltra.Core.Model;
using SimPlatesUltra.Core.Utilities.Unlock;
using Xunit;

namespace SimPlatesUltra.Tests
{
    public class StartTests
    {
        [Fact]
        public void ProgramMainOpensTheWindowOnTheWelcomePageWithTheDatabaseConnected()
        {
            App.Restart();
            var form = App.Form;

            Assert.True(App.Ui(() => form.Visible));
            Assert.EndsWith("Html/Views/Welcome.htm", App.Ui(() => form.webBrowser.Url.AbsolutePath));
            Assert.Equal(ViewNames.WELCOME, SimPlatesHelper.SelectedMenuItem);
            Assert.StartsWith(Path.Combine(App.Home, "Northwind Apps/SimPlatesUltra/Resources/2026.1"), DataManager.DataFile);
            Assert.True(File.Exists(DataManager.DataFile));
            Assert.Contains("Welcome", App.Ui(() => form.webBrowser.DocumentText));
            // Waits for the background version download, failing with "no version string" if it
            // never arrives.
            App.WaitFor(() => UnlockManager.AppInfo.WasVersionStringDownloaded, () => "no version string");
            App.Open("Plates.htm");
            // GetStates with 10199 must return flag links that include country id 32.
            Assert.Contains("onFlagClick(this,32)", App.Answer("GetStates", 10199));
        }
    }
}
