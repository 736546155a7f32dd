using System;
using System.IO;
using System.Runtime.Serialization;

namespace MisaLio.Common
{
    /// <summary>
    /// Generic serializable entity
    /// </summary>
    /// <typeparam name="T">Type of the serializable object</typeparam>
    /// <remarks>
    /// Object serializes itself into byte array
    /// </remarks>
    [DataContract]
    public abstract class SerializableItem<T>
    {
        #region public members
        /// <summary>
        /// Serialize current object into binary data (stream)
        /// </summary>
        /// <returns>Byte array representing serialized object</returns>
        public byte[] Serialize()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(stream);
                Serialize(writer);

                writer.BaseStream.SetLength(writer.BaseStream.Position);

                writer.Flush();

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Serializes to a binary data (stream)
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <remarks>
        /// This is a pure virtual method that must be implemented for all 
        /// serializable entities.
        /// </remarks>
        public abstract void Serialize(BinaryWriter writer);

        /// <summary>
        /// Desrializes itself from a byte aray
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        public void Deserialize(byte[] bytes)
        {
            if (bytes != null)
            {
                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    BinaryReader reader = new BinaryReader(stream);
                    Deserialize(reader);
                }
            }
        }

        /// <summary>
        /// Deserializes from a binary data (stream)
        /// </summary>
        /// <param name="reader">The reader.</param>
        public abstract void Deserialize(BinaryReader reader);

        #endregion public members
    }
}
