/*
 * Enums shared by history samples; aliases reuse values, so every ObservationStatusCode is either
 * Bad or Good.
 */
namespace MisaLio.Common.Dto.History
{
    public enum SamplingMethod : byte 
    { 
        Raw, 
        Combined, 
        Mean, 
        Min, 
        Max, 
        Last 
    };

    public enum ObservationStatusCode : byte
    {
        Bad,
        Good,
        Ok = Good,
        Fault = Bad,
        UnknownOrBad = Bad,
        Normal = Good,
        System = Bad,
    }

    /// <summary>
    /// Values are interval lengths in seconds, with Raw 0 and None -1; their numeric order drives
    /// DataObservation.CompareTo.
    /// </summary>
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
        Second = OneSec,
        TenSeconds = TenSec,
        Minute = OneMin,
        TenMinutes = TenMin,
        Hour = OneHour,
        Day = OneDay,
        Absolute = Raw
    }
}
