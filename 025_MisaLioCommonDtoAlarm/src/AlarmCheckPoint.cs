/*
 * Records, per partition name, the last primary and secondary event ids, and reads and writes them
 * in the same order: string, long, long.
 */
namespace MisaLio.Common.Dto.Alarm
{
    using System.IO;
    using System.Runtime.Serialization;

    /// <summary>
    /// Only PartitionName is a DataMember, so data-contract serialization carries just the name,
    /// while the binary form below carries all three fields.
    /// </summary>
    [DataContract]
    public class AlarmCheckPoint : SerializableItem<AlarmCheckPoint>
    {
        [DataMember] public string PartitionName;
        public long PrimaryLastEventId;
        public long SecondaryLastEventId;

        public override void Deserialize(BinaryReader reader)
        {
            PartitionName = reader.ReadString();
            PrimaryLastEventId = reader.ReadInt64();
            SecondaryLastEventId = reader.ReadInt64();
        }

        public override void Serialize(BinaryWriter writer)
        {
            // BinaryWriter.Write(string) throws on null, so PartitionName must be set before
            // serializing.
            writer.Write(PartitionName);
            writer.Write(PrimaryLastEventId);
            writer.Write(SecondaryLastEventId);
        }
    }
}
