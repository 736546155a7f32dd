/*
 * Process entry point that hands one Service instance to the service control manager, which then
 * calls its start and stop handlers.
 */
using System.ServiceProcess;

namespace MisaLio.Server.Alarm
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        private static void Main()
        {
            ServiceBase[] servicesToRun = new ServiceBase[1];
            servicesToRun[0] = new Service();

            ServiceBase.Run(servicesToRun);
        }
    }
}
