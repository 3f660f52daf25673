using System.ServiceProcess;

namespace SyncSharedFilesService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new EltaToSyncSharedFiles() 
			};
            // Hosts this single service in the process and blocks until the service stops.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
