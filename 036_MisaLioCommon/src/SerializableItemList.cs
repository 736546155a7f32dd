using System;
using System.Collections.Generic;
using System.IO;

namespace MisaLio.Common
{
	/// <summary>
	/// List of serializable items. 
	/// </summary>
	public class SerializableItemList<T> : List<T> where T : SerializableItem<T>, new()
	{
		/// <summary>
		/// Deserializes this item list from a <c>BinaryReader</c>.
		/// </summary>
		/// <param name="reader">
		/// <c>BinaryReader</c> positioned at the start of this object representation.
		/// </param>
		public void Deserialize(BinaryReader reader)
		{
			Clear();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; ++i)
			{
				T item = new T();
				item.Deserialize(reader);
				base.Add(item);
			}
		}

		/// <summary>
		/// Serializes this item list to a <c>BinaryWriter</c>.
		/// </summary>
		/// <param name="writer">
		/// <c>BinaryWriter</c> to use for serializing this object.
		/// </param>
		public void Serialize(BinaryWriter writer)
		{
			writer.Write(Count);
			foreach (SerializableItem<T> item in this)
			{
				item.Serialize(writer);
			}
		}

		/// <summary>
		/// Serializes this list to a byte array.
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
		/// Deserializes this list from a byte array.
		/// </summary>
		/// <param name="bytes">
		/// Byte array to deserialize from. It can be null, in which case nothing will be
		/// deserialized.
		/// </param>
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
	}
}
