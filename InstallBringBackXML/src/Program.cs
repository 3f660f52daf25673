using System;
using System.Windows.Forms;

namespace InstallBringBackXML
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application; the work runs from the hidden form's Load event.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new BringBackXML());
        }
    }
}
