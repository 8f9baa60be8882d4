// Stand-in for the WebKit.NET browser control, which is a Windows-only COM engine and cannot run
// here. It renders nothing: it raises the events the program listens to, keeps a DOM of the
// elements the program writes, and records the page functions the program asks for.
using System;
using System.IO;
using System.Windows.Forms;
using WebKit.DOM;
using WebKit.Interop;

namespace WebKit
{
    public class WebKitBrowser : UserControl
    {
        private string documentTitle = string.Empty;

        public event WebBrowserNavigatingEventHandler Navigating;
        public event EventHandler DocumentTitleChanged;

        public WebKitBrowser()
        {
            Document = new Document();
        }

        public bool IsWebBrowserContextMenuEnabled { get; set; }

        public Document Document { get; private set; }

        /// <summary>
        /// The text of the loaded page, or what a run put here (the unlock form's pasted code).
        /// </summary>
        public string DocumentText { get; set; }

        /// <summary>
        /// The address of the loaded page.
        /// </summary>
        public Uri Url { get; set; }

        /// <summary>
        /// What a page script does with document.title: setting a new title raises
        /// DocumentTitleChanged.
        /// </summary>
        public string DocumentTitle
        {
            get { return documentTitle; }
            set
            {
                documentTitle = value ?? string.Empty;
                DocumentTitleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises Navigating (a cancel stops here), then loads the page's text and starts an empty
        /// document with a body.
        /// </summary>
        public void Navigate(string address)
        {
            var uri = new Uri(address);
            var args = new WebBrowserNavigatingEventArgs(uri, string.Empty);
            Navigating?.Invoke(this, args);
            if (args.Cancel)
            {
                return;
            }
            Url = uri;
            DocumentText = uri.IsFile && File.Exists(uri.LocalPath) ? File.ReadAllText(uri.LocalPath) : string.Empty;
            Document = new Document();
            documentTitle = string.Empty;
        }

        public object GetWebView()
        {
            return new WebView(this);
        }
    }
}
