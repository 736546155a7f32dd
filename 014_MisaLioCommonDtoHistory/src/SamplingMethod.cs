namespace MisaLio.Common.Dto.History
{
    public enum SamplingMethod : byte
    {
        Raw = 0,            // No method (equivalant to Samplerate=Raw)
        Combined,           // Any method
        Mean,
        Min,
        Max,
        Last
    }
}
