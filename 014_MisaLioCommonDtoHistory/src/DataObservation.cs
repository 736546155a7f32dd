using System;
using System.IO;

namespace MisaLio.Common.Dto.History
{
    /// <summary>
    ///     This is a Data transfer object.  It is used during a single
    ///     request operation to hold observations from a collection
    ///     of Observation DataPoints.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class DataObservation : SerializableItem<DataObservation>, IComparable<DataObservation>
    {
        public DataObservation()
        {
        }

        public DataObservation(DataObservation src)
        {
            DataPointId = src.DataPointId;
            SamplingRate = src.SamplingRate;
            Status = src.Status;
            Timestamp = src.Timestamp;
            Value = src.Value;
            MinValue = src.MinValue;
            MaxValue = src.MaxValue;
            LastValue = src.LastValue;
            IsScalingApplied = src.IsScalingApplied;
        }

        /// <summary>
        ///     Unique identifier for the observation datapoint
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Guid DataPointId;

        /// <summary>
        ///  Value is the representative value of all data collected within
        ///  the SamplingRate.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public double Value { get; set; }

        /// <summary>
        ///     Maximum value reported within the sample period
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public double MaxValue { get; set; }

        /// <summary>
        ///     Minimum value reported within the sample period
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public double MinValue { get; set; }

        /// <summary>
        ///     Last value reported at end of the sample period
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public double LastValue { get; set; }

        /// <summary>
        ///     Time overwhich this observation was made
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public DateTime Timestamp { get; set; }

        /// <summary>
        ///     Status of the variable during this sample period
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public ObservationStatusCode Status { get; set; }

        /// <summary>
        ///     SamplingRate reported for this observation
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public SamplingRate SamplingRate;

        public bool IsScalingApplied;
        public double ScaledValue { get; set; }
        public double ScaledMaxValue { get; set; }
        public double ScaledMinValue { get; set; }
        public double ScaledLastValue { get; set; }

        public override string ToString()
        {
            return String.Format("{0} {1:yyyy-MM-dd HH:mm:ss.fff}", DataPointId, Timestamp);
        }

        public override void Deserialize(BinaryReader reader)
        {
            Status = (ObservationStatusCode)reader.ReadByte();
            Timestamp = new DateTime(reader.ReadInt64());
            SamplingRate = (SamplingRate)reader.ReadInt32();
            if (Status == ObservationStatusCode.Good) {
                Value = reader.ReadDouble();
                MinValue = reader.ReadDouble();
                MaxValue = reader.ReadDouble();
                LastValue = reader.ReadDouble();
            }
            else if (SamplingRate != SamplingRate.Raw) {
                Value = reader.ReadDouble();
                MinValue = reader.ReadDouble();
                MaxValue = reader.ReadDouble();
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write((byte)Status);
            writer.Write(Timestamp.Ticks);
            writer.Write((int)SamplingRate);
            if (Status == ObservationStatusCode.Good) {
                writer.Write(Value);
                writer.Write(MinValue);
                writer.Write(MaxValue);
                writer.Write(LastValue);
            }
            else if (SamplingRate != SamplingRate.Raw) {
                writer.Write(Value);
                writer.Write(MinValue);
                writer.Write(MaxValue);
            }
        }

        #region IComparable<DataObservation> Members

        public int CompareTo(DataObservation other)
        {
            if (Timestamp > other.Timestamp)
                return 1;           // this is "newer" than other
            if (Timestamp < other.Timestamp)
                return -1;          // this is "early" than other
            if (SamplingRate > other.SamplingRate)
                return 1;           // this is "newer" than other               
            if (SamplingRate < other.SamplingRate)
                return -1;          // this is "early" than other  
            return 0;
        }

        #endregion
    }
}
