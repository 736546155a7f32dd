/*
 * Holds one acknowledgement for an alarm threshold, identified by group, alarm and threshold
 * index, and carries two event ids. Serialize and Deserialize use the same fixed field order, so
 * every record is 52 bytes: two 16-byte Guids, a 4-byte int and two 8-byte longs.
 */
namespace MisaLio.Common.Dto.Alarm
{
    using System;
    using System.IO;

    public class AckSignal : SerializableItem<AckSignal>
    {
        public Guid GroupId;
        public Guid AlarmId;
        public int ThresholdIndex;
        public long PrimaryAckedAlarmEventId;
        public long SecondaryAckedAlarmEventId;

        public override void Deserialize(BinaryReader r)
        {
            // ToByteArray writes exactly 16 bytes, which is why 16 are read back here; a stream
            // that ends early yields fewer bytes and the Guid constructor throws.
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
}
