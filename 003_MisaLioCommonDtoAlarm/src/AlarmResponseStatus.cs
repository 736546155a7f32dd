/*
 * Gives the two outcomes of an alarm data request as bytes.
 */
using MisaLio.Common.Dto.Alarm;

namespace MisaLio.Common.Dto.Alarm
{
    public enum AlarmResponseStatus : byte
    {
        DataReturned = 0,
        GroupNotFound
    };
}
