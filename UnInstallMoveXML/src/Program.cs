using System;
using System.Windows.Forms;

namespace UnInstallMoveXML
{
    /// <summary>
    /// Windows Forms entry point; the work runs from the form's Load event, so a message loop is
    /// started even though nothing is shown.
    /// </summary>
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
            Application.Run(new MoveXML());
        }
    }
}
