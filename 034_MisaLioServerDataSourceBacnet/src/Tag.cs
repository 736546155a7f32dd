/*
 * Wraps one BACnet tag byte and exposes its bit fields: tag number in the top four bits, class in
 * bit 3 (clear for application, set for context) and length-value-type in the low three bits. Each
 * setter clears its field with a mask and then ORs in the new value, so the other fields stay as
 * they were. The static tags are preset byte values shared by the item classes.
 */
using System;
using MisaLio.Common;

namespace MisaLio.Server.DataSource.Bacnet
{
    public struct Tag
    {
        private byte _tagValue;

        public Tag(byte value)
        {
            this._tagValue = value;
        }

        public byte TagValue
        {
            get
            {
                return this._tagValue;
            }
        }

        public ApduTagType Type
        {
            get
            {
                if ((this._tagValue & 8) == 0)
                {
                    return ApduTagType.Application;
                }
                else
                {
                    return ApduTagType.Context;
                }
            }
            set
            {
                this._tagValue = (byte)(this._tagValue & (255 - 8));//clear the class bit
                // The enum value is shifted into bit 3 unmasked, so only values 0 and 1 keep the
                // other fields intact.
                this._tagValue = (byte)(((byte)this._tagValue) | ((byte)value << 3));
            }
        }

        public byte TagNumber
        {
            get
            {
                return (byte)((byte)this._tagValue >> 4);
            }
            set
            {
                // Keeps the low four bits and shifts the new number into the high four; e.g. 0x55
                // set to tag number 2 becomes 0x25.
                this._tagValue = (byte)(this._tagValue & 15);
                this._tagValue = (byte)(((byte)this._tagValue) | ((byte)value << 4));
            }
        }

        /// <summary>
        /// get and set the Length-Value-Type, held in the lowest three bits of the tag;
        /// it determines how the tag's data is interpreted
        /// </summary>
        public byte LengthValueType
        {
            get
            {
                return (byte)((byte)this._tagValue & (byte)7);
            }
            set
            {
                this._tagValue = (byte)((byte)this._tagValue & (255 - (byte)7));
                // The value is ORed in unmasked, so it must fit in three bits or it spills into
                // the class bit.
                this._tagValue = (byte)(((byte)this._tagValue) | value);
            }
        }

        public static Tag Tag0C = new Tag(12);
        public static Tag Tag09 = new Tag(9);
        public static Tag Tag19 = new Tag(25);
        /// <summary>
        /// 73 is 0x49: tag number 4, class bit clear, length-value-type 1, the tag
        /// UnsignedIntegerTaggedItem writes before its one data byte.
        /// </summary>
        public static Tag Tag49 = new Tag(73);
    }
}
