/*
 * Encodes and decodes a BACnet object identifier, four bytes packing a 10-bit object type and a
 * 22-bit instance number, into ApduType and Instance. ReadData unpacks the four bytes at offset
 * and maps type values that ApduObjectTypes does not define to Unknown. WriteTagAndData writes the
 * tag byte and then the four packed bytes, returning 5 to match GetLength. ParseApduObjectType and
 * ApduTypeString convert from enum member names and to hyphenated text.
 */
using System;
using MisaLio.Common;

namespace MisaLio.Server.DataSource.Bacnet
{
    public class ObjectIdentifierItem : TaggedItem
    {
        /// <summary>
        /// Cached once so ParseApduObjectType does not query the enum on each call.
        /// </summary>
        private static Array _values = Enum.GetValues(typeof(ApduObjectTypes));
        public ApduObjectTypes ApduType;
        public uint Instance;

        public ObjectIdentifierItem(Tag tag)
            : base(tag)
        {
        }

        public ObjectIdentifierItem(Tag tag, ApduObjectTypes apduType, uint instance)
            : base(tag)
        {
            this.ApduType = apduType;
            this.Instance = instance;
        }

        /// <summary>
        /// Any byte value that is not a defined ApduObjectTypes member becomes Unknown.
        /// </summary>
        private static ApduObjectTypes ResolveApduObjectType(byte value)
        {
            try
            {
                if (!Enum.IsDefined(typeof(ApduObjectTypes), (ApduObjectTypes)value))
                {
                    return ApduObjectTypes.Unknown;
                }
                return (ApduObjectTypes)value;
            }
            catch (Exception)
            {
                return ApduObjectTypes.Unknown;
            }
        }

        /// <summary>
        /// Matches by exact, case-sensitive enum member name; an unmatched or null string gives
        /// Unknown.
        /// </summary>
        public static ApduObjectTypes ParseApduObjectType(string value)
        {
            foreach (ApduObjectTypes apduType in _values)
            {
                if (apduType.ToString().Equals(value))
                {
                    return apduType;
                }
            }

            return ApduObjectTypes.Unknown;
        }

        /// <summary>
        /// Only nine types have a hyphenated name; every other value, Unknown included, reads as
        /// "unknown".
        /// </summary>
        public string ApduTypeString
        {
            get
            {
                switch (this.ApduType)
                {
                    case ApduObjectTypes.AnalogInput:
                        return "analog-input";
                    case ApduObjectTypes.AnalogOutput:
                        return "analog-output";
                    case ApduObjectTypes.AnalogValue:
                        return "analog-value";
                    case ApduObjectTypes.BinaryInput:
                        return "binary-input";
                    case ApduObjectTypes.BinaryOutput:
                        return "binary-output";
                    case ApduObjectTypes.BinaryValue:
                        return "binary-value";
                    case ApduObjectTypes.DeviceObject:
                        return "device";
                    case ApduObjectTypes.MultiStateInput:
                        return "multi-state-input";
                    case ApduObjectTypes.MultiStateOutput:
                        return "multi-state-output";
                    default:
                        return "unknown";
                }
            }
        }

        public override int ReadData(byte[] dataBytes, int offset, int totalLength)
        {
            if (offset + 4 <= totalLength)
            {
                // The top 10 bits hold the type: e.g. bytes 0x02 0x00 0x00 0x05 give (2 << 2) + (0
                // >> 6) = 8 and an instance of 5. A type above 255 cannot pass through the
                // byte-based resolver, so it becomes Unknown.
                int apduTypeValue = (dataBytes[offset] << 2) + (dataBytes[offset + 1] >> 6);
                this.ApduType = apduTypeValue > 255 ? ApduObjectTypes.Unknown : ResolveApduObjectType((byte)apduTypeValue);
                // The low six bits of the second byte are the instance's top bits, followed by two
                // full bytes.
                this.Instance = (((uint)(dataBytes[offset+1] & 63)) << 16) + (((uint)dataBytes[offset + 2]) << 8) + ((uint)dataBytes[offset + 3]);
                return 4;
            }
            else
            {
                throw new BacnetPacketException("Offset(" + offset + ") is greater than the total length(" + totalLength + ")");
            }
        }

        public override int WriteTagAndData(byte[] dataBytes, int offset, int totalLength)
        {
            if (offset + 1 + 4 <= totalLength)
            {
                dataBytes[offset] = this._tag.TagValue;
                // The type is cast to a byte, so its upper six bits land here and its low two bits
                // go to the top of the next byte; type 8 with instance 5 writes 0x02 0x00 0x00
                // 0x05 after the tag, mirroring ReadData.
                dataBytes[offset + 1] = (byte)((byte)this.ApduType >> 2);
                //then we need to shift
                dataBytes[offset + 2] = (byte)(dataBytes[offset + 2] & 63 | (byte)((byte)this.ApduType & 3) << 6);
                // Mask 192 keeps the two type bits just placed in the top of this byte, and the
                // rest is filled from Instance >> 16.
                dataBytes[offset + 2] = (byte)((byte)(dataBytes[offset + 2] & 192) | (byte)(this.Instance >> 16 & 255));
                dataBytes[offset + 3] = (byte)(this.Instance >> 8 & 255);
                dataBytes[offset + 4] = (byte)(this.Instance & 255);
                return 5;
            }
            else
            {
                throw new BacnetPacketException("Ran out of " + totalLength + " bytes, can not write the ObjectIdentifierItem starting at the offset " + offset);
            }
        }

        public override int GetLength()
        {
            return 5;
        }
    }
}
