using System;
using System.Windows.Forms;

namespace Wireless_FT_Setup
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The application exits when the port-selection form closes.
            Application.Run(new WirelessFTSetupForm());
        }
    }
}
