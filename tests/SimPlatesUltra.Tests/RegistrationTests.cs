/*
 * Covers demo mode on the welcome page, the refusal of a pasted unlock code, the version box, and
 * the logging, viewer and delete options, all driven through page calls. Results are read back
 * from page answers, DataManager settings and the code saved by RegistryStorage. Tests that change
 * a shared option either set it back or save it and restart, so the reloaded value is what gets
 * checked.
 */
using System.IO;
using System.Text.RegularExpressions;
using SimPlatesUltra.Core;
using SimPlatesUltra.Core.Utilities.Unlock;
using Xunit;

namespace SimPlatesUltra.Tests
{
    /// <summary>
    /// Welcome and registration in demo mode, app info, and the options.
    /// </summary>
    public class RegistrationTests
    {
        [Fact]
        public void WelcomeShowsTheDemoWithThePurchaseLink()
        {
            App.Open("Welcome.htm");

            // The welcome answer has two parts. In demo mode the second part is empty.
            var welcome = App.Call("GetWelcomeMessage");
            Assert.Equal("Welcome to", (string)welcome[0]);
            Assert.Equal("", (string)welcome[1]);
            Assert.Equal("true", App.Answer("GetIsDemoMode"));
            string info = App.Answer("GetRegisteredInfo");
            Assert.Contains("Demo mode - ", info);
            // The demo text holds a link built from UnlockManager.PurchaseUrl that opens in the
            // system browser.
            Assert.Contains("openUrlInSystemBrowser('" + UnlockManager.PurchaseUrl + "')", info);
        }

        [Fact]
        public void APastedCodeIsRefusedAndNotSaved()
        {
            App.Open("Welcome.htm");
            App.Call("ProceedWithUnlock");
            App.WaitForPageCall("showUnlockForm");

            // Replaces the page with a pre block holding the pasted text, which OnUnlockCodeSubmit
            // then reads.
            App.Ui(() => App.Form.webBrowser.DocumentText = "<pre>CONFETTI: ABCD-1234-EFGH</pre>");
            App.Call("OnUnlockCodeSubmit");

            // After the refusal the app loads Welcome.htm again, so the pasted markup is gone.
            Assert.Contains("<html>", App.Ui(() => App.Form.webBrowser.DocumentText));
            Assert.EndsWith("Welcome.htm", App.Ui(() => App.Form.webBrowser.Url.AbsolutePath));
            // The failure flag is answered true once and then false, because reading it clears it.
            Assert.Equal("true", App.Answer("GetRegisteredFailedMessage"));
            Assert.Equal("false", App.Answer("GetRegisteredFailedMessage"));
            // A refused code is not saved, so the stored code stays empty.
            Assert.Equal("", RegistryStorage.LoadConfetti());
            Assert.Equal("true", App.Answer("GetIsDemoMode"));
        }

        [Fact]
        public void AnEmptyPasteLeavesTheFormOpenAndClosingTheWindowClosesTheForm()
        {
            App.Open("Welcome.htm");
            App.Call("ProceedWithUnlock");
            App.Ui(() => App.Form.webBrowser.DocumentText = "<pre></pre>");
            App.ClearPageCalls();

            App.Call("OnUnlockCodeSubmit");
            // An empty paste produces no page calls at all: it neither navigates nor shows a
            // message.
            Assert.Empty(App.PageCalls());
            Assert.Equal("false", App.Answer("GetRegisteredFailedMessage"));

            // Closing the window while the unlock form is open sends closeUnlockForm to the page,
            // and the program keeps running.
            App.Ui(() => App.Form.Close());
            App.WaitForPageCall("closeUnlockForm");
            Assert.True(App.IsRunning);
        }

        [Fact]
        public void ASavedCodeIsCheckedAgainAndRefused()
        {
            RegistryStorage.SaveConfetti("ABCD-1234-EFGH");
            // ResetSession makes UnlockManager check the stored code again. The code is refused,
            // so the app stays in demo mode.
            UnlockManager.ResetSession();

            Assert.False(UnlockManager.ApplicationIsUnlocked);
            Assert.True(UnlockManager.AppInfo.IsDemo);
            // Clears the stored code for later tests.
            RegistryStorage.SaveConfetti("");
        }

