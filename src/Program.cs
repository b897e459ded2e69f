using System;
using System.Windows.Forms;

namespace Majis2
{
    internal static class Program
    {
        /// <summary>
        /// Windows Forms requires a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // To customize application configuration such as set high DPI settings or default font,
            // see https://aka.ms/applicationconfiguration.
            ApplicationConfiguration.Initialize();
            // Returns only after the editor window closes.
            Application.Run(new MajimeEditor2());
        }
    }
}
