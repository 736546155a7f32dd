namespace MisaLio.Server.Alarm
{
    /// <summary>
    /// Names of the configuration sections the alarm multiplexer reads.
    /// </summary>
    public static class ConfigurationConstants
    {
        public const string AlarmTopologyServersSection = "alarmTopologyServers";
    }
}
