/*
 * Gives the multiplexor the running executable's own configuration file, opened without a per-user
 * level.
 */
using System.Configuration;
using MisaLio.Server.LiveData;

namespace MisaLio.Server.MuxLiveDataAgent
{
    class SimpleConfigurator : IConfigurator
    {
        #region IConfigurator Members

        public Configuration GetConfiguration()
        {
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        }

        #endregion
    }
}
