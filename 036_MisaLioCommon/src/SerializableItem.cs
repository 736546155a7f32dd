using System;
using System.Runtime.Serialization;
using System.IO;

namespace MisaLio.Common
{
	/// <summary>
	/// Interface of a serializable item used for item-based serialization/deserialization.
	/// </summary>
	[DataContract]
	public abstract class SerializableItem<T>
	{
		/// <summary>
		/// Initializes an instance of this object from a byte stream.
		/// </summary>
		/// <param name="reader">
		/// <c>BinaryReader</c> used to read a stream. It must not be null and must be positioned
		/// at the start of this object's serialized representation.
		/// </param>
		public abstract void Deserialize(BinaryReader reader);

		/// <summary>
		/// Serializes this object into a byte writer.
		/// </summary>
		/// <param name="writer">
		/// <c>BinaryWriter</c> used to write this object. It must not be null.
		/// </param>
		public abstract void Serialize(BinaryWriter writer);

		/// <summary>
		/// Serializes this item to a byte array.
		/// </summary>
		/// <returns>Serialized byte array.</returns>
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
		/// Deserializes this item from a byte array.
		/// </summary>
		/// <param name="bytes">
		/// Byte array to deserialize from. It can be null, in which case nothing will be
		/// deserialized.
		/// </param>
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
	}
}
