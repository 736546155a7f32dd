/*
 * BVLC type byte; Unknown is 0, so default(BvlcTypes) reads as Unknown.
 */
namespace MisaLio.Server.DataSource.Bacnet
{
    public enum BvlcTypes : byte
    {
        BacnetIp = 0x81, Unknown=0x00, BACnetIP = BacnetIp, BvlcForR110 = BacnetIp
    }
}
