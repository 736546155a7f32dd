/*
 * Names the five alarm event kinds stored as one byte, plus aliases that share their values.
 */
using MisaLio.Common.Dto.Alarm;

namespace MisaLio.Common.Dto.Alarm
{
    public enum AlarmEventType : byte
    {
        Inactive,
        Active, 
        Ack,
        Faulted,
        Deleted,
        /// <summary>
        /// Each alias is the same value as its target, so Acked and Ack both serialize as byte 2.
        /// </summary>
        ActiveEvent = Active,
        InactiveEvent = Inactive,
        Removed = Deleted,
        Up = Inactive,
        Unack = Active,
        Ok = Inactive,
        Down = Deleted,
        Acked = Ack,
        Clear = Inactive,
        Raise = Active,
        Activated = Active,
        Cleared = Inactive,
        Fault = Faulted
    };
}
