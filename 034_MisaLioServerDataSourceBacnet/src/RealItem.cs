/*
 * Carries a 32-bit float as its raw IEEE 754 bit pattern through the base's big-endian byte
 * helpers.
 */
using System;
using MisaLio.Common;

namespace MisaLio.Server.DataSource.Bacnet
{
    /// <summary>
    /// A single precision floating point value (application tag 4), big-endian.
    /// </summary>
    public class RealItem : NumericTaggedItem
    {
        public float Value;

        public RealItem(Tag tag)
            : base(tag)
        {
        }

        public RealItem(float value)
            : base(new Tag(0x44))
        {
            this.Value = value;
        }

        public override TypedValue ToTypedValue(TypeCode typeCode)
        {
            return new TypedValue(this.Value, typeCode, TypedValueConversion.Optimistic);
        }

        public override byte CalculateDataLength()
        {
            return 4;
        }

        public override int ReadData(byte[] dataBytes, int offset, int totalLength)
        {
            uint bits;
            // ReadBytes accepts 1 to 4 bytes, so the check below rejects a shorter real.
            int length = ReadBytes(dataBytes, offset, totalLength, 0, out bits);
            if (length != 4)
                throw new BacnetPacketException("Real data item must contain 4 bytes, " + length + " found");
            // GetBytes and ToSingle use the same machine byte order, so this only reinterprets the
            // bits: 0x3F800000 becomes 1.0.
            this.Value = BitConverter.ToSingle(BitConverter.GetBytes(bits), 0);
            return length;
        }

        public override int WriteTagAndData(byte[] dataBytes, int offset, int totalLength)
        {
            // This is the reverse reinterpretation, and WriteBytes then writes 1.0 as 3F 80 00 00
            // after the tag.
            return WriteBytes(dataBytes, offset, totalLength, BitConverter.ToUInt32(BitConverter.GetBytes(this.Value), 0));
        }
    }
}
