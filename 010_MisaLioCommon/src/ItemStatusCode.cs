namespace MisaLio.Common {
    /// <summary>
    /// Status of a data item. This indicates the reliability of the data attached to an item.
    /// </summary>
    public enum ItemStatusCode : byte {
        /// <summary>
        /// Item shows stale data due to data source or network failure
        /// </summary>
        DataSourceError,
        /// <summary>
        /// Item contains valid data
        /// </summary>
        Good,
        /// <summary>
        /// Item contains valid data, but there was an error retrieving it from the underlying
        /// data source
        /// </summary>
        GoodWithError,
        /// <summary>
        /// Item was not yet initialized
        /// </summary>
        NotInitialized,
        /// <summary>
        /// Item suspended. Data is stale due to forced expiration or because the underlying data
        /// source has been reset.
        /// </summary>
        DataSourceReset,
        /// <summary>
        /// Item updated with a value that could not be converted to the primary data type.
        /// The desired value is available via the original update value.
        /// </summary>
        TypeMismatch,

        // Names the client demos use (006, 018, 020, 021) for the statuses above
        Running = Good,
        PerfectlyGood = Good,
        WillFail = GoodWithError,
        Connected = GoodWithError,
        Initialize = NotInitialized,
        Uninitialized = NotInitialized,
        Empty = NotInitialized,
        Reset = DataSourceReset,
        ResetOfDataSourcePending = DataSourceReset,
        Error = DataSourceError,
        TypeError = TypeMismatch,
        /// <summary>
        /// Not a status the server sends
        /// </summary>
        Unknown = 0xFF,

        // Names the client data manager (011) and the live data DTOs (016) use
        Invalid = DataSourceError,
        InvalidValue = TypeMismatch,
        Cached = GoodWithError,
        /// <summary>
        /// A written value not yet read back; not a status the server sends
        /// </summary>
        Dirty = 0xFE
    }
}
