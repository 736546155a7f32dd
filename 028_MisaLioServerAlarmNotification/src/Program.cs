/*
 * Process entry point that hands a single Service instance to the service control manager, which
 * runs it.
 */
using System.ServiceProcess;

namespace MisaLio.Server.AlarmNotification
{
    static class ServiceHost
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new Service() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
