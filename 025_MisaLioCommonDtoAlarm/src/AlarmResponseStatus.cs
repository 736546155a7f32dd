/*
 * Byte-sized result of an alarm request: data returned or group not found.
 */
namespace MisaLio.Common.Dto.Alarm
{
    public enum AlarmResponseStatus : byte
    {
        DataReturned = 0x00,
        GroupNotFound = 0x01
    }
}
