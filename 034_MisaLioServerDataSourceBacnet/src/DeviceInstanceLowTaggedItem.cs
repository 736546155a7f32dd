/*
 * Codes one limit of a Who-Is device instance range as a context tagged unsigned number. ReadData
 * takes the data length from the tag the caller has already parsed, while WriteTagAndData writes
 * the tag octet and three data bytes.
 */
namespace MisaLio.Server.DataSource.Bacnet
{
    /// <summary>
    /// The low limit of the device instance range of a Who-Is (context tag 0), written in three bytes and
    /// read in the length that its tag gives.
    /// </summary>
    public class DeviceInstanceLowTaggedItem : TaggedItem
    {
        public uint DeviceId;

        public DeviceInstanceLowTaggedItem(uint deviceId)
            : this(new Tag(0x0B), deviceId)
        {
        }

        public DeviceInstanceLowTaggedItem(Tag tag)
            : this(tag, 0)
        {
        }

        protected DeviceInstanceLowTaggedItem(Tag tag, uint deviceId)
            : base(tag)
        {
            this.DeviceId = deviceId;
        }

        public override int ReadData(byte[] dataBytes, int offset, int totalLength)
        {
            // The length comes from the tag, so a one-byte limit reads as well as a three-byte
            // one.
            int length = this._tag.LengthValueType;
            if (offset + length > totalLength)
                throw new BacnetPacketException("Offset(" + offset + ") is greater than the total length(" + totalLength + ")");
            this.DeviceId = 0;
            // Big-endian: bytes 01 02 03 give 0x010203 = 66051.
            for (int i = 0; i < length; i++)
                this.DeviceId = (this.DeviceId << 8) + dataBytes[offset + i];
            return length;
        }

        public override int WriteTagAndData(byte[] dataBytes, int offset, int totalLength)
        {
            // One tag octet plus three data bytes, the same 4 that GetLength returns.
            if (offset + 4 > totalLength)
                throw new BacnetPacketException("Ran out of " + totalLength + " bytes, cannot write the device instance at the offset " + offset);
            dataBytes[offset] = this._tag.TagValue;
            // Only the low 24 bits of DeviceId are written.
            dataBytes[offset + 1] = (byte)(this.DeviceId >> 16);
            dataBytes[offset + 2] = (byte)(this.DeviceId >> 8);
            dataBytes[offset + 3] = (byte)this.DeviceId;
            return 4;
        }

        public override int GetLength()
        {
            return 4;
        }
    }
}
