/*
 * Property identifiers: only PresentValue at 0x55, with Unknown at 0xFF.
 */
namespace MisaLio.Server.DataSource.Bacnet
{
    public enum ApduProperties : byte
    {
        PresentValue=0x55, Unknown=0xFF
    }
}
