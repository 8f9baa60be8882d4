using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimPlatesUltra;
using SimPlatesUltra.Core;
using WebKit.DOM;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimPlatesUltra.Tests
{
    /// <summary>
    /// Runs the program as a user does: HOME in a temporary folder, the current directory at the
    /// build output (GridComCtl.ocx, Html/, img/), the server stand-in behind http_proxy, and
    /// Program.Main on its own UI thread. Tests drive MainForm the way a page does.
    /// </summary>
    public static class App
    {
        public static readonly string Home = Environment.GetEnvironmentVariable("HOME");
        public static readonly string Output = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string UpdateDb = Path.Combine(Home, "update.db");
        private static readonly Process server;
        private static int callCount;

        static App()
        {
            Assert.Equal("/tmp/simplates-ultra-tests-home", Home);
            Assert.Equal("/tmp/simplates-ultra-tests-tmp", Path.GetTempPath().TrimEnd('/'));
            foreach (string folder in new[] { Home, Path.GetTempPath() })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                Directory.CreateDirectory(folder);
            }
            Environment.CurrentDirectory = Output;
            // GridComCtl.ocx is the chart database file, opened here with sqlite3; the copy lets
            // the server offer it as a data update while the data version stored in its Settings
            // row is changed for the tests.
            File.Copy(Path.Combine(Output, "GridComCtl.ocx"), UpdateDb);
            Run("sqlite3", "\"" + UpdateDb + "\" \"UPDATE Settings SET SettingValue = '2026.12' WHERE SettingKey = 'DataVersion'\"");
            string stubs = Path.GetFullPath(Path.Combine(Output, "../../../../../stubs/server"));
            server = Process.Start(new ProcessStartInfo("python3",
                $"\"{stubs}/server.py\" --folder \"{stubs}/sample\" --update-db \"{UpdateDb}\" --program-version 1.0.0.0")
            { UseShellExecute = false, RedirectStandardOutput = true });
            // The server's first output line ends with the port it listens on, so the last
            // space-separated word is taken; ReadLine blocks until the server prints it.
            string port = server.StandardOutput.ReadLine().Split(' ').Last();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Kill();
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
        }

        public static void Run(string file, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
        }

        /// <summary>
        /// The running main window. Program.Main runs again when the last run has exited, on the
        /// same UI thread: Mono's WinForms posts asynchronous completions to the first UI thread.
        /// </summary>
        public static MainForm Form
        {
            get
            {
                // alive is false before the first run and after Main returns, e.g. after Restart;
                // this read then starts a new run.
                if (!alive)
                {
                    // The earlier instance is kept so the wait below only ends once the new run
                    // has made its own MainForm.
                    var started = MainForm.Instance;
                    if (uiThread == null)
                    {
                        uiThread = new Thread(() =>
                        {
                            while (true)
                            {
                                alive = true;
                                try
                                {
                                    // Invoking the entry assembly's entry point runs Program.Main,
                                    // which blocks in Application.Run until the main window
                                    // closes.
                                    typeof(MainForm).Assembly.EntryPoint.Invoke(null, null);
                                }
                                catch (Exception e)
                                {
                                    startError = e.ToString();
                                }
                                alive = false;
                                // After a run ends the thread parks here; the next Form read calls
                                // Set, and the loop runs Main again on this same thread.
                                startAgain.WaitOne();
                            }
                        });
                        uiThread.SetApartmentState(ApartmentState.STA);
                        uiThread.IsBackground = true;
                        uiThread.Start();
                    }
                    else
                    {
                        startAgain.Set();
                    }
                    // The window counts as started only with a handle, so Invoke works, and a
                    // loaded page; the 90 second limit allows for a slow first start.
                    WaitFor(() => alive && MainForm.Instance != started && MainForm.Instance.IsHandleCreated && MainForm.Instance.webBrowser.Url != null,
                        () => "the program did not start: " + startError, 90);
                }
                return MainForm.Instance;
            }
        }

        private static readonly AutoResetEvent startAgain = new AutoResetEvent(false);
        private static Thread uiThread;
        private static volatile bool alive;
        private static string startError;

        public static bool IsRunning
        {
            get { return alive; }
        }

        /// <summary>
        /// Ends the running program through its own exit link, then starts it again.
        /// </summary>
        public static void Restart()
        {
            // Once the exit page ends Main, the next read of Form starts a fresh run.
            Call("CloseEmbeddedViewer");
            Open("MainMenu.htm?ACTION=MENUEXIT");
            WaitFor(() => !IsRunning, () => "still running");
        }

        public static T Ui<T>(Func<T> func)
        {
            return (T)Form.Invoke(func);
        }

        public static void Ui(Action action)
        {
            Form.Invoke(action);
        }

        /// <summary>
        /// What a page does: sets the title to the call and reads the answer from its element;
        /// null when the method wrote none.
        /// </summary>
        public static JArray Call(string method, params object[] arguments)
        {
            // Interlocked gives every call its own element id, so an answer left by an earlier
            // call is never read.
            string id = "test-buffer-" + Interlocked.Increment(ref callCount);
            return Ui(() =>
            {
                var browser = Form.webBrowser;
                browser.DocumentTitle = JsonConvert.SerializeObject(new { id, name = method, arguments });
                string value = browser.Document.GetElementById(id)?.GetAttribute("value");
                // The element's value is a JSON object whose "response" array holds the answer.
                return value == null ? null : (JArray)JObject.Parse(value)["response"];
            });
        }

        public static string Answer(string method, params object[] arguments)
        {
            // Expects the method to write an answer; the first item of the response is taken as a
            // string.
            return (string)Call(method, arguments)[0];
        }

        /// <summary>
        /// The page functions C# asked for since the page was loaded: name and arguments.
        /// </summary>
        public static List<KeyValuePair<string, JArray>> PageCalls()
        {
            // Each recorded call's buffer is JSON with functionName and arguments; Navigate
            // replaces the Document, so the list starts empty on each new page.
            return Ui(() => Form.webBrowser.Document.ScriptCalls
                .Select(c => JObject.Parse(c.Buffer))
                .Select(b => new KeyValuePair<string, JArray>((string)b["functionName"], (JArray)b["arguments"]))
                .ToList());
        }

        public static void ClearPageCalls()
        {
            Ui(() => Form.webBrowser.Document.ScriptCalls.Clear());
        }

        /// <summary>
        /// Waits for a page function to be asked for, then gives its arguments.
        /// </summary>
        public static JArray WaitForPageCall(string function, Func<JArray, bool> match = null)
        {
            JArray found = null;
            // The lambda stores the first match in found, so the value returned below is the one
            // that ended the wait.
            WaitFor(() => (found = PageCalls().Where(c => c.Key == function && (match == null || match(c.Value))).Select(c => c.Value).FirstOrDefault()) != null,
                () => "no " + function + " among: " + string.Join(" | ", PageCalls().Select(c => c.Key + c.Value.ToString(Formatting.None))));
            return found;
        }

        public static void WaitFor(Func<bool> condition, Func<string> describe = null, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                // The condition is always checked at least once; once the deadline passes the
                // assertion fails with the describe text.
                Assert.True(DateTime.Now < end, "timed out: " + (describe == null ? "" : describe()));
                Thread.Sleep(50);
            }
        }

        public static void Open(string page)
        {
            string[] parts = page.Split('?');
            // Only the part before '?' goes through Uri, so the query is appended unescaped:
            // "MainMenu.htm?ACTION=MENUEXIT" becomes the file URI of Html/Views/MainMenu.htm
            // followed by "?ACTION=MENUEXIT".
            string url = new Uri(Path.Combine(Output, "Html/Views", parts[0])).AbsoluteUri + (parts.Length > 1 ? "?" + parts[1] : "");
            Ui(() => Form.webBrowser.Navigate(url));
        }
    }
}
