namespace MisaLio.Server.DataSource.Modbus
{
    /// <summary>
    /// The queue a request was taken from: one-off reads, writes or subscription updates.
    /// </summary>
    public enum RequestQueueType
    {
        Read, Write, Update
    }
}
