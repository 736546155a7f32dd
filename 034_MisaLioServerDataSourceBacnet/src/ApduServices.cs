/*
 * Service choice numbers for the handled services, with Unknown at 0xFF.
 */
namespace MisaLio.Server.DataSource.Bacnet
{
	public enum ApduServices : byte
	{
		IAm = 0,
        IHave = 1,
        WhoHas = 7,
		WhoIs = 8,
        ReadProperty = 12,
        ReadPropertyMultiple = 14,
        WriteProperty = 15,
		Unknown = 0xFF
	}
}
