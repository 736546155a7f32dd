/*
 * Encodes and decodes a double as a BACnet tagged item, holding it in the public Value field.
 * ReadData reads from offset, where it expects a length byte of 8 followed by eight big-endian
 * bytes, and returns 9 consumed bytes. WriteTagAndData writes the tag byte, the length byte 8 and
 * then the big-endian bytes, returning 10, the same count GetLength reports. Both methods accept
 * only a tag whose length-value-type bits equal 5, and throw BacnetPacketException for any other
 * tag. ToTypedValue hands the value on as a double or a narrowed float.
 */
using System;
using System.Text;
using MisaLio.Common;

namespace MisaLio.Server.DataSource.Bacnet
{
    public class DoubleItem : NumericTaggedItem
    {
        public double Value;

        public DoubleItem(Tag tag)
            : base(tag)
        {
        }

        /// <summary>
        /// Tag 85 is 0x55, so its length-value-type is 85 &amp; 7 = 5, the only type ReadData and
        /// WriteTagAndData accept; its tag number is 85 &gt;&gt; 4 = 5 and its class bit (8) is
        /// clear.
        /// </summary>
        public DoubleItem(double value)
            : base(new Tag(85))
        {
            this.Value = value;
        }

        /// <summary>
        /// Only Double and Single are served and any other type code yields null, so callers must
        /// handle a null result; narrowing to float can lose precision.
        /// </summary>
        public override TypedValue ToTypedValue(TypeCode typeCode)
        {
            switch (typeCode)
            {
                case TypeCode.Double:
                    return new TypedValue(this.Value);
                case TypeCode.Single:
                    return new TypedValue((float)this.Value);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Counts only the eight value bytes, while GetLength adds the tag byte and the length byte
        /// (1 + 1 + 8 = 10).
        /// </summary>
        public override byte CalculateDataLength()
        {
            return 8;
        }
        public override int GetLength()
        {
            return 10;
        }

        public override int ReadData(byte[] dataBytes, int offset, int totalLength)
        {
            byte tagLengthValueType = _tag.LengthValueType;
            // Length-value-type 5 means the real length sits in the next byte at offset, and for a
            // double that byte must be exactly 8.
            if (tagLengthValueType == (byte)5)//holiberately treat it as an extended length item
            {
                byte dataLength = (byte)dataBytes[offset];
                if (dataLength == (byte)8)
                {
                    // The eight value bytes follow the length byte, so offset + 9 must not pass
                    // totalLength; e.g. offset 3 needs a totalLength of at least 12.
                    if (offset + 1 + dataLength <= totalLength)
                    {
                        try
                        {
                            // The wire bytes are big-endian, so on a little-endian host they are
                            // copied in reverse into a scratch array before BitConverter reads
                            // them; e.g. the byte at offset + 1 lands in dblBytes[7].
                            if (BitConverter.IsLittleEndian)
                            {
                                byte[] dblBytes = new byte[8];
                                for (int i = 0; i < dblBytes.Length; i++)
                                {
                                    dblBytes[i] = dataBytes[offset + 1 + dblBytes.Length - i - 1];
                                }
                                this.Value = BitConverter.ToDouble(dblBytes, 0);
                            }
                            else
                            {
                                this.Value = BitConverter.ToDouble(dataBytes, offset + 1);
                            }
                            // One length byte plus eight data bytes were consumed.
                            return 1 + 8;
                        }
                        catch (Exception e)
                        {
                            throw new BacnetConversionException("Failed to parse the bytes " + BacnetConversionException.DataBytesToString(dataBytes,
            offset, 8) + " to a double : " + e.Message);
                        }
                    }
                    else
                    {
                        throw new BacnetPacketException("Offset " + offset + " is greater than the total length of data " + totalLength);
                    }
                }
                else
                {
                    throw new BacnetPacketException("Double data item can not contain more than 8 bytes," +
                    dataLength + " with extended length type found");
                }
            }
            else
            {
                throw new BacnetPacketException("Double data item can only contain 8 byes with extended lenght type(" + (byte)5
          + "), " + this._tag.LengthValueType + " type found");
            }
        }

        public override int WriteTagAndData(byte[] dataBytes, int offset, int totalLength)
        {
            byte tagLengthValueType = _tag.LengthValueType;
            if (tagLengthValueType == (byte)5)//holiberately treat it as an extended length item
            {
                // Room is needed for the tag byte, the length byte and eight data bytes.
                if (offset + 1 + 1 + 8 <= totalLength)
                {
                    dataBytes[offset] = _tag.TagValue;
                    dataBytes[offset + 1] = (byte)8;//length of 8 bytes
                    int i = 2;
                    //here we need to first convert the double value to bytes
                    byte[] bytes = BitConverter.GetBytes(this.Value);
                    //convert the bytes to big endian if needed
                    if (BitConverter.IsLittleEndian)
                    {
                        // Reverses the host-order bytes in place to big-endian by swapping byte 0
                        // with 7, 1 with 6, 2 with 5 and 3 with 4.
                        for (int j = 0; j < bytes.Length / 2; j++)
                        {
                            if (j != bytes.Length - 1 - j)
                            {
                                byte temp = bytes[j];
                                bytes[j] = bytes[bytes.Length - 1 - j];
                                bytes[bytes.Length - 1 - j] = temp;
                            }
                        }
                    }
                    if (bytes.Length == 8)
                    {
                        // The value bytes go after the tag and length bytes, which is why i starts
                        // at 2.
                        Buffer.BlockCopy(bytes, 0, dataBytes, offset + i, 8);
                    }
                    else
                    {
                        throw new BacnetConversionException("Failed to convert the double value " + this.Value + " to a byte array : " +
                        BacnetConversionException.DataBytesToString(bytes, 0, bytes.Length) + ", the length of converted byte array " + bytes.Length
                        + " is not equal to 8");
                    }
                    i += 8;
                    // Returns 2 + 8 = 10, matching GetLength.
                    return i;
                }
                else
                {
                    throw new BacnetPacketException("Ran out of " + totalLength + " bytes when trying to write the data value " + this.Value + " of type double" +
                    " starting at the offset " + offset);
                }
            }
            else
            {
                throw new BacnetPacketException("Double data item must use extended length value according to  BACnet binary data encoding, extended type(" + (byte)5
          + ") found instead" + this._tag.LengthValueType);
            }
        }
    }
}
