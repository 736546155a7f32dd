/*
 * Encodes and decodes a BACnet property identifier whose data length comes from the tag's
 * length-value-type bits, storing it as an ApduProperties value. ReadData takes only the last of
 * those bytes as the property and returns the length. WriteTagAndData writes the tag byte, zero
 * padding and then the property's low byte, returning 1 + length to match GetLength.
 * ParseApduProperty and PropertyString convert from enum names and to text.
 */
using System;
using MisaLio.Common;

namespace MisaLio.Server.DataSource.Bacnet
{
    public class PropertyIdentifierItem : TaggedItem
    {
        public ApduProperties Property;

        public PropertyIdentifierItem(Tag tag)
            : base(tag)
        {
        }

        public PropertyIdentifierItem(Tag tag, ApduProperties property)
            : base(tag)
        {
            this.Property = property;
        }

        /// <summary>
        /// Undefined byte values map to Unknown.
        /// </summary>
        private static ApduProperties ResolveApduProperty(byte propertyValue)
        {
            try
            {
                ApduProperties property = (ApduProperties)propertyValue;
                return Enum.IsDefined(typeof(ApduProperties), property) ? property : ApduProperties.Unknown;
            }
            catch (Exception)
            {
                return ApduProperties.Unknown;
            }
        }

        /// <summary>
        /// Reads the enum values afresh on each call; the name must match exactly, case included,
        /// or Unknown is returned.
        /// </summary>
        public static ApduProperties ParseApduProperty(string value)
        {
            Array values = Enum.GetValues(typeof(ApduProperties));
            foreach (ApduProperties apduType in values)
            {
                if (apduType.ToString().Equals(value))
                {
                    return apduType;
                }
            }

            return ApduProperties.Unknown;
        }

        /// <summary>
        /// Only PresentValue has a text form; every other property reads as "unknown".
        /// </summary>
        public string PropertyString
        {
            get
            {
                switch (this.Property)
                {
                    case ApduProperties.PresentValue:
                        return Constants.SOURCE_PRESENTVALUE;
                    default:
                        return "unknown";
                }
            }
        }

        public override int ReadData(byte[] dataBytes, int offset, int totalLength)
        {
            // E.g. length-value-type 1 at offset 4 needs a totalLength of at least 5 and reads
            // byte 4, while type 2 reads byte 5 and ignores byte 4; only one byte is resolved, so
            // property values above 255 are not decoded.
            if (offset + this._tag.LengthValueType <= totalLength)
            {
                this.Property = ResolveApduProperty(dataBytes[offset + this._tag.LengthValueType - 1]);
                return this._tag.LengthValueType;
            }
            else
            {
                throw new BacnetPacketException("Offset(" + offset + ") is greater than the total length(" + totalLength + ")");
            }
        }

        public override int WriteTagAndData(byte[] dataBytes, int offset, int totalLength)
        {
            int position = 1;
            if (offset + 1 + this._tag.LengthValueType <= totalLength)
            {
                dataBytes[offset] = _tag.TagValue;
                // Pads with length - 1 zero bytes so that the property sits in the last byte, as
                // ReadData expects; e.g. length 2 writes tag, 0x00, property and returns 3.
                for (int i = 0; i < this._tag.LengthValueType - 1; i++)
                {
                    dataBytes[offset + position] = 0x00;
                    position++;
                }
                // The cast keeps only the property's low eight bits.
                dataBytes[offset + position] = (byte)this.Property;
                position++;
            }
            else
            {
                throw new BacnetPacketException("Failed to write propertyidentifier item, property " + this.Property + " and offset : " + offset + ",total length " + totalLength);
            }
            return position;
        }

        public override int GetLength()
        {
            return 1 + this._tag.LengthValueType;
        }
    }
}
