using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;

namespace MisaLio.Common
{
    /// <summary>
    /// Generic list of serializable items
    /// </summary>
    /// <typeparam name="T">Type of serializable list items</typeparam>
    public class SerializableItemList<T> : List<T> where T : SerializableItem<T>, new()
    {

        #region Public members

        /// <summary>
        /// Deserializes from a binary data (stream)
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void Deserialize(BinaryReader reader)
        {
            this.Clear();

            int count = reader.ReadInt32();

            for (int i = 0; i < count; i++)
            {
                T item = new T();
                item.Deserialize(reader);
                Add(item);
            }
        }

        /// <summary>
        /// Serializes to a binary data (stream)
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(Count);
            foreach (T item in this)
            {
                SerializableItem<T> element = (SerializableItem<T>)item;
                element.Serialize(writer);
            }
        }

        /// <summary>
        /// Serialize current control list's state into byte array.
        /// </summary>
        /// <returns>Byte array containing serialized state of the list.</returns>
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
        /// Desrializes itself from a byte aray
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        public void Deserialize(byte[] bytes)
        {
            Clear();
            if (bytes != null)
            {
                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    BinaryReader reader = new BinaryReader(stream);
                    Deserialize(reader);
                }
            }
        }


        #endregion Public members
    }
}
