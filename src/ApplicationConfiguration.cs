using System.Windows.Forms;

namespace Majis2
{
    /// <summary>
    /// The net48 counterpart of the class that newer Windows Forms templates generate.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
