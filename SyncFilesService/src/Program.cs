using System.ServiceProcess;

namespace SyncFilesService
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
				new EltaToSyncFiles() 
			};
            // Hosts this single service in the process and blocks until the service stops.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
