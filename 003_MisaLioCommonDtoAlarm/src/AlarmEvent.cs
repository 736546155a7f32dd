/*
 * Holds one alarm state change and writes or reads it in a compact binary form whose trailing
 * fields depend on the event type. The fixed head is two Guids, the timestamp ticks, the event id
 * and a one-byte type, and Serialize and Deserialize test the type with the same conditions so
 * each side knows which optional fields follow. AlarmEventList orders a batch of events by their
 * numeric event id.
 */
using System;
using System.IO;
using MisaLio.Common.Dto.Alarm;
using MisaLio.Common.Dto;

namespace MisaLio.Common.Dto.Alarm
{
    public class AlarmEvent : SerializableItem<AlarmEvent>
    {
        public Guid GroupId;
        public Guid AlarmId;
        public DateTime Timestamp;
        public Int64 AlarmEventId;
        public AlarmEventType EventType;
        public Int32 ThresholdIndex;
        public String Message;
        public Int32 Priority;
        public Double Value;
        public String AckedBy;
        public Int64 AckedAlarmEventId;
        public Byte Delay;

        public AlarmEvent()
        {         
        }

        /// <summary>
        /// Copies every field one by one, and the two strings are immutable, so the copy shares no
        /// state with the original that can change later.
        /// </summary>
        public AlarmEvent(AlarmEvent ae)
        {
            this.GroupId = ae.GroupId;
            this.AlarmId = ae.AlarmId;
            this.Timestamp = ae.Timestamp;
            this.AlarmEventId = ae.AlarmEventId;
            this.EventType = ae.EventType;
            this.ThresholdIndex = ae.ThresholdIndex;
            this.Message = ae.Message;
            this.Priority = ae.Priority;
            this.Value  = ae.Value;
            this.AckedBy = ae.AckedBy;
            this.AckedAlarmEventId = ae.AckedAlarmEventId;
            this.Delay = ae.Delay;           
        }
        public override void Deserialize(BinaryReader r)
        {
            this.GroupId = new Guid(r.ReadBytes(16));
            this.AlarmId = new Guid(r.ReadBytes(16));
            // Only ticks are stored, so the DateTime's Kind is not kept and the read value comes
            // back as Unspecified.
            this.Timestamp = new DateTime(r.ReadInt64());
            this.AlarmEventId = r.ReadInt64();
            // Any byte is accepted by the cast; a value outside the five defined ones matches no
            // branch below, so nothing more is read and ThresholdIndex becomes -1.
            this.EventType = (AlarmEventType) r.ReadByte();

            // Fields after the type byte are: Inactive has ThresholdIndex and Value; Active has
            // ThresholdIndex, Message, Priority and Value; Ack has ThresholdIndex, Message,
            // AckedAlarmEventId and AckedBy; Faulted has only Message; Deleted has none.
            if ((EventType == AlarmEventType.Inactive) ||
                (EventType == AlarmEventType.Active) || 
                (EventType == AlarmEventType.Ack))
            {
                this.ThresholdIndex = r.ReadInt32();
            }
            else
            {
                // Types that carry no threshold get -1, so a reused instance does not keep an old
                // index; the other optional fields are not reset and keep whatever they held.
                this.ThresholdIndex = -1;
            }

            if ((EventType == AlarmEventType.Active) ||
                (EventType == AlarmEventType.Ack) ||
                (EventType == AlarmEventType.Faulted))
            {
                this.Message = r.ReadString();
            }

            if (EventType == AlarmEventType.Active)
            {
                this.Priority = r.ReadInt32();
            }

            if (EventType == AlarmEventType.Inactive ||
                EventType == AlarmEventType.Active)
            {
                this.Value = r.ReadDouble();
            }
                    
            if (EventType == AlarmEventType.Ack)
            {
                this.AckedAlarmEventId = r.ReadInt64();
                this.AckedBy = r.ReadString();
            }
        }
        /// <summary>
        /// These conditions must stay identical to those in Deserialize, or the reader will take
        /// the wrong bytes for every field that follows.
        /// </summary>
        public override void Serialize(BinaryWriter w)
        {
            w.Write(GroupId.ToByteArray());
            w.Write(AlarmId.ToByteArray());
            w.Write(Timestamp.Ticks);
            w.Write(AlarmEventId);
            w.Write((byte)EventType);

            if ((EventType == AlarmEventType.Inactive) ||
                (EventType == AlarmEventType.Active) ||
                (EventType == AlarmEventType.Ack))
            {
                w.Write(ThresholdIndex);
            }

            if ((EventType == AlarmEventType.Active) ||
                (EventType == AlarmEventType.Ack) ||
                (EventType == AlarmEventType.Faulted))
            {
                // BinaryWriter throws on a null string, so Active, Ack and Faulted events need a
                // Message, and Ack events also need AckedBy.
                w.Write(Message);
            }

            if (EventType == AlarmEventType.Active)
            {
                w.Write(Priority);
            }

            if (EventType == AlarmEventType.Inactive ||
                EventType == AlarmEventType.Active)
            {
                w.Write(Value);
            }

            if (EventType == AlarmEventType.Ack)
            {
                w.Write(AckedAlarmEventId);
                w.Write(AckedBy);
            }
        }

        /// <summary>
        /// Builds one fixed-width line with the fields in columns: the event id is padded to 16
        /// characters and AckedBy to 32.
        /// </summary>
        public override string ToString()
        {
            return String.Format
                ("{0}/{1,2} {2:yyyy:MM:dd HH:mm:ss.fff} {3} {4,6} {5,16} {6,16} {7,8} {8,32} {9}",
                AlarmId, ThresholdIndex, Timestamp, EventType.ToString(), Value, AlarmEventId, AckedAlarmEventId, Priority, AckedBy, Message);
        }
    }

    public class AlarmEventList : SerializableItemList<AlarmEvent>
    {
        public void Sort()
        {
            base.Sort(CompareEventsById);
        }

        /// <summary>
        /// Compares with relational tests instead of subtracting, since the difference of two Int64
        /// ids could overflow an int result; for ids 5 and 3 it returns 1.
        /// </summary>
        private static int CompareEventsById(AlarmEvent x, AlarmEvent y)
        {
            if (x.AlarmEventId > y.AlarmEventId)
                return 1;
            else if (x.AlarmEventId < y.AlarmEventId)
                return -1;
            else
                return 0;
        }
    }
}
