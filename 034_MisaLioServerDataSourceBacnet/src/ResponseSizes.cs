/*
 * Response size codes 0 to 5, each named for its byte limit.
 */
namespace MisaLio.Server.DataSource.Bacnet
{
    public enum ResponseSizes : byte
    {
        Bytes50 = 0x00, Bytes128, Bytes206, Bytes480, Bytes1024, Bytes1476, Unknown=0xFF, Up1476 = Bytes1476
    }
}
