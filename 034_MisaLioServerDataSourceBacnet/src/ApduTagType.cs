/*
 * Tag class: application tags are 0 and context tags 1.
 */
namespace MisaLio.Server.DataSource.Bacnet
{
	/// <summary>
	/// Defines the APDU tags types as defined by BACnet Specification
	/// </summary>
	public enum ApduTagType : byte
	{
	    Application=0, Context
	}
}
