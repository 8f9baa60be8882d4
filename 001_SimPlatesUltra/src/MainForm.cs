/*
 * Hosts an embedded WebKit page that serves as the whole user interface for browsing airport
 * plates, airport information and navaids, and connects that page to the local data. The page
 * calls into the form by setting its document title to JSON that names a public method, a reply
 * element id and arguments. The form answers by writing JSON into that element's value attribute.
 * Calls in the other direction go through CallJS, which fills a buffer element and invokes the
 * page's JS_CALL_HANDLER on the UI thread. Handlers share state across calls, such as the last
 * clicked country and airport, the last loaded airport and plate lists, the filter and the current
 * call's arguments, so listing calls must come before the clicks that look items up in those
 * lists. Plate downloads and database updates all use one shared downloader whose handlers are
 * replaced for each operation and watched by a 15-second no-progress timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using WebKit.Interop;
using Newtonsoft.Json;
using SimPlates.Utilities;
using SimPlatesUltra.Core;
using SimPlatesUltra.Core.Model;
using SimPlatesUltra.Core.Utilities.Unlock;
using SimPlatesUltra.Properties;
using SimPlatesUltra.Utilities;

namespace SimPlatesUltra
{
    public class MainForm : Form
    {
        /// <summary>
        /// Shown by DemoPopupIfLocked whenever SimPlatesHelper.IsLockedCountry reports the country
        /// of a clicked airport, plate or navaid as locked.
        /// </summary>
        private const string demoNotification = "Sorry, but only information for USA-HAWAII and ICELAND is available in this demo version.";
        /// <summary>
        /// Returned instead of an airport table when a plates search or a plates country listing
        /// leaves no airport that has at least one plate; the image path is relative to the loaded
        /// page.
        /// </summary>
        private const string noMatch_Airports_PlatesHtmlImg = "<img src='../../img/imgNomatch-plates.png' alt='Airport Info' />";
        /// <summary>
        /// Returned by GetAirportBySearch when the search finds no airport at all.
        /// </summary>
        private const string noMatch_AirportsHtmlImg = "<img src='../../img/imgNomatch-other.png' alt='Airport Info' />";
        /// <summary>
        /// Returned by GetNavaidsBySearch when the search finds no navaid.
        /// </summary>
        private const string noMatch_OtherHtmlImg = "<img src='../../img/imgNomatch-other.png' alt='Airport Info' />";
        
        /// <summary>
        /// Shared singleton that supplies the page URLs, the data and temp file paths, and the
        /// download target for each plate.
        /// </summary>
        private ApplicationData appData = ApplicationData.Instance;
        /// <summary>
        /// Created lazily by PlatesDownloader. One instance serves every plate download and the
        /// database update, so each new operation overwrites the handlers that the previous one
        /// set.
        /// </summary>
        private Downloader platesDownloader;
        /// <summary>
        /// -1 means no country has been clicked yet, and GetRecentCountries adds the extra flag
        /// only when the value is above zero. OnCountryClick sets it from the first call argument.
        /// </summary>
        private int lastPressedCountryId = -1;
        /// <summary>
        /// Airport whose plate list is on screen. RefreshPlates rebuilds that list from this id
        /// after downloads.
        /// </summary>
        private int currentAirportId;
        private FlagsStates stateFlags = new FlagsStates();
        private Airports airports = new Airports();
        /// <summary>
        /// Last airport list loaded by a country or search call. IsLockedAirport looks ids up here,
        /// so an airport id passed to it must come from the most recently loaded list.
        /// </summary>
        private List<Airport> vecAirport;
        /// <summary>
        /// Holds the plates of the last load. OnPlateClick finds its plate by id here, so it
        /// depends on the plate listing that came just before it.
        /// </summary>
        private Plates plates = new Plates();
        private Navaids navaids = new Navaids();
        /// <summary>
        /// True while the page shows the unlock form; a close request on the welcome view then
        /// closes the form instead of the window.
        /// </summary>
        private bool isUnlockFormOpen;
        /// <summary>
        /// True while the viewer layout is active; a close request then closes the viewer instead
        /// of the window.
        /// </summary>
        private bool isEmbeddedViewerOpen;
        /// <summary>
        /// Set once the exit confirmation has been shown, so the next close request exits.
        /// OnExitCancel clears it, and so does every query-string navigation handled by
        /// ProcessRequest.
        /// </summary>
        private bool isExitConfirmActive;
        /// <summary>
        /// Guard read by ExitApplication against the nested exit raised through FormClosing.
        /// </summary>
        private bool isExiting;
        /// <summary>
        /// Set after the startup update popup is shown, which keeps IsStartupUpdateNotification
        /// true for the rest of the session.
        /// </summary>
        private bool isStartupUpdateNotification;
        
        /// <summary>
        /// Last external viewer process started by ShowPdf. It is killed before the next one
        /// starts, so this form keeps at most one such viewer open.
        /// </summary>
        private Process pdfExternalViewer;

        private System.ComponentModel.IContainer components;
        public WebKit.WebKitBrowser webBrowser;
        
        private bool IsHawaiOrIcelandLastPressed
        {
            get
            {
                // Delegates to the helper with lastPressedCountryId, so the result changes with
                // every OnCountryClick.
                return SimPlatesHelper.IsHawaiiOrIcelandCountry(this.lastPressedCountryId);
            }
        }

        /// <summary>
        /// Assigned in the constructor, so it refers to the most recently constructed form. CallJS
        /// and SetJsBuffer marshal onto the UI thread through it.
        /// </summary>
        static MainForm instance;
        
        public static MainForm Instance
        {
            get
            {
                return MainForm.instance;
            }
        }

        /// <summary>
        /// Passed unchanged to every plates Initialize and FillAirportsVec call in this form.
        /// </summary>
        public bool IsOffline { get; set; }

        /// <summary>
        /// DataBase plates filter value
        /// </summary>
        public Plate Filter
        {
            get
            {
                // Created on first read with SetAll. OnCountryClick and OnAirportClick then
                // overwrite its Flags with the second argument sent by the page.
                if (mFilter == null)
                {
                    mFilter = new Plate();
                    mFilter.SetAll();
                }
                return mFilter;
            }
            set { mFilter = value; }
        }

        public Downloader PlatesDownloader
        {
            get
            {
                if (this.platesDownloader == null)
                {
                    this.platesDownloader = new Downloader();
                }
                return this.platesDownloader;
            }
        }

        public string ContainerDivId
        {
            // Id of the page element that receives the reply to the current call. ProcessJSCall
            // overwrites it on every call, so a reply written later from a background completion
            // goes to whichever element the latest call named.
            get { return containerDivId; }
            set { containerDivId = value; }
        }

        private Plate mFilter;

        /// <summary>
        /// Arguments of the current page call, each converted to its string form by ProcessJSCall.
        /// Handlers read them by position because every page call is invoked without parameters.
        /// </summary>
        private object[] arrayHolder;
        
        string containerDivId = "";
        
        /// <summary>
        /// HTML for the application info box. A background worker refreshes it, GetAppInfo rebuilds
        /// it when it is empty, and UpdateDatabase clears it.
        /// </summary>
        string appInfoHtmlCache;
        /// <summary>
        /// Drives the periodic refresh of appInfoHtmlCache; GetAppInfoInBackgroundThread creates it
        /// only once.
        /// </summary>
        System.Timers.Timer appVersionRefreshTimer;

        /// <summary>
        /// Set by Unlock to report its result to the welcome page. Each flag is read once by its
        /// getter and then cleared.
        /// </summary>
        bool unlockWasSuccessful;
        bool unlockWasUnSuccessful;

        private Size SizeUniversal
        {
            get
            {
                return this.Size;
            }
            set
            {
                this.Size = value;
            }
        }

        public bool IsStartupUpdateNotification
        {
            get
            {
                // True when both the data and the program are at their latest versions, or when
                // the popup has already been shown. GetStartupUpdateNotification therefore shows
                // its popup only while something is out of date and only until it sets this flag.
                return (UnlockManager.AppInfo.IsLatestData && UnlockManager.AppInfo.IsLatestProgram) || this.isStartupUpdateNotification;
            }

            set
            {
                this.isStartupUpdateNotification = value;
            }
        }

        public bool IsLockedAirport(int pAirportID)
        {
            SimPlatesHelper.WriteLog(string.Format("IsLockedAirport___________________pAirportID{0}", pAirportID), LoggingLevel.DEBUG);
            // The airport must be in the last loaded list, because its CountryID is read without a
            // null check.
            Airport airport = this.vecAirport.Find(a => a.AIRPORTID == pAirportID);
            bool isLocked = SimPlatesHelper.IsLockedCountry(airport.CountryID);
            SimPlatesHelper.WriteLog(string.Format("IsLockedAirport - CountryID{0} = {1}", airport.CountryID, isLocked), LoggingLevel.DEBUG);
            return isLocked;
        }

        public MainForm()
        {
            InitializeComponent();

            this.Icon = Resources.iconSimplateX;
            
            // AddMessageFilter registers the filter for every message that the application's
            // message loop dispatches on this thread, not only for this form.
            Application.AddMessageFilter(new MyMessageFilter());

            this.Load += new EventHandler(this.MainForm_Load);
            this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);

            MainForm.instance = this;
        }

        /// <summary>
        /// Startup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainForm_Load(object sender, EventArgs e)
        {
            this.webBrowser.IsWebBrowserContextMenuEnabled = false;

            // State flags, airports and navaids are initialized before the first page loads,
            // because the page's first calls build flag tables and airport lists from them.
            this.stateFlags.Initialize();
            this.airports.Initialize();
            this.navaids.Initialize();

            // Starts the first info fetch in the background and the periodic refresh, so the info
            // box usually has cached HTML by the time the page asks for it.
            GetAppInfoInBackgroundThread();

            // Unlocked installs open on the main menu. All others open on the welcome page, where
            // unlocking is offered.
            if (UnlockManager.ApplicationIsUnlocked)
            {
                this.webBrowser.Navigate(this.appData.MainMenuUrlPage);
            }
            else
            {
                this.webBrowser.Navigate(this.appData.WelcomeUrlPage);
            }
        }
        /// <summary>
        /// Form closing
        /// </summary>
        private void MainForm_FormClosing(object sender, CancelEventArgs e)
        {
            // Close requests are consumed in priority order. An open embedded viewer is closed
            // first, then the unlock form on the welcome view, and only after that is the exit
            // confirmation considered.
            if (this.isEmbeddedViewerOpen)
            {
                e.Cancel = true;
                this.CallJS("closeEmbeddedViewer", new object[0], false);
            }
            else if (SimPlatesHelper.SelectedMenuItem == ViewNames.WELCOME && this.isUnlockFormOpen)
            {
                e.Cancel = true;
                this.CloseUnlockForm();
            }
            else
            {
                // Example: the first click on the window's close button shows the confirmation,
                // sets the flag and cancels the close. A second close request while the flag is
                // still set exits.
                if (this.isExitConfirmActive)
                {
                    this.ExitApplication();
                }
                else
                {
                    this.isExitConfirmActive = true;
                    this.ShowExitConfirmPopup();
                    e.Cancel = true;
                }
            }
        }
        /// <summary>
        /// Process request
        /// </summary>
        /// <param name="pQuery">Query parameters</param>
        private void ProcessRequest(string pQuery)
        {
            // The page signals actions by navigating to a URL with a query string, which
            // webBrowser_Navigating cancels and passes here.
            var parameters = new Dictionary<string, string>();
            isExitConfirmActive = false;
            if (!string.IsNullOrWhiteSpace(pQuery))
            {
                // Example trace for a URL such as Main.htm?ACTION=MENUEXIT: splitting on '?' gives
                // the page path and "ACTION=MENUEXIT". The path holds no '=' and is skipped, and
                // the second segment yields the pair ACTION → MENUEXIT.
                var listParameters = pQuery.Split('?');
                foreach (var querySegment in listParameters)
                {
                    var listPair = querySegment.Split('&');
                    foreach (var itemPair in listPair)
                    {
                        string[] vecPair = itemPair.Split('=');
                        if (vecPair.Count() > 1)
                        {
                            parameters.Add(vecPair[0], vecPair[1]);
                        }
                    }
                }
                // Any URL that yields at least one pair is expected to carry an ACTION key, which
                // is read without a ContainsKey check.
                if (parameters.Count != 0)
                {
                    if (parameters["ACTION"].Equals("MENUEXIT"))
                    { 
                        // Set before exiting so that the FormClosing raised by Application.Exit
                        // goes straight to ExitApplication instead of showing the confirmation
                        // again.
                        isExitConfirmActive = true;
                        ExitApplication();
                    }
                }
            }
        }

        private void ExitApplication()
        {
            // Application.Exit raises FormClosing, whose handler exits again; unlike .NET, Mono's
            // Application.Exit has no guard against that re-entry.
            if (!this.isExiting)
            {
                this.isExiting = true;
                Application.Exit();
                // Cleared after Application.Exit returns, so the guard covers only the nested call
                // made from FormClosing.
                this.isExiting = false;
            }
        }

        /// <summary>
        /// There are no navigation executed in desktop version of application.
        /// If Url contains '?' character, then request contains parameters, which we need to process.
        /// For now the only navigating event on desktop safari platform is clicking menu item 'Exit'
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            string url = e.Url.OriginalString;
            SimPlatesHelper.WriteLog("Navigating", LoggingLevel.DEBUG);

            // Query URLs are canceled so the current page stays loaded; they only carry actions.
            if (url.IndexOf("?") > -1)
            {
                e.Cancel = true;
                ProcessRequest(url);
            }
            else
            {
                // Records which view is loading by matching the lower-cased address against each
                // configured page URL in turn. The first page whose URL occurs in the address
                // wins, so the order of the checks matters when one page URL is contained in
                // another. SelectedMenuItem then steers the search, click and listing handlers.
                string urlString = e.Url.AbsoluteUri.ToLowerInvariant();

                if (urlString.ToLowerInvariant().Contains(this.appData.MainMenuUrlPage.ToLowerInvariant()))
                    SimPlatesHelper.SelectedMenuItem = ViewNames.MAIN;
                else if (urlString.ToLowerInvariant().Contains(this.appData.PlatesUrlPage.ToLowerInvariant()))
                    SimPlatesHelper.SelectedMenuItem = ViewNames.PLATES;
                else if (urlString.ToLowerInvariant().Contains(this.appData.AirportsUrlPage.ToLowerInvariant()))
                    SimPlatesHelper.SelectedMenuItem = ViewNames.AIRPORTINFO;
                else if (urlString.ToLowerInvariant().Contains(this.appData.NavaidsUrlPage.ToLowerInvariant()))
                    SimPlatesHelper.SelectedMenuItem = ViewNames.NAVAIDINFO;
                else if (urlString.ToLowerInvariant().Contains(this.appData.AboutUrlPage.ToLowerInvariant()))
                    SimPlatesHelper.SelectedMenuItem = ViewNames.ABOUT;
                else if (urlString.ToLowerInvariant().Contains(this.appData.UpdatesUrlPage.ToLowerInvariant()))
                    SimPlatesHelper.SelectedMenuItem = ViewNames.UPDATE;
                else if (urlString.ToLowerInvariant().Contains(this.appData.WelcomeUrlPage.ToLowerInvariant()))
                {
                    SimPlatesHelper.SelectedMenuItem = ViewNames.WELCOME;
                    // Loading the welcome page also resets the unlock session.
                    UnlockManager.ResetSession();
                }
            }
        }

        void webBrowser_DocumentTitleChanged(object sender, EventArgs e)
        {
            bool jsCall = false;
            var result = new Dictionary<string, object>();
            
            // The document title is the inbound channel; the page sets it to a JSON object with
            // "name", "id" and "arguments" keys.
            string jsonString = webBrowser.DocumentTitle;

            SimPlatesHelper.WriteLog(string.Format("DocumentTitle: {0}", jsonString), LoggingLevel.DEBUG);
            try
            {
                // A title that is not a JSON object, such as an ordinary page title, throws here
                // and is ignored. A literal JSON null deserializes to null, which ProcessJSCall
                // drops.
                result = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonString);
                jsCall = true;
            }
            catch (Exception)
            {
            }
            if (jsCall)
            {
                ProcessJSCall(result);
            }
        }

        private void ShowNoNetworkConnectionWarning()
        {
            ShowPopup("No network available. Please check your internet connection, firewall settings and/or try again later.", true);
            DoDelayWithEvents(1000);//We need a delay so that the user gets the impression something actually happened
        }

        // If the content is locked by the demo version, notifies the user.
        private bool DemoPopupIfLocked(bool locked)
        {
            if (locked)
            {
                // Returns its input so callers can write if (DemoPopupIfLocked(x)) return;.
                ShowPopup(MainForm.demoNotification, true);
            }
            return locked;
        }

        private void ShowPopup(string message, bool isOkOrYesNo = true)
        {
            this.ShowPopup("SimPlates X Ultra", message, isOkOrYesNo);
        }

        private void ShowExitConfirmPopup()
        {
            this.ShowPopup("Are you sure you want to exit?", false);
        }

        private void ShowPopup(string title, string message, bool isOkOrYesNo = true, string YesClickMethod = "")
        {
            // The flag reaches the page as the string "true" or "false". YesClickMethod is script
            // text handed to the page's message box for its yes button, and an empty string means
            // no yes action.
            this.CallJS("showMessageBox", new object[]
            {
                title,
                message,
                isOkOrYesNo ? "true" : "false",
                YesClickMethod
            },
            false);
        }

        private System.Timers.Timer CreateConnectionTimeoutTimerForProgressBar()
        {
            // Elapsed runs on a thread-pool thread. DisablePopup and ShowPopup are still usable
            // there because they go through CallJS, which marshals onto the UI thread.
            System.Timers.Timer timeoutTimer = new System.Timers.Timer();
            timeoutTimer.Interval = 15000;
            
            // The download handlers stop this timer whenever progress arrives, so it fires only
            // when no progress is reported within 15 seconds of Start. It stops itself after
            // firing, so each Start produces at most one timeout popup.
            timeoutTimer.Elapsed += (e, m) =>
            {
                this.DisablePopup();
                this.ShowPopup("Sorry, I could not download this from the SimPlates servers.  Sometimes this is a temporary problem that will fix itself in a short while.  If not, please feel free to contact us.  We apologize for the inconvenience and thank you for your patience.", true);
                timeoutTimer.Stop();
            };
            
            return timeoutTimer;
        }

        private void InitializeDownloadWithPopup(string message)
        {
            // Same two-element form that updateProgressBar receives elsewhere: a description line,
            // then a status line.
            object[] param = { message, string.Empty };
            this.UpdateProgressBar(param);
            this.RefreshProgressBar(0);
            DoDelayWithEvents(100);//We need a delay so that the user gets the impression something actually happened
        }

        private void ShowPdf(Plate aPlate)
        {
            // In external mode the plate file opens in a separate process. Otherwise the PDF is
            // wrapped in HTML and shown in the embedded viewer layout.
            if (SimPlatesHelper.IsExternalPdfViewer)
            {
                var plateFilePath = appData.GetPlatePath(aPlate);
                if (pdfExternalViewer != null)
                {
                    try
                    {
                        // Kill throws when the process has already exited. In that case Close
                        // releases the process handle, and any further error is ignored so that a
                        // new viewer can still start.
                        pdfExternalViewer.Kill();
                        pdfExternalViewer.CloseMainWindow();
                    }
                    catch
                    {
                        try
                        {
                            pdfExternalViewer.Close();
                        }
                        catch
                        {
                        }
                    }
                }
                // Process.Start with a plain file path lets the shell open the file with its
                // associated program. The returned process is kept so the next plate can replace
                // it.
                pdfExternalViewer = Process.Start(plateFilePath);
            }
            else
            {
                var pdfContainerHtml = HtmlUiHelper.GetPdfEmbeddedHtml(this.appData.OpenPlatePdf(aPlate));

                ShowEmbeddedViewer(pdfContainerHtml);
            }
        }

        private static void DoDelayWithEvents(int delay = 100)
        {
            // Pumps the message loop until the deadline, so the page can repaint and run script
            // while the caller waits. For a delay of 1000 the loop calls DoEvents for about one
            // second on the UI thread. Other events, including new page calls, can run during that
            // wait.
            var delayTime = DateTime.Now.AddMilliseconds(delay);
            do
            {
                Application.DoEvents();
           } while (DateTime.Now < delayTime);
        }

        private void SaveViewerFormAppearance()
        {
            // LoadPdfFormAppearance reads these same key names back, so the spelling must match on
            // both sides or the saved placement is lost.
            DataManager.SaveSetting("ViewerFormLoacationX", this.Location.X.ToString());
            DataManager.SaveSetting("ViewerFormLoacationY", this.Location.Y.ToString());
            DataManager.SaveSetting("ViewerFormWidth", this.SizeUniversal.Width.ToString());
            DataManager.SaveSetting("ViewerFormHeight", this.SizeUniversal.Height.ToString());
        }

        private void LoadPdfFormAppearance()
        {
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.webBrowser.Dock = DockStyle.Fill;
            this.MaximizeBox = true;

            // Missing or non-numeric saved values make Convert throw. The exception is swallowed
            // and the current placement is kept.
            try
            {
                this.Location = new Point(Convert.ToInt32(DataManager.GetSettingValue("ViewerFormLoacationX")), Convert.ToInt32(DataManager.GetSettingValue("ViewerFormLoacationY")));
                this.SizeUniversal = new Size(Convert.ToInt32(DataManager.GetSettingValue("ViewerFormWidth")), Convert.ToInt32(DataManager.GetSettingValue("ViewerFormHeight")));
            }
            catch
            {
            }
        }

        private void SaveMainFormAppearance()
        {
            DataManager.SaveSetting("MainFormLoacationX", this.Location.X.ToString());
            DataManager.SaveSetting("MainFormLoacationY", this.Location.Y.ToString());
        }

        private void LoadMainFormAppearance()
        {
            // Restores the fixed 1024x638 main layout with the browser at 1010x600, undocked at
            // (-1,-1), which undoes the fill docking set by LoadPdfFormAppearance. Only the
            // position is restored from settings.
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Width = 1024;
            this.Height = 638;
            this.webBrowser.Width = 1010;
            this.webBrowser.Height = 600;            
            this.webBrowser.Location = new Point(-1, -1);
            this.webBrowser.Dock = DockStyle.None;
            this.WindowState = FormWindowState.Normal;
            this.MaximizeBox = false;

            try
            {
                this.Location = new Point(Convert.ToInt32(DataManager.GetSettingValue("MainFormLoacationX")), Convert.ToInt32(DataManager.GetSettingValue("MainFormLoacationY")));
            }
            catch
            {
            }
        }

        public object CallJS(string functionName, object[] arguments, bool async)
        {
            // JS_CALL_HANDLER is invoked with no arguments, so this buffer is the only place that
            // carries the call's function name and arguments. It must be written before the
            // handler runs.
            Dictionary<string, object> dictionaryArguments = new Dictionary<string, object>();
            dictionaryArguments["arguments"] = arguments;
            dictionaryArguments["functionName"] = functionName;
            dictionaryArguments["async"] = false;

            SetJsBuffer("cs-js-buffer", dictionaryArguments);

            object result = null;
            // Invoke runs the script on the UI thread and blocks until it finishes, so CallJS also
            // works from timer and worker threads. When the caller is already on the UI thread,
            // the delegate runs directly.
            MainForm.Instance.Invoke((MethodInvoker)(() =>
            {
                result = webBrowser.Document.InvokeScriptMethod("JS_CALL_HANDLER", new object[] { });
            }));

            SimPlatesHelper.WriteLog(string.Format("end of CallJS with functionName : {0} with arguments: {1}", functionName, arguments), LoggingLevel.DEBUG);
            return result;
        }

        private void SetJsBuffer(string id, object data)
        {
            // Reuses the element with the given id, or creates a div with that id under the body
            // on first use. The JSON goes into its value attribute; for example, a reply of
            // ["<table>…", "PLATES"] is stored as
            // {"response":["<table>…","PLATES"],"success":true}.
            MainForm.Instance.Invoke((MethodInvoker)(() =>
            {
                WebKit.DOM.Document doc = webBrowser.Document;
                WebKit.DOM.Node body = doc.GetElementsByTagName("body")[0];
                WebKit.DOM.Element buffer = null;
                try
                {
                    // A failed lookup is treated the same as a missing element, so a new buffer is
                    // created.
                    buffer = doc.GetElementById(id);
                }
                catch (Exception)
                {

                }
                if (buffer == null)
                {
                    buffer = doc.CreateElement("div");
                    buffer.SetAttribute("id", id);
                    body.AppendChild(buffer);
                }
                buffer.SetAttribute("value", JsonConvert.SerializeObject(data));
            }));
        }
        /// <summary>
        /// Refresh progress bar
        /// </summary>
        /// <param name="progress">Progress value</param>
        public void RefreshProgressBar(int progress)
        {            
            this.CallJS("refreshProgressBar", new object[]
            {
                progress
            }, 
            false);
        }
        /// <summary>
        /// Disable popup message window
        /// </summary>
        public void DisablePopup()
        {
            this.CallJS("disablePopup", new object[] { "0" }, false);
        }
        /// <summary>
        /// Update progress bar with some progress information
        /// </summary>
        /// <param name="param"></param>
        public void UpdateProgressBar(object[] param)
        {
            this.CallJS("updateProgressBar", param, false);
        }
        /// <summary>
        /// Show progress indicator (circle)
        /// </summary>
        public void ShowActivityIndicator()
        {
            this.CallJS("showActivityIndicator", new object[] { }, false);
        }
        /// <summary>
        /// Disable progress indicator (circle)
        /// </summary>
        public void DisableActivityIndicator()
        {
            this.CallJS("disableActivityIndicator", new object[] { }, false);
        }

        public void RefreshPlates()
        {
            // Re-renders the plate list of the current airport so that the downloaded state of
            // each plate is shown. currentAirportId must still be in vecAirport, because
            // IsLockedAirport looks it up there.
            string result = HtmlUiHelper.GetPlatesHtml(GetPlateListByAirportId(this.currentAirportId), IsLockedAirport(this.currentAirportId));
            this.CallJS("refreshPlates", new object[]
            {
                result
            },
            false);
        }

        public void ShowEmbeddedViewer(string content)
        {
            // The flag is set first so that a close request during the viewer closes the viewer.
            // The main placement is saved before switching layouts, because LoadPdfFormAppearance
            // moves and resizes the form.
            isEmbeddedViewerOpen = true;
            this.SaveMainFormAppearance();
            LoadPdfFormAppearance();
            webBrowser.Enabled = true;
            
            this.CallJS("showEmbeddedViewer", new object[]
            {
                content
            },
            false);
        }

        /// <summary>
        /// Process javascript call description
        /// </summary>
        /// <param name="dict">Call description</param>
        private void ProcessJSCall(Dictionary<string, object> dict)
        {
            if (dict == null)
            {
                return;
            }

            SimPlatesHelper.WriteLog("Call from JS function name:" + dict["name"] + " with arguments:" + dict["arguments"], LoggingLevel.DEBUG);

            // Each call overwrites both the reply target and the arguments, which are shared with
            // every handler reached through reflection.
            this.ContainerDivId = (string)dict["id"];
            string method = (string)dict["name"];
            
            // "arguments" must be a JSON array. Every element is converted to a string, which is
            // why handlers use Convert or bool.Parse on what they read.
            this.arrayHolder = ((System.Collections.IEnumerable)dict["arguments"]).Cast<object>().Select(x => x.ToString()).ToArray();

            // Only public instance methods declared on MainForm can be reached. Private helpers
            // such as the string-taking OpenUrlInSystemBrowser overload are therefore excluded,
            // and the parameterless public overload resolves without ambiguity.
            var mi = this.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            try
            {
                // The method is invoked with no arguments. An unknown name (mi is null) or a
                // public method that needs parameters throws inside the try and is logged, and the
                // page then gets no reply.
                mi.Invoke(this, null);
            }
            catch (Exception exc)
            {
                SimPlatesHelper.WriteLog(exc);
            }
        }

        private void SetJsBufferWithResponse(object[] response)
        {
            // Shape of every reply: the values under "response", with "success" always true.
            var dictionaryResult = new Dictionary<string, object>();
            dictionaryResult["response"] = response;
            dictionaryResult["success"] = true;
            this.SetJsBuffer(this.ContainerDivId, dictionaryResult);
        }

        public void OnOpenWelcomeView()
        {
            this.webBrowser.Navigate(appData.WelcomeUrlPage);
        }

        public void OpenUrlInSystemBrowser()
        {
            var url = Convert.ToString(arrayHolder[0]);

            OpenUrlInSystemBrowser(url);

            // Replies with an empty string so the page's pending call receives an answer.
            this.SetJsBufferWithResponse(new object[] {string.Empty});
        }

        private void OpenUrlInSystemBrowser(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                Uri.TryCreate("http://" + url, UriKind.Absolute, out uri);
            }
            if (uri == null || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeMailto))
            {
                SimPlatesHelper.WriteLog(string.Format("OpenUrlInSystemBrowser ignored: {0}", url), LoggingLevel.DEBUG);
                return;
            }
            Process.Start(uri.AbsoluteUri);
        }

        public void ShowUserInfoBox()
        {
            ShowPopup(HtmlUiHelper.GetUserInfoBoxHtml());
        }

        public void CloseEmbeddedViewer()
        {
            // Reverses ShowEmbeddedViewer: the viewer placement is saved first, then the fixed
            // main layout is restored, so the next viewer opens where this one was left.
            SaveViewerFormAppearance();
            LoadMainFormAppearance();
            isEmbeddedViewerOpen = false;
            webBrowser.Enabled = true;
            webBrowser.Focus();
        }

        private void GetAppInfoInBackgroundThread()
        {
            // Only the first call creates the worker and the timer; later calls do nothing.
            if (this.appVersionRefreshTimer == null)
            {
                this.appVersionRefreshTimer = new System.Timers.Timer();
                this.appVersionRefreshTimer.Interval = 900000; // 15 Minutes
                var getVersionInfoWorker = new BackgroundWorker();
                getVersionInfoWorker.DoWork += (e, m) =>
                {
                    // Runs on a background thread and replaces the cached HTML when it finishes.
                    this.appInfoHtmlCache = HtmlUiHelper.GetAppInfoBoxHtml();
                };
                getVersionInfoWorker.WorkerReportsProgress = false;
                getVersionInfoWorker.RunWorkerAsync();

                // Every 900000 ms (15 minutes) the same worker runs again to refresh the cache.
                this.appVersionRefreshTimer.Elapsed += (e, m) =>
                {
                    getVersionInfoWorker.RunWorkerAsync();
                };

                this.appVersionRefreshTimer.Start();
            }
        }

        public void GetAppInfo()
        {
            // Here we're using the server to check for the latest version.
            if (!UnlockManager.AppInfo.WasVersionStringDownloaded  || string.IsNullOrWhiteSpace(this.appInfoHtmlCache))
            {
                UnlockManager.AppInfo.ResetVersionStringFromServer();
                this.appInfoHtmlCache = HtmlUiHelper.GetAppInfoBoxHtml();
            }            

            this.SetJsBufferWithResponse(new object[]
            {
                this.appInfoHtmlCache
            });
        }        

        public void GetRegisteredInfo()
        {
            var html = HtmlUiHelper.GetRegisteredInfoHtml();

            this.SetJsBufferWithResponse(new object[] { html });
        }

        public void GetIsDemoMode()
        {
            var isDemo = UnlockManager.AppInfo.IsDemo;
            var registeredTo = string.Empty;
            
            registeredTo = "Registered to :  <br>";
            registeredTo += "<h1>" + UnlockManager.AppInfo.UserFullName + "</h1>";
            
            registeredTo += UnlockManager.AppInfo.UserEmail;

            // The reply holds a lower-case "true" or "false", followed by HTML with the user's
            // full name in an h1 and the email after it.
            this.SetJsBufferWithResponse(new object[]
            {
                isDemo.ToString().ToLowerInvariant(),
                registeredTo
            });
        }
        
        public void Relock()
        {
        }
        
        public void GetStartupUpdateNotification()
        {
            BackgroundWorker worker = new BackgroundWorker();

            // The check runs on a worker thread. ShowPopup reaches the page through CallJS, and
            // the popup's yes action opens the update page.
            worker.DoWork += (e, m) =>
            {
                if (!this.IsStartupUpdateNotification)
                {
                    this.IsStartupUpdateNotification = true;
                    this.ShowPopup("New Updates Are Available!", "Go to update screen now?", false, "window.open('Update.htm', '_self');");
                }
            };

            worker.RunWorkerAsync();
        }

        public void GetRegisteredWelcomeMessage()
        {
            SetJsBufferWithResponse(new object[]
            {
                unlockWasSuccessful ? "true" : "false"
            });

            // Cleared after the reply, so the welcome page reports a successful unlock only once.
            unlockWasSuccessful = false;
        }

        public void GetRegisteredFailedMessage()
        {
            SetJsBufferWithResponse(new object[]
            {
                unlockWasUnSuccessful ? "true" : "false"
            });

            // Cleared after the reply, so a failed unlock is reported only once.
            unlockWasUnSuccessful = false;
        }

        public void GetCountriesByAlphabet()
        {
            // Records alphabetical list mode. Only the plates, airport info and navaid views get
            // markup, built from the first argument; other views get empty markup together with
            // the view name.
            SimPlatesHelper.CountryList = CountryListOptions.COUNTRIESALFABET;
            var alphabeticalMarkup = string.Empty;
            switch (SimPlatesHelper.SelectedMenuItem)
            {
                case ViewNames.PLATES:
                    alphabeticalMarkup = HtmlUiHelper.GetCountriesByAlphabetHtml(SimPlatesHelper.SelectedMenuItem, (string)this.arrayHolder[0]);
                    break;
                case ViewNames.AIRPORTINFO:
                    alphabeticalMarkup = HtmlUiHelper.GetCountriesByAlphabetHtml(SimPlatesHelper.SelectedMenuItem, (string)this.arrayHolder[0]);
                    break;
                case ViewNames.NAVAIDINFO:
                    alphabeticalMarkup = HtmlUiHelper.GetCountriesByAlphabetHtml(SimPlatesHelper.SelectedMenuItem, (string)this.arrayHolder[0]);
                    break;
                case ViewNames.WELCOME:
                    break;
                case ViewNames.MAIN:
                    break;
                case ViewNames.ABOUT:
                    break;
            }
            SetJsBufferWithResponse(new object[] 
            { 
                alphabeticalMarkup, 
                SimPlatesHelper.SelectedMenuItem.ToString() 
            });
        }

        public void GetRecentCountries()
        {
            SimPlatesHelper.CountryList = CountryListOptions.COUNTRIESRECENT;
            Flags flags = new Flags(SimPlatesHelper.SelectedMenuItem);
            string header = string.Empty;
            // At most 10 flags are shown in the plates view and 16 in the navaid and airport info
            // views, counting the fixed and last-pressed flags.
            int maxCount = 10;
            switch (SimPlatesHelper.SelectedMenuItem)
            {
                case ViewNames.NAVAIDINFO:
                    header = "NAVAID INFO";
                    maxCount = 16;
                    break;
                case ViewNames.AIRPORTINFO:
                    header = "AIRPORT INFO";
                    maxCount = 16;
                    break;
                case ViewNames.PLATES:
                    header = "PLATES";
                    break;
                default:
                    break;
            }
            string result = @" <table><td class='selected' onclick='OnFlagClick(this, 0);'>
                            <p style='padding: 2px 4px; font-family:Impact; color:White; font-size:18px; '>
                                " + header + "</p></td>";
            // In demo mode the first two values of Countries always lead the list, and each one
            // uses up one slot of maxCount.
            if (UnlockManager.AppInfo.IsDemo)
            {
                var demoCountryIds = (int[])Enum.GetValues(typeof(Countries));
                for (int i = 0; i < 2; i++)
                {
                    maxCount--;
                    result +=
                        HtmlUiHelper.GetFlagCellMarkup("onFlagClick", "this," + demoCountryIds[i], flags.GetFlagPath(demoCountryIds[i]), flags.GetName(demoCountryIds[i]), "tablePlatesCell");
                }
            }
            // The last pressed country comes next unless demo mode is on and that country is one
            // of those for which IsHawaiOrIcelandLastPressed is true.
            if (this.lastPressedCountryId > 0)
            {
                if (!UnlockManager.AppInfo.IsDemo || !this.IsHawaiOrIcelandLastPressed)
                {
                    maxCount--;
                    result +=
                        HtmlUiHelper.GetFlagCellMarkup("onFlagClick", "this," + this.lastPressedCountryId, flags.GetFlagPath(this.lastPressedCountryId), flags.GetName(this.lastPressedCountryId), "tablePlatesCell");
                }
            }
            // Skipped entries raise maxCount so the loop reads one entry further to fill the freed
            // slot. Example: non-demo plates view with last pressed country 5 gives 10 − 1 = 9; if
            // entry 3 is country 5 it is skipped and maxCount returns to 10, so 9 other flags
            // follow the last pressed one. ListEntry must hold at least as many entries as the
            // loop reaches.
            for (int i = 0; i < maxCount; i++)
            {
                Flag flag = flags.ListEntry[i];
                if (this.lastPressedCountryId == flag.CountryId || (UnlockManager.AppInfo.IsDemo && SimPlatesHelper.IsHawaiiOrIcelandCountry(flag.CountryId)))
                {
                    maxCount++;
                    continue;
                }
                result +=
                    HtmlUiHelper.GetFlagCellMarkup("onFlagClick", "this," + flag.CountryId.ToString(), flags.GetFlagPath(flag.CountryId), flags.GetName(flag.CountryId), "tablePlatesCell");
            }
            result += "</table>";

            SetJsBufferWithResponse(new object[] { result, SimPlatesHelper.SelectedMenuItem.ToString() });
        }

        public void GetStates()
        {            
            SimPlatesHelper.WriteLog(string.Format("Call from JS function name: GetStates with arguments: {0}", this.arrayHolder), LoggingLevel.DEBUG);
            // Two flag cells per row: an even index opens a <tr> and the following odd index
            // closes it. The reply also carries the breadcrumb for the last pressed country.
            var statesRetrieved = "<table class=\"tablePlates\">";
            int i = -1;
            foreach (FlagState flag in this.stateFlags.VecFlags)
            {
                i++;
                int result = i % 2;
                statesRetrieved = statesRetrieved + ((result == 0) ? "<tr>" : string.Empty);
                statesRetrieved =
                    statesRetrieved + HtmlUiHelper.GetFlagCellMarkup("onFlagClick", "this," + flag.CountryStateID.ToString(), this.stateFlags.GetFlagPath(flag.CountryStateID), this.stateFlags.GetName(flag.CountryStateID), "tablePlatesCell");

                statesRetrieved = statesRetrieved + ((result != 0) ? "</tr>" : string.Empty);
            }
            statesRetrieved += "</table>";

            string crumbCountryMarkup = HtmlUiHelper.GetCrumbCountryByCountryIdHtml(lastPressedCountryId, false);

            SetJsBufferWithResponse(new object[] { statesRetrieved, crumbCountryMarkup });
        }

        public void OnSearchClick()
        {
            SimPlatesHelper.WriteLog("Call from JS function name: OnSearchClick", LoggingLevel.DEBUG);
            var searchString = (string)this.arrayHolder[0];
            // Dispatches by the current view. Other views return without a reply.
            switch (SimPlatesHelper.SelectedMenuItem)
            {
                default:
                return;
                case ViewNames.PLATES:
                    this.GetAirportWithPlatesBySearch(searchString);
                return;
                case ViewNames.AIRPORTINFO:
                    this.GetAirportBySearch(searchString);
                return;
                case ViewNames.NAVAIDINFO:
                    this.GetNavaidsBySearch(searchString);
                return;
            }          
        }

        public void OnCountryClick()
        {
            SimPlatesHelper.WriteLog(string.Format("Call from JS function name:OnCountryClick with arguments: {0}", this.arrayHolder), LoggingLevel.DEBUG);
            // Arguments: [0] is the country or state id, [1] is the filter flags.
            this.lastPressedCountryId = Convert.ToInt32(this.arrayHolder[0]);
            this.Filter.Flags = Convert.ToInt32(this.arrayHolder[1]);
            // Id 10199 opens the state list in every view instead of an airport or navaid list.
            if (this.lastPressedCountryId == 10199)
            {
                this.GetStates();
            }
            else
            {
                switch (SimPlatesHelper.SelectedMenuItem)
                {
                    case ViewNames.PLATES:
                        this.GetAirportsByCountry(this.lastPressedCountryId);
                        break;
                    case ViewNames.AIRPORTINFO:
                        this.GetAirportsForAirportInfoByCountry(this.lastPressedCountryId);
                        break;
                    case ViewNames.NAVAIDINFO:
                        this.GetNavaidsByCountry(this.lastPressedCountryId);
                        break;
                }
            }

            // Ids above 1000 are counted as country views and all others as state views, so a
            // click on 10199 is counted as a country view.
            if (lastPressedCountryId > 1000)
            { 
                DataManager.AddViewCountForCountry(lastPressedCountryId);
            }
            else
            {
                DataManager.AddViewCountForState(lastPressedCountryId);
            }
        }

        public void OnCancelClick()
        {
            this.PlatesDownloader.Cancel();
        }

        public void OnExitCancel()
        {
            this.isExitConfirmActive = false;
        }

        public void OnAirportClick()
        {
            // Arguments: [0] is the airport id, which must be in vecAirport; [1] is the filter
            // flags.
            this.currentAirportId = Convert.ToInt32(this.arrayHolder[0]);
            this.Filter.Flags = Convert.ToInt32(this.arrayHolder[1]);
            string platesScreenMarkup = string.Empty;

            switch (SimPlatesHelper.SelectedMenuItem)
            {
                // The plates view replies with the airport's plate list. The airport info view
                // opens the embedded viewer and also replies with the same markup, unless the
                // airport is locked, in which case it shows the popup and returns without a reply.
                // All other views reply with empty markup.
                case ViewNames.PLATES:
                    platesScreenMarkup = HtmlUiHelper.GetPlatesHtml(this.GetPlateListByAirportId(this.currentAirportId), IsLockedAirport(this.currentAirportId));
                    break;
                case ViewNames.AIRPORTINFO:
                    var isLocked = IsLockedAirport(this.currentAirportId);
                    if (this.DemoPopupIfLocked(isLocked))
                    {
                        return;
                    }
                    platesScreenMarkup = HtmlUiHelper.GetAirportInfoHtmlByAirportId(this.currentAirportId);
                    ShowEmbeddedViewer(platesScreenMarkup);
                    break;
                case ViewNames.WELCOME:
                    break;
                case ViewNames.MAIN:
                    break;
                case ViewNames.NAVAIDINFO:
                    break;
                case ViewNames.ABOUT:
                    break;
            }
            string crumbAirportMarkup = HtmlUiHelper.GetCrumbAirportsWithImageTableHtml(currentAirportId, lastPressedCountryId);
            SetJsBufferWithResponse(new object[] { platesScreenMarkup, crumbAirportMarkup });
        }

        public void GetAirportWithPlatesBySearch(string searchString)
        {
            // Plates are loaded for every search result, with 10000 passed as the search's upper
            // bound, and only airports with at least one plate are listed. vecAirport keeps the
            // full result for IsLockedAirport.
            this.vecAirport = this.airports.FillBySearch(searchString, 10000);
            this.plates.Initialize(this.vecAirport, this.Filter, IsOffline);
            this.plates.FillAirportsVec(this.vecAirport, this.Filter, IsOffline);
            List<Airport> vecAirportTemp = new List<Airport>();

            for (int i = 0; i < this.vecAirport.Count; i++)
            {
                if (this.vecAirport[i].vecPlates.Count > 0)
                {
                    vecAirportTemp.Add(this.vecAirport[i]);
                }
            }
            string html;
            if (vecAirportTemp.Count == 0)
            {
                html = MainForm.noMatch_Airports_PlatesHtmlImg;
            }
            else
            {
                html = HtmlUiHelper.GetAirportsTableHtml(vecAirportTemp);
            }
            SetJsBufferWithResponse(new object[] 
            {
                html
            });
        }

        public void GetAirportsForAirportInfoByCountry(int countryId)
        {
            // Same id split as OnCountryClick. Unlike GetAirportsByCountry, no plates are loaded,
            // so every airport of the country or state is listed.
            if (countryId > 1000)
            {
                vecAirport = airports.FillByCountry(countryId);
            }
            else
            {
                vecAirport = airports.FillByStates(countryId);
            }

            var airportTableHtml = HtmlUiHelper.GetAirportsWithImageTableHtml(vecAirport);
            var crumbCountryMarkup = HtmlUiHelper.GetCrumbCountryByCountryIdHtml(countryId, false);

            SetJsBufferWithResponse(new object[] { airportTableHtml, crumbCountryMarkup });
        }
        
        public void GetAirportsByCountry(int countryId)
        {
            SimPlatesHelper.WriteLog(string.Format("Call from JS function name:GetAirportByCountry with arguments: {0}", this.arrayHolder), LoggingLevel.DEBUG);
            var airportTableHtml = string.Empty;
            if (countryId > 1000)
            {
                vecAirport = this.airports.FillByCountry(countryId);
            }
            else
            {
                vecAirport = this.airports.FillByStates(countryId);
            }
            // Plates are loaded for every airport of the country or state, and airports without
            // plates are dropped from the table.
            this.plates.Initialize(this.vecAirport, this.Filter, IsOffline);
            this.plates.FillAirportsVec(this.vecAirport, this.Filter, IsOffline);
            var vecAirportTemp = new List<Airport>();

            for (int i = 0; i < this.vecAirport.Count; i++)
            {
                if (this.vecAirport[i].vecPlates.Count > 0)
                {
                    vecAirportTemp.Add(this.vecAirport[i]);
                }
            }

            airportTableHtml = string.Empty;
            if (vecAirportTemp.Count > 0)
            {
                airportTableHtml = HtmlUiHelper.GetAirportsTableHtml(vecAirportTemp);
            }
            else
            {
                airportTableHtml = MainForm.noMatch_Airports_PlatesHtmlImg;
            }

            var crumbCountryMarkup = HtmlUiHelper.GetCrumbCountryByCountryIdHtml(countryId, false);
            SetJsBufferWithResponse(new object[] { airportTableHtml, crumbCountryMarkup });
        }

        public List<Plate> GetPlateListByAirportId(int airportId)
        {
            SimPlatesHelper.WriteLog(string.Format("Call from JS function name:GetPlateListByAirportId(int airportId) with arguments: {0}", this.arrayHolder), LoggingLevel.DEBUG);

            List<Plate> list = null;

            // Loads this one airport fresh and replaces the contents of this.plates, which
            // OnPlateClick later searches by id.
            var vecAirportTemp = this.airports.FillByAirport(airportId);
            this.plates.Initialize(vecAirportTemp, this.Filter, IsOffline);
            this.plates.FillAirportsVec(vecAirportTemp, this.Filter, IsOffline);

            for (int i = 0; i < this.plates.PlateList.Count; i++)
            {
                // Marks each plate as downloaded or not according to the files on disk, so the
                // markup shows the current state.
                ApplicationData.FindDownloads(this.plates.PlateList[i]);
            }

            SimPlatesHelper.WriteLog("end of GetPlateListByAirportId(int airportId)", LoggingLevel.DEBUG);

            // FillByAirport must return at least one airport. The result is the first airport's
            // plates sorted by DESCRIPTION.
            list = vecAirportTemp[0].vecPlates;
            if (list == null)
            {
                return null;
            }            
            return list.OrderBy(p => p.DESCRIPTION).ToList();
        }

        public void OnPlateClick()
        {
            SimPlatesHelper.WriteLog(string.Format("Call from JS function name:OnPlateClick with arguments: {0}", this.arrayHolder), LoggingLevel.DEBUG);
            int id = Convert.ToInt32(this.arrayHolder[0]);
            // The plate must come from the last plate listing, which filled this.plates.
            Plate aPlate = this.plates.PlateById(id);
            if (DemoPopupIfLocked(IsLockedAirport(aPlate.AIRPORTID)))
            {
                return;
            }
            // Refreshes bDownloaded from disk, so a plate saved since the last listing opens
            // without a new download.
            ApplicationData.FindDownloads(aPlate);
            if (aPlate.bDownloaded)
            {
                SimPlatesHelper.WriteLog("Plate found", LoggingLevel.DEBUG);
                this.ShowPdf(aPlate);
            }
            else
            {
                this.InitializeDownloadWithPopup("Initializing download...");
                // The download starts only when the fixed reachability host answers. Otherwise the
                // no-network warning is shown.
                if (Reachability.IsHostReachable("http://www.google.com/"))
                {
                    System.Timers.Timer timeoutTimer = this.CreateConnectionTimeoutTimerForProgressBar();

                    BackgroundWorker worker = new BackgroundWorker();
                    // Queues the single plate file on the worker thread, first clearing whatever
                    // the shared downloader held. RunWorkerCompleted is raised back on the UI
                    // thread, where the handlers are set and the download starts.
                    worker.DoWork += (e, m) =>
                    {
                        this.PlatesDownloader.FilesToDownload.Clear();
                        this.PlatesDownloader.FilesToDownload.Add(appData.GetUrlAndFileForPlate(aPlate));
                    };

                    worker.RunWorkerCompleted += (e, m) =>
                    {

                        string desc = aPlate.DESCRIPTION;

                        // We need to set the handlers after the worker has done its job, as it will be referenced by the UI processing thread.
                        this.PlatesDownloader.UpdateProgressPercentageHandler = (percentage) =>
                        {
                            // Each progress report shows the plate description and percentage and
                            // stops the timeout, because data is arriving.
                            this.UpdateProgressBar(new object[]
                            {
                                desc,
                                ""
                            });

                            this.RefreshProgressBar(percentage);
                            timeoutTimer.Stop();
                        };

                        //At the end of the download
                        this.PlatesDownloader.DownloadFinishedHandler = () =>
                        {
                            timeoutTimer.Stop();
                            // Opens the plate, closes the popup and re-renders the list so this
                            // plate shows as downloaded.
                            this.ShowPdf(aPlate);
                            this.DisablePopup();
                            this.RefreshPlates();
                        };

                        this.PlatesDownloader.DownloadCanceledHandler = () =>
                        {
                            timeoutTimer.Stop();
                        };

                        this.PlatesDownloader.DownloadErrorHandler = () =>
                        {
                            timeoutTimer.Stop();
                            this.DisablePopup();
                            this.ShowPopup("Sorry, but this plate cannot be downloaded at this time. Have you recently checked if a database update is available? This might fix this issue. Occasionally, plates might be temporarily unavailable due to server or network unavailability. In that case, please check back in a short while.", true);
                        };

                        // Started first, so an error raised while the download starts stops it.
                        timeoutTimer.Start();
                        this.PlatesDownloader.Download();
                    };

                    worker.RunWorkerAsync();
                    return;
                }
                else
                {
                    this.ShowNoNetworkConnectionWarning();
                }
                return;
            }
        }

        public void OnExternalPdfClicked()
        {
            SimPlatesHelper.IsExternalPdfViewer = !SimPlatesHelper.IsExternalPdfViewer;
        }

        public void SetPlatesOptions()
        {
            var variableValue = SimPlatesHelper.IsExternalPdfViewer ? "true" : "false";
            this.SetJsBufferWithResponse(new object[]
            {
                variableValue
            });
        }

        public void GetPlatesByAirportId()
        {
            SimPlatesHelper.WriteLog(string.Format("Call from JS function name:GetPlatesByAirportId with arguments: {0}", this.arrayHolder), LoggingLevel.DEBUG);
            // Downloads every missing plate of one airport. A locked airport returns silently,
            // with no popup and no reply.
            int airportId = Convert.ToInt32(this.arrayHolder[0]);
            if (IsLockedAirport(airportId))
            {
                return;
            }
            this.InitializeDownloadWithPopup("Preparing download list...");
            // The list is built on the UI thread, and the download state is checked on the worker.
            // The two lists are filled in step, so index i refers to the same plate in both.
            List<Plate> items = this.GetPlateListByAirportId(airportId);
            
            List<UrlAndFile> plateFilesToDownload = new List<UrlAndFile>();
            List<Plate> platesToDownload = new List<Plate>();

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (e, m) =>
            {
                for (int i = 0; i < items.Count; i++)
                {
                    ApplicationData.FindDownloads(items[i]);
                    if (!items[i].bDownloaded)
                    {
                        plateFilesToDownload.Add(appData.GetUrlAndFileForPlate(items[i]));
                        platesToDownload.Add(items[i]);
                    }
                }
            };

            worker.RunWorkerCompleted += (e, m) =>
            {
                // When nothing is missing, the progress popup is replaced with a notice that all
                // plates are already downloaded.
                if (plateFilesToDownload.Count > 0)
                {
                    if (Reachability.IsHostReachable("http://www.google.com/"))
                    {

                        var timeoutTimer = this.CreateConnectionTimeoutTimerForProgressBar();

                        this.PlatesDownloader.FilesToDownload.Clear();
                        this.PlatesDownloader.FilesToDownload.AddRange(plateFilesToDownload);
                        this.PlatesDownloader.UpdateProgressPercentageHandler = (percentage) =>
                        {

                            this.RefreshProgressBar(percentage);
                            timeoutTimer.Stop();

                        };
                        this.PlatesDownloader.UpdateDownloadedFileIndexHandler = (fileIndex) =>
                        {
                            // Shows fileIndex + 1 as the count of completed files; for three
                            // files, index 0 gives "1 of 3 files complete". The timeout is
                            // restarted so the next file also gets 15 seconds to report progress.
                            var description = platesToDownload[fileIndex].DESCRIPTION;
                            string downloadStatus = (fileIndex + 1).ToString() + " of " + plateFilesToDownload.Count.ToString() + " files complete";

                            this.UpdateProgressBar(new object[]
                            {
                                description,
                                downloadStatus
                            });

                            this.RefreshPlates();

                            timeoutTimer.Start();
                        };

                        //At the end of the download
                        this.PlatesDownloader.DownloadFinishedHandler = () =>
                        {
                            timeoutTimer.Stop();
                            this.DisablePopup();
                            this.RefreshPlates();
                        };

                        this.PlatesDownloader.DownloadCanceledHandler = () =>
                        {
                            timeoutTimer.Stop();
                        };

                        this.PlatesDownloader.DownloadErrorHandler = () =>
                        {
                            timeoutTimer.Stop();
                            this.DisablePopup();
                            this.ShowPopup("Sorry, but some items cannot be downloaded at this time. Have you recently checked if a database update is available? This might fix this issue. Occasionally, plates might be temporarily unavailable due to server or network unavailability. In that case, please check back in a short while.", true);
                        };

                        // Before starting, the popup shows the first plate and "0 of N files
                        // complete"; with four files, that reads "0 of 4 files complete".
                        var desc = platesToDownload[0].DESCRIPTION;
                        string initialDownloadStatus = "0 of " + plateFilesToDownload.Count.ToString() + " files complete";

                        this.UpdateProgressBar(new object[]
                        {
                            desc,
                            initialDownloadStatus
                        });

                        this.RefreshProgressBar(0);

                        // The timer starts before Download, so a download that never reports
                        // progress still ends with the timeout popup.
                        timeoutTimer.Start();
                        this.PlatesDownloader.Download();
                    }
                    else
                    {
                        this.ShowNoNetworkConnectionWarning();
                    }
                }
                else
                {
                    this.DisablePopup();
                    this.ShowPopup("All plates are downloaded already.", true);
                }
            };
            worker.RunWorkerAsync();
        }

        public void GetAirportBySearch(string searchString)
        {            
            vecAirport = airports.FillBySearch(searchString, 10000);
            string html;
            if (vecAirport.Count == 0)
            {
                html = MainForm.noMatch_AirportsHtmlImg;
            }
            else
            {
                html = HtmlUiHelper.GetAirportsWithImageTableHtml(this.vecAirport);
            }
            
            SetJsBufferWithResponse(new object[] { html });
        }
        
        private void GetNavaidsByCountry(int countryId)
        {
            string html = string.Empty;
            List<NavAid> vecNavaid;
            if (countryId > 1000)
            {
                vecNavaid = this.navaids.FillByCountryId(countryId);
            }
            else
            {
                vecNavaid = this.navaids.FillByStateId(countryId);
            }
            html = HtmlUiHelper.GetNavaidsHtml(vecNavaid);

            var crumbCountryMarkup = HtmlUiHelper.GetCrumbCountryByCountryIdHtml(countryId, false);
            SetJsBufferWithResponse(new object[] { html, crumbCountryMarkup });
        }

        public void GetNavaidsBySearch(string searchString)
        {
            var vecNavaids = navaids.FillBySearch(searchString);
            string html;
            if (vecNavaids.Count == 0)
            {
                html = MainForm.noMatch_OtherHtmlImg;
            }
            else
            {
                html = HtmlUiHelper.GetNavaidsHtml(vecNavaids);
            }

            SetJsBufferWithResponse(new object[] { html });
        }

        public void OnNavaidClick()
        {
            int navaidId = Convert.ToInt32(this.arrayHolder[0]);

            var navaid = this.navaids.FillByNavaidId(navaidId);

            var isLocked = SimPlatesHelper.IsLockedCountry(navaid.CountryID);

            if (this.DemoPopupIfLocked(isLocked))
            {
                return;
            }

            string html = HtmlUiHelper.GetNavaidInfoHtml(navaid);
            ShowEmbeddedViewer(html);
        }
        
        public void GetNotes()
        {
            SimPlatesHelper.WriteLog("Get Notes", LoggingLevel.DEBUG);
            string variableValue = string.Empty;
            this.SetJsBufferWithResponse(new object[] 
                {
                    variableValue
                });
        }

        public void SetLoggingOption()
        {
            var variableValue = SimPlatesHelper.IsLoggingEnabled ? "chkmark-check" : "chkmark-uncheck";
            this.SetJsBufferWithResponse(new object[]
            {
                variableValue
            });
        }

        public void SetExternalPdfViewerOption()
        {
            var optionState = SimPlatesHelper.IsExternalPdfViewer ? "chkmark-check" : "chkmark-uncheck";
            this.SetJsBufferWithResponse(new object[]
            {
                optionState
            });
        }

        public void OnLoggingClick()
        {
            SimPlatesHelper.IsLoggingEnabled = bool.Parse((string)this.arrayHolder[0]);
            SimPlatesHelper.WriteLog("Call OnLoggingClick() IsLogging " + SimPlatesHelper.IsLoggingEnabled, LoggingLevel.DEBUG);
        }

        public void OnExternalPdfViewerClick()
        {
            SimPlatesHelper.IsExternalPdfViewer = bool.Parse((string)this.arrayHolder[0]);
            SimPlatesHelper.WriteLog("Call OnExternalPdfViewerClick() IsExternalPdfViewer: " + SimPlatesHelper.IsExternalPdfViewer, LoggingLevel.DEBUG);
        }

        public void OnDeleteAllClick()
        {
            SimPlatesHelper.WriteLog("Call OnDeleteAllClick()", LoggingLevel.DEBUG);
            ShowPopup("SimPlates X Ultra", "Are you sure that you want to delete all downloaded plates?", false, "DeleteAllPlates();");
        }

        public void DeleteAllPlates()
        {
            if (Directory.Exists(ApplicationData.PlatesRootFolder))
            {
                Directory.Delete(ApplicationData.PlatesRootFolder, true);
            }
        }

        public void OnUpdateClick()
        {           
            SimPlatesHelper.WriteLog("Call from JS function name: UpdateDataBase", LoggingLevel.DEBUG);
            // Fetches version information from the server first, so the checks below compare
            // against the current server versions.
            UnlockManager.AppInfo.ResetVersionStringFromServer();

            // Up-to-date data only gets an information popup. A data update is offered only when
            // the program itself is latest; otherwise the user is told to update the application
            // first.
            if (UnlockManager.AppInfo.IsLatestData)
            {
                this.ShowPopup("Data is up to date.", MainForm.GetDataStatusMessage(), true);
            }
            else if (!UnlockManager.AppInfo.IsLatestProgram)
            {
                this.ShowPopup("Please update the application.", MainForm.GetAppStatusMessage(), true);
            }
            else
            {
                this.InitializeDownloadWithPopup("Initializing download...");

                // Current settings are captured before the download and later imported into the
                // new database without DataVersion, so the old data version is not copied over the
                // new one.
                var settingsToCopy = DataManager.GetSettings();
                try
                {
                    settingsToCopy.Remove("DataVersion");
                }
                catch
                {
                }

                UrlAndFile file = new UrlAndFile("http://updates.example/updates/simplates_update/SimplatesUltraStatusAndUpdates.aspx?action=getdataupdate", this.appData.UpdatesTempFile);

                // The update archive is saved to UpdatesTempFile through the shared downloader.
                // Only the progress, error and finished handlers are replaced here.
                this.PlatesDownloader.FilesToDownload.Add(file);

                this.PlatesDownloader.UpdateProgressPercentageHandler = (percentage) =>
                {
                    this.RefreshProgressBar(percentage);
                };

                this.PlatesDownloader.DownloadErrorHandler = () =>
                {
                    this.DisablePopup();
                    this.ShowPopup("Sorry, but updates are not available at this time. Occasionally, updates might be temporarily unavailable due to server or network unavailability. In that case, please check back in a short while.", true);
                };

                this.PlatesDownloader.DownloadFinishedHandler = () =>
                {
                    this.UpdateDatabase(settingsToCopy);
                };

                object[] param = { "Downloading updates...", string.Empty };
                this.UpdateProgressBar(param);
                this.RefreshProgressBar(0);
                this.PlatesDownloader.Download();
            }
        }

        private void UpdateDatabase(Dictionary<string, string> settingsToCopy)
        {
            var desc = "Updating...";
            var downloadStatus = string.Empty;

            object[] param = { desc, downloadStatus };
            this.UpdateProgressBar(param);
            this.RefreshProgressBar(0);

            // The downloaded archive is renamed to the temp name with "r" appended, which frees
            // the temp name for the first extracted file.
            var updateTempZipFile = appData.UpdatesTempFile + "r";

            SimPlatesHelper.MoveFile(this.appData.UpdatesTempFile, updateTempZipFile);

            try
            {
                // Only the first extracted file is used. An unzip failure shows the error popup
                // and returns before the live data file has been touched.
                SimPlatesHelper.MoveFile(ZipHelper.UnZip(updateTempZipFile)[0], this.appData.UpdatesTempFile);
            }
            catch
            {
                this.DisablePopup();
                DoDelayWithEvents(200);
                this.ShowPopup("Updates error!", "Unfortunately, I was unable to check for database updates at this time.  Please try again later, or, if the problem persists, please re-download the software from <span class=\"openInExternal2\" onclick=\"openUrlInSystemBrowser('www.chartviewer.example');\">www.chartviewer.example</span> as this will have a recent version of the database.", true);
                return;
            }

            // The new database is opened from the temp path, encrypted and given the copied
            // settings before it replaces the current one.
            DataManager.ConnectDb(this.appData.UpdatesTempFile);
            DataManager.EncryptDb();
            this.RefreshProgressBar(20);
            DataManager.ImportSettings(settingsToCopy);

            this.RefreshProgressBar(30);            
            // The current data file is moved aside before the new file is moved into its path. The
            // default database is then reconnected and the old copy deleted.
            SimPlatesHelper.MoveFile(this.appData.DataFile, this.appData.OldDataTempFile);

            this.RefreshProgressBar(80);
            SimPlatesHelper.MoveFile(this.appData.UpdatesTempFile, this.appData.DataFile);
            
            DataManager.ConnectDb();
            File.Delete(this.appData.OldDataTempFile);
            this.RefreshProgressBar(100);

            desc = "Update complete!";
            downloadStatus = "Please remember to check for updates often, especially if you find certain plates becoming unavailable. This is a sure sign that a database update has occurred.";

            
            this.DisablePopup();
            // The yes action of the final popup reloads the main menu.
            this.ShowPopup(desc, downloadStatus, true, "window.open('MainMenu.htm', '_self');");
            UnlockManager.AppInfo.ResetVersionStringFromServer();
            // The cached version box still names the old data version.
            this.appInfoHtmlCache = null;
            this.RefreshAppInfo();
        }

        public void RefreshAppInfo()
        {
            // Asks the page to refresh its info box. After UpdateDatabase clears the cache, the
            // box's next GetAppInfo rebuilds it from fresh data.
            CallJS("refreshAppInfo", new object[] { }, false);
        }

        private static string GetDataStatusMessage()
        {
            return string.Format("Version of your database is: {0}. It is the latest available version.", UnlockManager.AppInfo.ProgramDataVersion);
        }

        private static string GetAppStatusMessage()
        {
            return string.Format("Version of your application is: {0}. The latest available version is: {1}. Please download  the software from <span class=\"openInExternal2\" onclick=\"openUrlInSystemBrowser('www.chartviewer.example');\">www.chartviewer.example</span> and update it first.", UnlockManager.AppInfo.ProgramVersion, UnlockManager.AppInfo.LatestProgramVersion);
        }

        public void OnUnlockClick()
        {
            SimPlatesHelper.WriteLog("Call from JS function name:OnUnlockClick ", LoggingLevel.DEBUG);
        }

        public void OnBuyClick()
        {
            SimPlatesHelper.WriteLog("Call from JS function name:OnBuyClick ", LoggingLevel.DEBUG);
            OpenUrlInSystemBrowser(UnlockManager.PurchaseUrl);
        }

        public void OnBuyRestoreClick()
        {
            SimPlatesHelper.WriteLog("Call from JS function name:OnBuyRestoreClick ", LoggingLevel.DEBUG);
            
        }

        public void OnContinueDemoClick()
        {
            SimPlatesHelper.WriteLog(string.Format("Call from JS function name:OnContinueDemoClick with arguments: {0}", this.arrayHolder), LoggingLevel.DEBUG);
        }

        public void OnUnlockCodeSubmit()
        {
            // Reads the current source text of the focused frame through the native WebView
            // interface and passes all of it to Unlock, which searches it for unlock text.
            WebView nativeView = (WebView)webBrowser.GetWebView();
            nativeView.mainFrame();
            dynamic focusedFrame = nativeView.focusedFrame();
            string confettiString = ((webFrame)focusedFrame).dataSource().representation().documentSource();
            
            SimPlatesHelper.WriteLog("Call from JS function name: OnUnlockCodeSubmit", LoggingLevel.DEBUG);
            Unlock(confettiString);
        }       

        public void ProceedWithUnlock()
        {
            CallJS("showUnlockForm", new object[] { }, false);
            isUnlockFormOpen = true;
        }
        
        void Unlock(string confettiString)
        {
            // Both flags are cleared first. Text without unlock content therefore leaves neither
            // flag set and nothing else happens, and the unlock form stays open.
            unlockWasUnSuccessful = false;
            unlockWasSuccessful = false;

            if (UnlockManager.TextContainsConfetti(confettiString))
            {
                CloseUnlockForm();
                // Success navigates to the main menu and failure to the welcome page. The welcome
                // page reads the matching flag once through GetRegisteredWelcomeMessage or
                // GetRegisteredFailedMessage.
                if (UnlockManager.TryUnlockWithTextThatContainsConfetti(confettiString))
                {
                    unlockWasSuccessful = true;
                    this.webBrowser.Navigate(appData.MainMenuUrlPage);
                }
                else
                {
                    unlockWasUnSuccessful = true;
                    this.webBrowser.Navigate(appData.WelcomeUrlPage);
                }
            }
        }

        private void CloseUnlockForm()
        {
            // The page is asked to close the form only when it is open, but the flag is cleared in
            // either case.
            if (isUnlockFormOpen)
            {
                CallJS("closeUnlockForm", new object[] { }, false);
            }
            isUnlockFormOpen = false;
        }
        
        public void GetWelcomeMessage()
        {
            // An anonymous user gets "Welcome to". A user named X gets "Welcome, <span>X </span>,
            // to". The second reply value is "discount" or empty.
            var resultText = string.Format("Welcome{0} to", UnlockManager.AppInfo.IsAnonymousUser ? string.Empty : string.Format(", <span>{0} </span>, ", UnlockManager.AppInfo.UserFullName));
            SetJsBufferWithResponse(new object[]
            {
                resultText,
                (object)(UnlockManager.AppInfo.IsElligibleForDiscount ? "discount" : string.Empty)
            });
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only when disposing is true, then lets Form release
            // the rest.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the browser with a 1010x600 minimum size and wires its title and navigation
        /// events, which are the two ways the page reaches this form.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.webBrowser = new WebKit.WebKitBrowser();
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            this.webBrowser.AutoValidate = AutoValidate.Disable;
            this.webBrowser.BackColor = SystemColors.WindowText;
            this.webBrowser.BackgroundImageLayout = ImageLayout.None;
            this.webBrowser.CausesValidation = false;
            this.webBrowser.Cursor = Cursors.Hand;
            this.webBrowser.Location = new Point(-1, -1);
            this.webBrowser.MinimumSize = new Size(1010, 600);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.RightToLeft = RightToLeft.No;
            this.webBrowser.Size = new Size(1010, 600);
            this.webBrowser.TabIndex = 0;
            this.webBrowser.Url = null;
            this.webBrowser.DocumentTitleChanged += new EventHandler(this.webBrowser_DocumentTitleChanged);
            this.webBrowser.Navigating += new WebBrowserNavigatingEventHandler(this.webBrowser_Navigating);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ControlLightLight;
            this.ClientSize = new Size(1008, 598);
            this.Controls.Add(this.webBrowser);
            this.ForeColor = SystemColors.AppWorkspace;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimumSize = new Size(1014, 626);
            this.Name = "MainForm";
            this.SizeGripStyle = SizeGripStyle.Show;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "SimPlatesX Ultra";
            this.ResumeLayout(false);
        }
    }
}
