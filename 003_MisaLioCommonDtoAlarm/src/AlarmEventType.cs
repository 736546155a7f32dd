using MisaLio.Common.Dto.Alarm;

namespace MisaLio.Common.Dto.Alarm
{
    public enum AlarmEventType : byte
    {
        Inactive,
        Active, 
        Ack,
        Faulted,
        Deleted
    };
}
