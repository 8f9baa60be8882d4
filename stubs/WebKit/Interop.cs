// Stand-in for the WebKit.NET COM interop types that the unlock form uses: the focused frame's
// document source is the text of the loaded page, or what a run put into DocumentText.
namespace WebKit.Interop
{
    public class WebView
    {
        private readonly WebKitBrowser browser;

        internal WebView(WebKitBrowser browser)
        {
            this.browser = browser;
        }

        public webFrame mainFrame()
        {
            return new webFrame(browser);
        }

        public webFrame focusedFrame()
        {
            return new webFrame(browser);
        }
    }

    /// <summary>
    /// The frame stands for its own data source and document representation.
    /// </summary>
    public class webFrame
    {
        private readonly WebKitBrowser browser;

        internal webFrame(WebKitBrowser browser)
        {
            this.browser = browser;
        }

        public webFrame dataSource()
        {
            return this;
        }

        public webFrame representation()
        {
            return this;
        }

        public string documentSource()
        {
            return browser.DocumentText ?? string.Empty;
        }
    }
}
