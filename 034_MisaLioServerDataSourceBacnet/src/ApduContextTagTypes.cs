/*
 * The opening and closing context tag markers carry the values 6 and 7.
 */
namespace MisaLio.Server.DataSource.Bacnet
{
	/// <summary>
	/// Defines the APDU context tags types as defined by BACnet Specification
	/// </summary>
	public enum ApduContextTagTypes : byte
	{
	    Opening = 0x6, Closing = 0x7   
	}
}
