using System;
using MisaLio.Common;

namespace MisaLio.Server.DataSource.Bacnet
{
    /// <summary>
    /// A tagged item holding a number, such as the present value of an object.
    /// </summary>
    public abstract class NumericTaggedItem : TaggedItem
    {
        protected NumericTaggedItem(Tag tag)
            : base(tag)
        {
        }

        public abstract TypedValue ToTypedValue(TypeCode typeCode);

        /// <summary>
        /// The number of data bytes that follow the tag octet.
        /// </summary>
        public abstract byte CalculateDataLength();

        public override int GetLength()
        {
            return 1 + CalculateDataLength();
        }

        /// <summary>
        /// Reads as many big-endian bytes as the tag's length says; first is what the value starts from.
        /// </summary>
        protected int ReadBytes(byte[] dataBytes, int offset, int totalLength, uint first, out uint value)
        {
            int length = this._tag.LengthValueType;
            if (length < 1 || length > 4 || offset + length > totalLength)
                throw new BacnetPacketException("Cannot read " + length + " data bytes at offset " + offset + " of " + totalLength);
            value = first;
            for (int i = 0; i < length; i++)
                value = (value << 8) | dataBytes[offset + i];
            return length;
        }

        /// <summary>
        /// Writes the tag with the data length, then the value's lowest CalculateDataLength() bytes, big-endian.
        /// </summary>
        protected int WriteBytes(byte[] dataBytes, int offset, int totalLength, uint value)
        {
            byte length = CalculateDataLength();
            if (offset + 1 + length > totalLength)
                throw new BacnetPacketException("Ran out of " + totalLength + " bytes, cannot write the item at the offset " + offset);
            this._tag.LengthValueType = length;
            dataBytes[offset] = this._tag.TagValue;
            for (int i = 0; i < length; i++)
                dataBytes[offset + 1 + i] = (byte)(value >> (8 * (length - 1 - i)));
            return 1 + length;
        }
    }
}
