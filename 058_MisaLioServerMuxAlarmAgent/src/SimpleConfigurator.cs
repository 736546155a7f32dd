/*
 * Hands alarm code the configuration file of the running executable, opened as shared settings
 * with no per-user level.
 */
using MisaLio.Server.Alarm;
using System.Configuration;

namespace MisaLio.Server.MuxAlarmAgent
{
    internal class SimpleConfigurator : IConfigurator
    {
        #region IConfigurator Members

        public Configuration GetConfiguration()
        {
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        }

        #endregion
    }
}
