namespace MisaLio.Server.Alarm
{
    /// <summary>
    /// Trace texts of the alarm multiplexer.
    /// </summary>
    internal static class AlarmServerResource
    {
        internal const string AS_AlarmMux_translateResp_NoCase = "AlarmMuxRequest: no response status for request status {0}";
        internal const string AS_AlarmMux_ctor_ServerInfo_IdSIdSame = "Alarm partition names server {0} as both primary and secondary; the secondary is ignored";
    }
}
