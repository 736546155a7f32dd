namespace MisaLio.Server.DataSource.Modbus
{
    /// <summary>
    /// Byte and word order of register values: high or low byte first, high or low word first.
    /// </summary>
    public enum ByteOrderingModes
    {
        Hbhw, Hblw, Lbhw, Lblw
    }
}
