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
		Unknown = 0xFF,
        UnconfirmedCovNotification = 2,
        UnconfirmedEventNotification = 3,
        UnconfirmedPrivateTransfer = 4,
        UnconfirmedTextMessage = 5,
        AtomicReadFile = 6,
        AtomicWriteFile = 7,
        // not services: what a received apdu is dispatched on when it is a reject or abort, or an acknowledgement or error
        None = Unknown,
        SimpleAck = 0xF2,
        ComplexAck = 0xF3,
        Error = 0xF5
	}
}
