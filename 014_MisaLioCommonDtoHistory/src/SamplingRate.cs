namespace MisaLio.Common.Dto.History
{
    public enum SamplingRate
    {
        None = -1,
        Raw = 0,
        OneSec = 1,
        TenSec = 10,
        OneMin = 60,
        TenMin = 600,
        OneHour = 3600,
        OneDay = 86400,

        // Names the client downsampler (012) and the trend control (022) use
        Second = OneSec,
        TenSecond = TenSec,
        Minute = OneMin,
        TenMinutes = TenMin,
        Hour = OneHour,
        Day = OneDay,
        OneSecond = OneSec,
        TenSeconds = TenSec,
        OneMinute = OneMin,
        Auto = None,
        Source = Raw,
        PerSecond = OneSec,
        PerTenSeconds = TenSec,
        PerMinute = OneMin,
        PerTenMinutes = TenMin,
        PerHour = OneHour,
        PerDay = OneDay,
        /// <summary>
        /// The trend chart's rate before any data is shown; no observation carries it
        /// </summary>
        Live = -2
    }
}
