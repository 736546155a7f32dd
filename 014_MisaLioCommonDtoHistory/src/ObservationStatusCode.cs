namespace MisaLio.Common.Dto.History
{
    /// <summary>
    ///     Result of whether the data point has a valid reading. If the result is bad,
    ///     this can be used to indicate the scope of the breakage.
    /// </summary>
    public enum ObservationStatusCode : byte
    {
        Bad = 0,            // ObservationValue is empty field is populated
        Good,               // ObservationValue is populated
        Ok = Good,
        Normal = Good,
        NotAvailable = Bad,
        BadQuality = Bad
    }
}
