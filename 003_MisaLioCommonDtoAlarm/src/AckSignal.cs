/*
 * Holds one acknowledgement signal for an alarm threshold and writes or reads it as a fixed
 * 52-byte record: two 16-byte Guids, a 32-bit index and two 64-bit event ids, in the same order
 * both ways.
 */
using System;
using System.IO;
using MisaLio.Common.Dto.Alarm;
using MisaLio.Common.Dto;

namespace MisaLio.Common.Dto.Alarm
{
    public class AckSignal : SerializableItem<AckSignal>
    {
        public Guid GroupId;
        public Guid AlarmId;
        public int ThresholdIndex;
        public Int64 PrimaryAckedAlarmEventId;
        public Int64 SecondaryAckedAlarmEventId;

        /// <summary>
        /// The reads must follow exactly the order Serialize writes, and a short stream makes the
        /// Guid constructor fail on fewer than 16 bytes.
        /// </summary>
        public override void Deserialize(BinaryReader r)
        {
            GroupId = new Guid(r.ReadBytes(16));
            AlarmId = new Guid(r.ReadBytes(16));
            ThresholdIndex = r.ReadInt32();
            PrimaryAckedAlarmEventId = r.ReadInt64();
            SecondaryAckedAlarmEventId = r.ReadInt64();
        }

        public override void Serialize(BinaryWriter w)
        {
            w.Write(GroupId.ToByteArray());
            w.Write(AlarmId.ToByteArray());
            w.Write(ThresholdIndex);
            w.Write(PrimaryAckedAlarmEventId);
            w.Write(SecondaryAckedAlarmEventId);
        }
    }

    public class AckSignalList : SerializableItemList<AckSignal>
    {
    }
}
