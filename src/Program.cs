/*
 * Runs the export wizard as the main form on a single-threaded apartment, with visual styles on
 * and GDI text rendering as the default, until the window closes.
 */
using System;
using System.Windows.Forms;

namespace BrideRio
{
    internal static class Program
    {
        /// <summary>
        /// Starts the export wizard.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ExportWizard());
        }
    }
}
