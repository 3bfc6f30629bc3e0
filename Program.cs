/*
 * Runs the Windows Forms message loop on the shared MainDialog instance until that form closes.
 */
using System;
using System.Windows.Forms;

namespace BellaRia
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // This must run before any window exists, so MainDialog.Instance is read only
            // afterwards.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(MainDialog.Instance);
        }
    }
}
