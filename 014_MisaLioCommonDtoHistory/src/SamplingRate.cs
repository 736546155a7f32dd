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
        OneDay = 86400
    }
}
