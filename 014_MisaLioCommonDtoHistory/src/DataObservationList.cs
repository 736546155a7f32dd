using System;
using System.Collections.Generic;
using System.IO;

namespace MisaLio.Common.Dto.History
{
    [System.Runtime.Serialization.DataContract]
    public class DataObservationList : List<DataObservation>
    {
        /// <summary>
        ///     Deserialization a list of data observations (binary-format), adding the 
        ///     observations to this list. Note that this method clears the list
        ///     before adding items.
        /// </summary>
        /// <param name="reader">content reader advance past indicator bytes</param>
        public void Deserialize(BinaryReader reader)
        {
            // The first 4 bytes indicate number of DataIDs present
            Clear();
            int idCount = reader.ReadInt32();
            for (int i = 0; i < idCount; i++) {
                Guid id = new Guid(reader.ReadBytes(16));

                // Next 4 bytes indicate number of Sampling Rates
                int rateCount = reader.ReadInt32();
                for (int j = 0; j < rateCount; j++) {
                    SamplingRate rate = (SamplingRate)reader.ReadInt32();

                    // Next 4 bytes indicate number of values present
                    int valCount = reader.ReadInt32();
                    for (int k = 0; k < valCount; k++) {
                        DataObservation val = new DataObservation { DataPointId = id, SamplingRate = rate };
                        val.Deserialize(reader);
                        Add(val);
                    }
                }
            }
        }

        public void Serialize(BinaryWriter writer)
        {
            Dictionary<Guid, Dictionary<SamplingRate, List<DataObservation>>> idIndex =
                new Dictionary<Guid, Dictionary<SamplingRate, List<DataObservation>>>();
            foreach (DataObservation value in this) {
                if (!idIndex.ContainsKey(value.DataPointId))
                    idIndex.Add(value.DataPointId, new Dictionary<SamplingRate, List<DataObservation>>());
                Dictionary<SamplingRate, List<DataObservation>> rateIndex = idIndex[value.DataPointId];
                if (!rateIndex.ContainsKey(value.SamplingRate))
                    rateIndex.Add(value.SamplingRate, new List<DataObservation>());
                rateIndex[value.SamplingRate].Add(value);
            }
            // The first 4 bytes indicate number of DataIDs present
            writer.Write(idIndex.Count);
            foreach (Guid id in idIndex.Keys) {
                // Next 16 bytes indicate actual GUID of DataID
                writer.Write(id.ToByteArray());
                // Next 4 bytes indicate number of sampling rates
                writer.Write(idIndex[id].Count);
                foreach (SamplingRate rate in idIndex[id].Keys) {
                    // Next 4 bytes are the sampling rate value
                    writer.Write((int)rate);
                    // Next 4 bytes indicate number of Samples Present
                    writer.Write(idIndex[id][rate].Count);
                    // Now write all the sample data
                    foreach (DataObservation value in idIndex[id][rate])
                        value.Serialize(writer);
                }
            }
        }

        /// <summary>
        ///     Returns a packed byte array (binary-format) containing this list of data observations.
        /// </summary>
        /// <returns>binary encoding of information</returns>
        public byte[] Serialize()
        {
            using (MemoryStream s = new MemoryStream()) {
                using (BinaryWriter w = new BinaryWriter(s)) {
                    Serialize(w);
                    w.BaseStream.SetLength(w.BaseStream.Position);
                    w.Flush();
                    return s.ToArray();
                }
            }
        }

        public void Deserialize(Byte[] bytes)
        {
            Clear();
            if (bytes != null) {
                using (MemoryStream s = new MemoryStream(bytes)) {
                    using (BinaryReader r = new BinaryReader(s)) {
                        Deserialize(r);
                    }
                }
            }
        }


        /// <summary>
        /// Sort in place by only the DataID 
        /// and timestamp. Don't care about sampling rate.
        /// This method is useful for exporting data.
        /// </summary>
        public void SortByIdTime()
        {
            base.Sort(CompareByIdTime);
        }
        private static int CompareByIdTime(DataObservation x, DataObservation y)
        {
            if (x.DataPointId.GetHashCode() > y.DataPointId.GetHashCode())
                return 1;
            else if (x.DataPointId.GetHashCode() < y.DataPointId.GetHashCode())
                return -1;

            if (x.Timestamp > y.Timestamp)
                return 1;
            else if (x.Timestamp < y.Timestamp)
                return -1;

            return 0;
        }


    }
}
