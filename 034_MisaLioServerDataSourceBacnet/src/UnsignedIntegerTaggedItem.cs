/*
 * Encodes and decodes a one-byte unsigned value under the fixed tag Tag49, whose length-value-type
 * is 1. ReadData reads the single byte at offset, and WriteTagAndData writes the tag byte and then
 * the value; both check bounds first and throw BacnetPacketException when the buffer is too short.
 */
namespace MisaLio.Server.DataSource.Bacnet
{
    internal class UnsignedIntegerTaggedItem : TaggedItem
    {
        /// <summary>
        /// A single byte, so only values 0 to 255 are carried.
        /// </summary>
        public byte Value;
        public UnsignedIntegerTaggedItem(byte value)
            : base(Tag.Tag49)
        {
            this.Value = value;
        }

        public override int ReadData(byte[] dataBytes, int offset, int totalLength)
        {
            if (offset + 1 <= totalLength)
            {
                this.Value = dataBytes[offset];
                return 1;
            }
            else
            {
                throw new BacnetPacketException("Offset(" + offset + ") is greater than the total length(" + totalLength + ")");
            }
        }

        public override int WriteTagAndData(byte[] dataBytes, int offset, int totalLength)
        {
            // Needs room for the tag byte plus the value byte; the 2 returned matches GetLength.
            if (offset + 1 + 1 <= totalLength)
            {
                dataBytes[offset] = this._tag.TagValue;
                dataBytes[offset + 1] = this.Value;
                return 2;
            }
            else
            {
                throw new BacnetPacketException("Offset(" + offset + ") is greater than the total length(" + totalLength + ")");
            }
        }

        public override int GetLength()
        {
            return 2;
        }
    }
}
