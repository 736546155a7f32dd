/*
 * Holds one time-stamped history sample and a list of them, in both data-contract and compact
 * binary form. DataObservationList.Serialize groups the samples by data point id and then by
 * sampling rate, and writes each id and rate once as a group header. Each DataObservation then
 * writes only its own status, time, rate and values. Deserialize reads the same nesting and gives
 * each new sample its group's id and rate before the sample reads itself. The byte[] overloads
 * wrap this in a MemoryStream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.History
{
    [DataContract]
    public class DataObservation : SerializableItem<DataObservation>, IComparable<DataObservation>
    {
        [DataMember]
        public Guid DataPointId;

        [DataMember]
        public double Value { get; set; }

        [DataMember]
        public double MaxValue { get; set; }

        [DataMember]
        public double MinValue { get; set; }

        [DataMember]
        public double LastValue { get; set; }

        [DataMember]
        public DateTime Timestamp { get; set; }
        
        [DataMember]
        public ObservationStatusCode Status { get; set; }

        [DataMember]
        public SamplingRate SamplingRate;

        /// <summary>
        /// The scaling flag and the Scaled values are not data members, and the binary form does
        /// not write them either.
        /// </summary>
        public bool IsScalingApplied;
        public double ScaledValue { get; set; }

        public double ScaledMaxValue { get; set; }

        public double ScaledMinValue { get; set; }

        public double ScaledLastValue { get; set; }

        public DataObservation()
        { }

        public DataObservation(DataObservation src)
        {
            DataPointId = src.DataPointId;
            this.SamplingRate = src.SamplingRate;
            Status = src.Status;
            Timestamp = src.Timestamp;
            Value = src.Value;
            MinValue = src.MinValue;
            MaxValue = src.MaxValue;
            LastValue = src.LastValue;
            IsScalingApplied = src.IsScalingApplied;
        }

        public override string ToString()
        {
            return String.Format("{0} {1:yyyy-MM-dd HH:mm:ss.fff}", DataPointId, Timestamp);
        }

        /// <summary>
        /// Must mirror Serialize byte for byte: a 1-byte status, 8-byte ticks and a 4-byte rate,
        /// then values that depend on status and rate. A Good sample takes 45 bytes, a bad raw one
        /// 13 and a bad aggregated one 37. DataPointId is not read here; the list sets it.
        /// </summary>
        public override void Deserialize(BinaryReader reader)
        {
            Status = (ObservationStatusCode)reader.ReadByte();
            // Only ticks are stored, so the value read back has DateTimeKind.Unspecified, whatever
            // kind it had when written.
            Timestamp = new DateTime(reader.ReadInt64());

            // Overwrites the rate the list assigned from the group header; on a round trip both
            // come from the same sample.
            SamplingRate = (SamplingRate)reader.ReadInt32();

            if (Status == ObservationStatusCode.Good)
            {
                Value = reader.ReadDouble();
                MinValue = reader.ReadDouble();
                MaxValue = reader.ReadDouble();
                LastValue = reader.ReadDouble();
            }
            else
            {
                // A 'bad' raw observation carries no values.
                if (SamplingRate == SamplingRate.Raw)
                {
                    return;
                }

                    // Bad aggregated samples carry Value, MinValue and MaxValue but no LastValue,
                    // so LastValue keeps whatever it held before.
                    Value = reader.ReadDouble();
                    MinValue = reader.ReadDouble();
                    MaxValue = reader.ReadDouble();
            }
        }

        /// <summary>
        /// Writes the layout Deserialize expects; changing the field order or the status and rate
        /// branches here breaks reading of existing data.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            writer.Write((byte)Status);
            writer.Write(Timestamp.Ticks);
            writer.Write((int)SamplingRate);

            if (Status == ObservationStatusCode.Good)
            {
                writer.Write(Value);
                writer.Write(MinValue);
                writer.Write(MaxValue);
                writer.Write(LastValue);
            }
            else
            {
                if (SamplingRate == SamplingRate.Raw)
                {
                    return;
                }

                    writer.Write(Value);
                    writer.Write(MinValue);
                    writer.Write(MaxValue);
            }
        }

        /// <summary>
        /// Orders by Timestamp, then by the numeric SamplingRate, so at equal times a Raw (0)
        /// sample sorts before a OneMin (60) one. DataPointId is ignored, so samples of different
        /// points with the same time and rate compare equal.
        /// </summary>
        public int CompareTo(DataObservation other)
        {
            if (Timestamp > other.Timestamp)
            {
                return 1;
            }
            if (Timestamp < other.Timestamp)
            {
                return -1;
            }
            if (this.SamplingRate > other.SamplingRate)
            {
                return 1;
            }
            if (this.SamplingRate < other.SamplingRate)
            {
                return -1;
            }
            return 0;
        }

    }

    [CollectionDataContract]
    public class DataObservationList : System.Collections.Generic.List<DataObservation>
    {

        /// <summary>
        /// Clears the list, then reads a count of data points. Each point has a 16-byte Guid and a
        /// count of rates, and each rate has its int value, a sample count and that many samples.
        /// </summary>
        public void Deserialize(BinaryReader reader)
        {
            Clear();

            int dict1Count = reader.ReadInt32();
            for (var i = 0; i < dict1Count; i++)
            {
                Guid dataPointId = new Guid(reader.ReadBytes(16));
                var dict2Count = reader.ReadInt32();
                for (var k = 0; k < dict2Count; k++)
                {
                    SamplingRate samplingRate = (SamplingRate)reader.ReadInt32();
                    var dataObsCount = reader.ReadInt32();
                    for (var j = 0; j < dataObsCount; j++)
                    {
                        var dataObs = new DataObservation() 
                        {
                            DataPointId = dataPointId,
                            SamplingRate = samplingRate
                        }; 
                        dataObs.Deserialize(reader);
                        Add(dataObs);
                    }
                }

            }

        }

        /// <summary>
        /// Example: A1 and A2 for point A at Raw and B1 for point B at OneMin write a point count
        /// of 2, then A with one rate group of 2 samples and B with one group of 1. Within a group
        /// the samples keep their list order. After a round trip the list comes back grouped by
        /// point and rate, not in its original order.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            var dict1 = new Dictionary<Guid, Dictionary<SamplingRate, List<DataObservation>>>();
            foreach (DataObservation obs in this)
            {
                if (!dict1.ContainsKey(obs.DataPointId))
                {
                    dict1.Add(obs.DataPointId, new Dictionary<SamplingRate, List<DataObservation>>());
                }
                var dict2 = dict1[obs.DataPointId];
                if (!dict2.ContainsKey(obs.SamplingRate))
                {
                    dict2.Add(obs.SamplingRate, new List<DataObservation>());
                }
                dict2[obs.SamplingRate].Add(obs);
            }

            writer.Write(dict1.Count);

            foreach (Guid dp in dict1.Keys)
            {
                writer.Write(dp.ToByteArray());
                writer.Write(dict1[dp].Count);
                foreach (SamplingRate rate in dict1[dp].Keys)
                {
                    writer.Write((int)rate);
                    writer.Write(dict1[dp][rate].Count);
                 
                    foreach (DataObservation obs in dict1[dp][rate])
                    {
                        obs.Serialize(writer);
                    }
                }
            }
            


        }

        public byte[] Serialize()
        {
            using (var stream = new System.IO.MemoryStream())
            {
                var writer = new BinaryWriter(stream);

                Serialize(writer);

                // Trims the stream length to the current write position before the bytes are
                // copied out.
                writer.BaseStream.SetLength(writer.BaseStream.Position);

                writer.Flush();

                return stream.ToArray();
            }
        }

        /// <summary>
        /// A null array leaves the list empty instead of throwing.
        /// </summary>
        public void Deserialize(byte[] bytes)
        {
            Clear();
            if (bytes == null)
            {
                return;
            }
            using (var stream = new System.IO.MemoryStream(bytes))
            {
                var reader = new BinaryReader(stream);
                Deserialize(reader);
            }
        }

        public void SortByIdTime()
        {
            Sort(CompareByIdTime);
        }

        /// <summary>
        /// Compares the hash codes of the Guids, not the Guids themselves, so points follow hash
        /// order; within one point samples run oldest first. List.Sort is not stable, so equal keys
        /// may change places.
        /// </summary>
        private static int CompareByIdTime(DataObservation x, DataObservation y)
        {
            if (x.DataPointId.GetHashCode() > y.DataPointId.GetHashCode())
            {
                return 1;
            }
            if (x.DataPointId.GetHashCode() < y.DataPointId.GetHashCode())
            {
                return -1;
            }
            if (x.Timestamp > y.Timestamp)
            {
                return 1;
            }
            if (x.Timestamp < y.Timestamp)
            {
                return -1;
            }
            return 0;
        }
    }
}