        [Fact]
        public void TheVersionBoxNamesTheProgramAndDatabaseVersions()
        {
            App.Open("Update.htm");
            string box = App.Answer("GetAppInfo");

            // In the box text each version is followed by a space.
            Assert.Contains(UnlockManager.AppInfo.ProgramVersion + " ", box);
            Assert.Contains(UnlockManager.AppInfo.ProgramDataVersion + " ", box);
            // The data version must be a four-digit year starting with 20, a dot, and two digits.
            Assert.Matches(@"^20\d\d\.\d\d$", UnlockManager.AppInfo.ProgramDataVersion);
        }

        [Fact]
        public void LoggingAppendsEncryptedLinesOnlyWhileItIsOn()
        {
            string log = Path.Combine(App.Home, "Northwind Apps/SimPlatesUltra/Log/simplates.log");
            App.Open("Update.htm");

            App.Call("OnLoggingClick", "true");
            App.Call("GetNotes");
            // With logging on, the log's last line holds a date, a time and a number. The readable
            // name of the call never appears in the file.
            Assert.Equal("chkmark-check", App.Answer("SetLoggingOption"));
            Assert.Equal("True", DataManager.GetSettingValue("IsLoggingEnabled"));
            string[] lines = File.ReadAllLines(log);
            Assert.Matches(new Regex(@"^\d\d-\d\d-\d\d \d\d:\d\d:\d\d \d+$"), lines[lines.Length - 1]);
            Assert.DoesNotContain("Get Notes", File.ReadAllText(log));

            App.Call("OnLoggingClick", "false");
            long length = new FileInfo(log).Length;
            App.Call("GetNotes");
            // With logging off, the call adds nothing to the log, so its length does not change.
            Assert.Equal(length, new FileInfo(log).Length);
            Assert.Equal("chkmark-uncheck", App.Answer("SetLoggingOption"));

            // A choice saved in an earlier run holds after the start.
            DataManager.SaveSetting("IsLoggingEnabled", "True");
            // Restart loads the saved setting, so the option shows as checked.
            App.Restart();
            Assert.Equal("chkmark-check", App.Answer("SetLoggingOption"));
            // Turns logging off again for later tests.
            App.Call("OnLoggingClick", "false");
        }

        [Fact]
        public void TheViewerOptionIsSavedAndAnsweredOnBothPages()
        {
            App.Open("Update.htm");
            App.Call("OnExternalPdfViewerClick", "false");
            Assert.Equal("chkmark-uncheck", App.Answer("SetExternalPdfViewerOption"));
            Assert.Equal("False", DataManager.GetSettingValue("IsExternalPdfViewer"));

            App.Open("Plates.htm");
            // Plates.htm answers lowercase "true" or "false", while Update.htm answers check-mark
            // class names.
            Assert.Equal("false", App.Answer("SetPlatesOptions"));
            // OnExternalPdfClicked flips the option and saves it as "True".
            App.Call("OnExternalPdfClicked");
            Assert.Equal("true", App.Answer("SetPlatesOptions"));
            Assert.Equal("True", DataManager.GetSettingValue("IsExternalPdfViewer"));

            DataManager.SaveSetting("IsExternalPdfViewer", "False");
            // Restart reads back the "False" saved above.
            App.Restart();
            Assert.Equal("false", App.Answer("SetPlatesOptions"));
        }

        [Fact]
        public void DeletingAllPlatesAsksFirst()
        {
            // Makes sure there is a plates folder for the delete to remove.
            Directory.CreateDirectory(Path.Combine(ApplicationData.PlatesRootFolder, "us"));
            App.Open("Update.htm");

            App.Call("OnDeleteAllClick");
            // The box alone deletes nothing. Its third argument is "false", and its fourth is the
            // script that runs DeleteAllPlates on confirm.
            var box = App.WaitForPageCall("showMessageBox", a => ((string)a[1]).Contains("delete all downloaded plates"));
            Assert.Equal("false", (string)box[2]);
            Assert.Equal("DeleteAllPlates();", (string)box[3]);
            Assert.True(Directory.Exists(ApplicationData.PlatesRootFolder));

            App.Call("DeleteAllPlates");
            // DeleteAllPlates removes the whole plates root folder, not just the files inside it.
            Assert.False(Directory.Exists(ApplicationData.PlatesRootFolder));
        }
    }
}
