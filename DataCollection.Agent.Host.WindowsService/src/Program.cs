using System.ServiceProcess;

namespace DataCollection.Agent.Host.WindowsService
{
    /// <summary>
    /// Entry point. It hands the single service instance to the Service Control Manager, and the
    /// call blocks until the service stops.
    /// </summary>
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
                new DataCollectionWindowsService()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
