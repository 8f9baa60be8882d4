/*
 * Watches mouse messages before Windows Forms dispatches them. A left-button press disables
 * MainForm.Instance.webBrowser, and a release re-enables and focuses it after a 300 ms timer tick,
 * so the browser takes no input while the button is held.
 */
using System;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Threading;

namespace SimPlatesUltra
{
    [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    public class MyMessageFilter : IMessageFilter
    {
        public MyMessageFilter()
        {
        }
        public bool PreFilterMessage(ref Message m)
        {
            if(m.Msg >= 0x200 || m.Msg <= 0x202)
            {
                switch (m.Msg)
                {
                    // Left-button press: only the release case below turns the browser back on.
                    case 0x201:
                        MainForm.Instance.webBrowser.Enabled = false;
                        break;
                    case 0x202: // WM_LBUTTONUP
                               //リリースした感を出す為モッサリさせる。
                        System.Windows.Forms.Timer releaseFormTimer = new System.Windows.Forms.Timer();
                        releaseFormTimer.Interval = 300;
                        releaseFormTimer.Tick += (e, p) =>
                        {
                            MainForm.Instance.webBrowser.Enabled = true;
                            MainForm.Instance.webBrowser.Focus();
                            // Stopping inside the handler makes each timer fire once, so each
                            // release re-enables the browser exactly once.
                            releaseFormTimer.Stop();
                        };
                        releaseFormTimer.Start();
                        break;
                }
            }
            // Returning false lets every message, these clicks included, go on to its target
            // control.
            return false;
        }
    }
}
