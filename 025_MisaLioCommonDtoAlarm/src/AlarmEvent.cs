/*
 * Defines one alarm state change and its variable-length binary form. Every record starts with a
 * fixed 49-byte header: group Guid, alarm Guid, timestamp ticks, event id and a one-byte event
 * type. The event type then decides which optional fields follow, and Serialize and Deserialize
 * must test the same types in the same order, or every later field in the stream is misread. Delay
 * and InScope are never written, so they survive only the copy constructor, not a round trip.
 */
namespace MisaLio.Common.Dto.Alarm
{
    using System;
    using System.IO;

    /// <summary>
    /// The byte values are written to the stream as they are, so changing them changes the format.
    /// </summary>
    public enum AlarmEventType : byte
    {
        Inactive = 0x00,

        Active = 0x01,

        Ack = 0x02,

        Faulted = 0x03,

        Deleted = 0x04,
    }

    public class AlarmEvent : SerializableItem<AlarmEvent>
    {
        public Guid GroupId;
        public Guid AlarmId;
        public DateTime Timestamp;
        public long AlarmEventId;
        public AlarmEventType EventType;
        /// <summary>
        /// Only serialized for  Active, Inactive, Ack  Events!
        /// </summary>
        public int ThresholdIndex;

        /// <summary>
        /// Only serialized for  Active, Ack or Faulted Events!
        /// </summary>        
        public string Message;
        /// <summary>
        /// Only serialized for  Active Events!
        /// </summary>        
        public int Priority;

        /// <summary>
        /// Only serialized for  Active or Inactive Events!
        /// </summary>
        public double Value;
        /// <summary>
        /// Only serialized for  Ack Events!
        /// </summary>
        public string AckedBy;
        /// <summary>
        /// Only serialized for  Ack Events!
        /// </summary>
        public long AckedAlarmEventId;

        public byte Delay;

        /// <summary>
        /// Defaults to true for new instances; Deserialize never sets it.
        /// </summary>
        public bool InScope = true;

        public AlarmEvent()
        {
        }

        /// <summary>
        /// Copies every field, including Delay and InScope, which serialization drops.
        /// </summary>
        public AlarmEvent(AlarmEvent ae)
        {
            GroupId = ae.GroupId;
            AlarmId = ae.AlarmId;
            Timestamp = ae.Timestamp;
            AlarmEventId = ae.AlarmEventId;
            EventType = ae.EventType;
            ThresholdIndex = ae.ThresholdIndex;
            Message = ae.Message;
            Priority = ae.Priority;
            Value = ae.Value;
            AckedBy = ae.AckedBy;
            AckedAlarmEventId = ae.AckedAlarmEventId;
            Delay = ae.Delay;
            InScope = ae.InScope;
        }

        public override void Deserialize(BinaryReader r)
        {
            GroupId = new Guid(r.ReadBytes(16));
            AlarmId = new Guid(r.ReadBytes(16));
            // The timestamp travels as raw ticks; a DateTime rebuilt from ticks has Unspecified
            // kind, so any UTC or local marking is lost.
            Timestamp = new DateTime(r.ReadInt64());
            AlarmEventId = r.ReadInt64();
            EventType = (AlarmEventType)r.ReadByte();

            // For Faulted and Deleted no threshold is sent, and the index is set to -1 instead of
            // keeping an old value.
            if ((EventType == AlarmEventType.Active) || (EventType == AlarmEventType.Inactive) || (EventType == AlarmEventType.Ack))
            { ThresholdIndex = r.ReadInt32(); }
            else ThresholdIndex = -1;
            // Fields skipped below are not reset; an instance reused for a second read keeps the
            // earlier values of Message, Priority, Value, AckedBy and AckedAlarmEventId.
            if ((EventType == AlarmEventType.Active) || (EventType == AlarmEventType.Ack) || (EventType == AlarmEventType.Faulted))
                Message = r.ReadString();
            if (EventType == AlarmEventType.Active)
                Priority = r.ReadInt32();
            if ((EventType == AlarmEventType.Active) || (EventType == AlarmEventType.Inactive))
                Value = r.ReadDouble();
            // The acked event id comes before the name, matching the write order in Serialize.
            if (EventType == AlarmEventType.Ack)
            {
                AckedAlarmEventId = r.ReadInt64();
                AckedBy = r.ReadString();
            }
        }

        /// <summary>
        /// Example: an Ack event writes the header, ThresholdIndex, Message, AckedAlarmEventId and
        /// AckedBy; a Faulted event writes the header and Message; a Deleted event writes the
        /// header alone.
        /// </summary>
        public override void Serialize(BinaryWriter w)
        {
            w.Write(GroupId.ToByteArray());
            w.Write(AlarmId.ToByteArray());
            w.Write(Timestamp.Ticks);
            w.Write(AlarmEventId);
            w.Write((byte)EventType);

            if ((EventType == AlarmEventType.Active) || (EventType == AlarmEventType.Inactive) || (EventType == AlarmEventType.Ack))
                w.Write(ThresholdIndex);

            // BinaryWriter.Write(string) throws on null, so Message, and AckedBy for Ack events,
            // must be set when their event type writes them.
            if ((EventType == AlarmEventType.Active) || (EventType == AlarmEventType.Ack) || (EventType == AlarmEventType.Faulted))
                w.Write(Message);

            if (EventType == AlarmEventType.Active)
                w.Write(Priority);

            if ((EventType == AlarmEventType.Active) || (EventType == AlarmEventType.Inactive))
                w.Write(Value);

            if (EventType == AlarmEventType.Ack)
            {
                w.Write(AckedAlarmEventId);
                w.Write(AckedBy);
            }
        }

        /// <summary>
        /// Produces a fixed-width line for logs, padding the index to 2, value to 6, event ids to
        /// 16, priority to 8 and AckedBy to 32 characters.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "{0}/{1,2} {2:yyyy:MM:dd HH:mm:ss.fff} {3} {4,6} {5,16} {6,16} {7,8} {8,32} {9}",
                AlarmId,
                ThresholdIndex,
                Timestamp,
                EventType,
                Value,
                AlarmEventId,
                AckedAlarmEventId,
                Priority,
                AckedBy,
                Message);
        }
    }
}
