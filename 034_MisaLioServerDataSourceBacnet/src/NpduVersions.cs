/*
 * NPDU version byte; Unknown is 0, so it is the default value.
 */
namespace MisaLio.Server.DataSource.Bacnet
{
    public enum NpduVersions : byte
    {
        One = 0x01,Unknown=0x00, BACnetProtocolVersion1 = One, ProtocolVersion = One
    }
}
