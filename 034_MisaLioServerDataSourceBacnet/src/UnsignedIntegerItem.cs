/*
 * Codes an unsigned integer in the fewest big-endian bytes that hold it, reading and writing
 * through the base's helpers.
 */
using System;
using MisaLio.Common;

namespace MisaLio.Server.DataSource.Bacnet
{
    public class UnsignedIntegerItem : NumericTaggedItem
    {
        public uint Value;

        public UnsignedIntegerItem(Tag tag)
            : base(tag)
        {
        }

        /// <summary>
        /// This constructor uses the fixed tag 0x21, and WriteBytes rewrites the tag's length to
        /// fit the value.
        /// </summary>
        public UnsignedIntegerItem(uint value)
            : base(new Tag(0x21))
        {
            this.Value = value;
        }

        public override TypedValue ToTypedValue(TypeCode typeCode)
        {
            return new TypedValue(this.Value, typeCode, TypedValueConversion.Optimistic);
        }

        public override byte CalculateDataLength()
        {
            // 300 is above 0xFF but not above 0xFFFF, so it takes 2 bytes, 01 2C.
            return (byte)(this.Value > 0xFFFFFF ? 4 : this.Value > 0xFFFF ? 3 : this.Value > 0xFF ? 2 : 1);
        }

        public override int ReadData(byte[] dataBytes, int offset, int totalLength)
        {
            return ReadBytes(dataBytes, offset, totalLength, 0, out this.Value);
        }

        public override int WriteTagAndData(byte[] dataBytes, int offset, int totalLength)
        {
            return WriteBytes(dataBytes, offset, totalLength, this.Value);
        }
    }
}
