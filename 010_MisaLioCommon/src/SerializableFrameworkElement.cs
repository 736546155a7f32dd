using System;
using System.Windows;
using System.IO;

namespace MisaLio.Common
{
    /// <summary>
    /// Framework element that locally matains it state using binary 
    /// serialization
    /// </summary>
    /// <typeparam name="T">Atual type of serializable control</typeparam>
    public abstract class SerializableFrameworkElement<T> : FrameworkElement
    {
        /// <summary>
        /// Serialize current control state into byte array
        /// </summary>
        /// <returns>Byte array containing serialized control state</returns>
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
        /// Serialize current control state into binary writer
        /// </summary>
        /// <param name="writer">Binary writer to serialize control's state</param>
        /// <remarks>
        /// This method must be implemented by all deriving control
        /// </remarks>
        public abstract void Serialize(BinaryWriter writer);


        /// <summary>
        /// Desrialize control's state using supplied array of bytes
        /// </summary>
        /// <param name="bytes">Binary data to deserialize control's state</param>
        public void Deserialize(byte[] bytes)
        {
            if(bytes != null)
            {
                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    BinaryReader reader = new BinaryReader(stream);
                    Deserialize(reader);
                }
            }
        }

        /// <summary>
        /// Desrialize control's state using supplied reader
        /// </summary>
        /// <param name="reader">binary reader containing control's serialized
        /// state</param>
        /// <remarks>
        /// This method must be implemneted by all deriving control
        /// </remarks>
        public abstract void Deserialize(BinaryReader reader);
    } //SerializableFrameworkElement

} //namespace MisaLio.Common
