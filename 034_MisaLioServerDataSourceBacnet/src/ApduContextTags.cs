/*
 * Context tag numbers. The device instance range limits reuse 0x00 and 0x01, so they equal
 * ObjectIdentifier and PropertyIdentifier as values.
 */
namespace MisaLio.Server.DataSource.Bacnet
{
	/// <summary>
	/// Defines all APDU context tags as defined by BACnet Specification
	/// </summary>
	public enum ApduContextTags : byte
	{
		ObjectIdentifier = 0x00, PropertyIdentifier = 0x01,
        DeviceInstanceRangeLowLimit = 0x00, DeviceInstanceRangeHighLimit = 0x01,
        Value = 0x03, Priority = 0x04,Error = 0x05, MaxTagNumber = 0x0E, Unknown = 0xFF
	}
}
