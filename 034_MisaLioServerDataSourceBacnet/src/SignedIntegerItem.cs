/*
 * Codes a signed integer in the fewest two's complement bytes that hold it, from one to four.
 */
using System;
using MisaLio.Common;

namespace MisaLio.Server.DataSource.Bacnet
{
    public class SignedIntegerItem : NumericTaggedItem
    {
        public int Value;

        public SignedIntegerItem(Tag tag)
            : base(tag)
        {
        }

        public override TypedValue ToTypedValue(TypeCode typeCode)
        {
            return new TypedValue(this.Value, typeCode, TypedValueConversion.Optimistic);
        }

        public override byte CalculateDataLength()
        {
            // -200 lies outside -128..127 but inside -32768..32767, so it takes 2 bytes, FF 38.
            return (byte)(this.Value >= -0x80 && this.Value < 0x80 ? 1 : this.Value >= -0x8000 && this.Value < 0x8000 ? 2 :
                this.Value >= -0x800000 && this.Value < 0x800000 ? 3 : 4);
        }

        public override int ReadData(byte[] dataBytes, int offset, int totalLength)
        {
            // Seeding with all ones when the first data byte has its top bit set extends the sign:
            // the single byte FE gives 0xFFFFFFFE, which the cast makes -2.
            uint value;
            // a negative number starts from all ones
            int length = ReadBytes(dataBytes, offset, totalLength, offset < totalLength && dataBytes[offset] >= 0x80 ? uint.MaxValue : 0, out value);
            this.Value = (int)value;
            return length;
        }

        public override int WriteTagAndData(byte[] dataBytes, int offset, int totalLength)
        {
            // The cast keeps the bits, and WriteBytes writes only the low bytes.
            return WriteBytes(dataBytes, offset, totalLength, (uint)this.Value);
        }
    }
}
