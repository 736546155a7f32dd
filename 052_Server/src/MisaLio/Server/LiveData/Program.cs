/*
 * Entry point of the process: it hands one Service instance to ServiceBase.Run, which blocks while
 * Windows starts and stops the service.
 */
using System.ServiceProcess;

namespace MisaLio.Server.LiveData
{
    static class Program
    {
        #region Private Methods

        /// <summary>
        /// The main entry point for the service
        /// </summary>
        private static void Main()
        {
            ServiceBase[] servicesToRun = new ServiceBase[]{new Service()};

            ServiceBase.Run(servicesToRun);
        }

        #endregion
    }
}
