/*
 * Registers an installer for the service, and installation utilities run it because of
 * RunInstaller(true).
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace SyncSharedFilesService
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
