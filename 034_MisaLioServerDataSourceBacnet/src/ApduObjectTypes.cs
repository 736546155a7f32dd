/*
 * Object type numbers: 0 to 5 consecutive, then 8, 13 and 14, with Unknown at 0xFF.
 */
namespace MisaLio.Server.DataSource.Bacnet
{
    public enum ApduObjectTypes : byte
    {
        AnalogInput = 0, AnalogOutput, AnalogValue, BinaryInput, BinaryOutput, BinaryValue, DeviceObject = 0x08, MultiStateInput = 0x0D, MultiStateOutput = 0x0E, Unknown=0xFF, Device = DeviceObject
    }
}
