using System;
using System.Windows.Forms;
using SimPlatesUltra.Core;

namespace SimPlatesUltra
{
    internal static class Program
    {
        /// <summary>
        /// Connects the chart database, then runs the main window.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            DataManager.ConnectDb();
            Application.Run(new MainForm());
        }
    }
}
