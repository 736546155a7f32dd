/*
 * Decodes and encodes the application-layer header of a BACnet packet and the tagged values that
 * follow it. ReadHeader reads only the header octets that the PDU type and the more-data flag call
 * for, and returns how many it used. DeserializeTaggedItems takes a service choice, such as the
 * one ReadHeader stored, and rebuilds TaggedItems from the bytes after the header. For output,
 * GetLength sizes the header plus the items, WriteHeader writes the header and WriteTaggedItems
 * places each item after it. The header methods check every octet against totalLength and throw
 * BacnetPacketException when the buffer is too short.
 */
using System;
using System.Collections.Generic;
using MisaLio.Server.Diagnostics;


namespace MisaLio.Server.DataSource.Bacnet
{
    /// <summary>
    /// Holds one APDU, either decoded or about to be encoded; its fields are public, so ReadHeader
    /// or a caller sets them directly.
    /// </summary>
    public class Apdu
    {
        public PduTypes Type = PduTypes.Unknown;
        /// <summary>
        /// Holds the low nibble of the first octet, and bit 0x8 is the more-data bit that MoreData
        /// tests; WriteHeader ORs the whole value in beside the type, so a value above 15 would
        /// spill into the type bits.
        /// </summary>
        public byte Flags = 0;
        public byte MaxResponseSegments; // 3-bits
        public ResponseSizes MaxResponseSize; // 4-bits
        public byte InvokeId;
        public byte SequenceNumber;
        public byte ProposedWindowSize;
        public ApduServices ServiceChoice;
        /// <summary>
        /// Stays null until items are added or deserialized; GetLength and WriteTaggedItems treat
        /// null as no items.
        /// </summary>
        public List<TaggedItem> TaggedItems = null;

        /// <summary>
        /// True when bit 0x8 of Flags is set, as with Flags 0xC; it decides whether the
        /// sequence-number and window-size octets are present.
        /// </summary>
        private bool MoreData
        {
            get
            {
                return ((Flags & 0x8) != 0);
            }
        }

        /// <summary>
        /// Appends to the existing list and creates the list on first use; null or empty input
        /// leaves TaggedItems untouched, so it can still be null afterwards.
        /// </summary>
        internal void AddTaggedItems(List<TaggedItem> values)
        {
            if (values != null)
            {
                if (values.Count > 0)
                {
                    if (TaggedItems == null)
                        TaggedItems = new List<TaggedItem>();
                    TaggedItems.AddRange(values);
                }
            }
        }

        /// <summary>
        /// Maps the high nibble of the first octet to a PDU type. Nibbles 8 to 15 give Unknown,
        /// which ReadHeader then treats as a header with no invoke ID and no service choice.
        /// </summary>
        private PduTypes ResolvePduType(byte pduType)
        {
            switch (pduType)
            {
                case 0:
                    return PduTypes.ConfirmedRequest;
                case 1:
                    return PduTypes.UnconfirmedRequest;
                case 2:
                    return PduTypes.SimpleAck;
                case 3:
                    return PduTypes.ComplexAck;
                case 4:
                    return PduTypes.SegmentAck;
                case 5:
                    return PduTypes.Error;
                case 6:
                    return PduTypes.Reject;
                case 7:
                    return PduTypes.Abort;
                default:
                    return PduTypes.Unknown;
            }

        }

        /// <summary>
        /// Maps the low nibble of the second octet of a confirmed request; codes 6 to 15 give
        /// Unknown instead of failing.
        /// </summary>
        private ResponseSizes ResolveResponseSize(byte responseSize)
        {
            switch (responseSize)
            {
                case 0:
                    return ResponseSizes.Bytes50;
                case 1:
                    return ResponseSizes.Bytes128;
                case 2:
                    return ResponseSizes.Bytes206;
                case 3:
                    return ResponseSizes.Bytes480;
                case 4:
                    return ResponseSizes.Bytes1024;
                case 5:
                    return ResponseSizes.Bytes1476;
                default:
                    return ResponseSizes.Unknown;
            }
        }

        /// <summary>
        /// Recognises seven service codes; any other byte yields Unknown, and
        /// DeserializeTaggedItems then skips context tags for it through its default branch.
        /// </summary>
        private ApduServices ResolveApduService(byte service)
        {
            switch (service)
            {
                case 0:
                    return ApduServices.IAm;
                case 1:
                    return ApduServices.IHave;
                case 7:
                    return ApduServices.WhoHas;
                case 8:
                    return ApduServices.WhoIs;
                case 12:
                    return ApduServices.ReadProperty;
                case 14:
                    return ApduServices.ReadPropertyMultiple;
                case 15:
                    return ApduServices.WriteProperty;

                default:
                    return ApduServices.Unknown;
            }
        }

        /// <summary>
        /// Returns the header length counted from offset, so the tagged data starts at offset plus
        /// the result. Example: bytes 0x30 0x05 0x0C give ComplexAck, flags 0, invoke ID 5 and
        /// service ReadProperty, and the method returns 3. Fields that the type does not call for
        /// keep their previous values.
        /// </summary>
        public int ReadHeader(byte[] dataBytes, int offset, int totalLength)
        {
            var i = 0;


            // First octet
            // [4-bits PDU type] [2-bit reserved (zero)] [1-bit segmenation-supported] [1-bit more-data]
            if (offset + 1 <= totalLength)
            {
                // The shift and the mask split 0x0C into type 0 (ConfirmedRequest) and flags 0xC.
                Type = ResolvePduType((byte)((dataBytes[offset] >> 4) & 0xF));
                Flags = (byte)((dataBytes[offset] >> 0) & 0xF);
                i += 1;
            }
            else
                throw new BacnetPacketException(String.Format("Invalid bacnet packet at {0} of {1}", offset, totalLength));

            // Reject is listed here, so its invoke ID is read, but it gets no service-choice octet
            // below.
            if (Type == PduTypes.ConfirmedRequest ||
                Type == PduTypes.SimpleAck ||
                Type == PduTypes.ComplexAck ||
                Type == PduTypes.Error ||
                Type == PduTypes.Reject)
            {
                // Only confirmed requests carry the segments/size octet, so for this type alone it
                // comes before the invoke ID.
                if (Type == PduTypes.ConfirmedRequest)
                {
                    // Second octet
                    // [4-bits Max Apdu Response Segments] [4-bits Max Apdu Size]
                    // If none return these are zero
                    if (offset + i + 1 <= totalLength)
                    {
                        MaxResponseSegments = (byte)((dataBytes[offset + i] >> 4) & 0xF);
                        MaxResponseSize = ResolveResponseSize((byte)((dataBytes[offset + i] >> 0) & 0xF));
                        i += 1;
                    }
                    else
                        throw new BacnetPacketException(String.Format("Invalid bacnet packet for confirmed service at {0} of {1}", offset, totalLength));
                }
                // Third octet
                // [8-bits invoke ID] This is a sequence number
                if (offset + i + 1 <= totalLength)
                {
                    InvokeId = dataBytes[offset + i];
                    i += 1;
                }
                else
                    throw new BacnetPacketException(String.Format("Invalid bacnet packet service at {0} of {1}", offset, totalLength));
            }

            // This is tested after the invoke ID so that the two segmentation octets land in the
            // right place; a short buffer here throws even if the earlier octets were present.
            if (MoreData)
            {
                // Fourth octet
                // [8-bits sequence number] [8-bits proposed window size]
                if (offset + i + 2 <= totalLength)
                {
                    SequenceNumber = dataBytes[offset + i];
                    ProposedWindowSize = dataBytes[offset + i + 1];
                    i += 2;
                }
                else
                    throw new BacnetPacketException(String.Format("Invalid bacnet packet for segmented apdu at {0} of {1}", offset, totalLength));
            }

            // Abort, Reject, SegmentAck and Unknown carry no service choice, so for them
            // ServiceChoice is reset to Unknown instead of keeping an old value.
            if (Type == PduTypes.ConfirmedRequest ||
                Type == PduTypes.UnconfirmedRequest ||
                Type == PduTypes.SimpleAck ||
                Type == PduTypes.ComplexAck ||
                Type == PduTypes.Error)
            {
                // Fifth octet
                // [8-bits service choice]
                if (offset + i + 1 <= totalLength)
                {
                    ServiceChoice = ResolveApduService(dataBytes[offset + i]);
                    i += 1;
                }
                else
                    throw new BacnetPacketException(String.Format("Invalid bacnet packet for confirmed service at {0} of {1}", offset, totalLength));
            }
            else
                ServiceChoice = ApduServices.Unknown;

            // i counts header octets only; the tagged items are left for DeserializeTaggedItems.
            return i;
        }

        /// <summary>
        /// Adds up what WriteHeader and WriteTaggedItems would write: the first octet, the
        /// confirmed-request octet, the invoke ID for ConfirmedRequest, SimpleAck, ComplexAck and
        /// Error, two octets when MoreData is set, the service octet and then each item's own
        /// length. Example: a ComplexAck with no more-data flag and no items gives 1 + 1 + 1 = 3.
        /// </summary>
        public int GetLength()
        {
            var length = 1;


            if (Type == PduTypes.ConfirmedRequest)
                length += 1;
            if (Type == PduTypes.ConfirmedRequest ||
                Type == PduTypes.SimpleAck ||
                Type == PduTypes.ComplexAck ||
                Type == PduTypes.Error)
            {
                length += 1;
            }
            if (MoreData)
            {
                length += 2;
            }
            // The service-choice octet is counted for every type, in step with WriteHeader, which
            // writes it every time.
            length += 1;

            if (TaggedItems != null)
            {
                foreach (var taggedItem in TaggedItems)
                    length += taggedItem.GetLength();
            }
            return length;
        }

        /// <summary>
        /// Writes the fields in the order ReadHeader reads them and returns the number of header
        /// octets written; totalLength must cover offset plus that count, which is 4 for a
        /// confirmed request without the more-data flag.
        /// </summary>
        public int WriteHeader(byte[] dataBytes, int offset, int totalLength)
        {
            var i = 0;


            // First octet
            // [4-bits PDU type] [2-bit reserved (zero)] [1-bit segmenation-supported] [1-bit more-data]
            if (offset + 1 <= totalLength)
            {
                // The numeric value of the enum is shifted into the high nibble and Flags is ORed
                // into the low nibble.
                dataBytes[offset + i] = (byte)((byte)Type << 4 | Flags);
                i += 1;
            }
            else
                throw new BacnetPacketException(String.Format("Invalid bacnet packet at {0} of {1}", offset, totalLength));

            if (Type == PduTypes.ConfirmedRequest ||
                Type == PduTypes.SimpleAck ||
                Type == PduTypes.ComplexAck ||
                Type == PduTypes.Error)
            {
                if (Type == PduTypes.ConfirmedRequest)
                {
                    // Second octet
                    // [4-bits Max Apdu Response Segments] [4-bits Max Apdu Size]
                    // If none return these are zero
                    if (offset + i + 1 <= totalLength)
                    {
                        dataBytes[offset + i] = (byte)(MaxResponseSegments << 4 | (byte)MaxResponseSize);
                        i += 1;
                    }
                    else
                        throw new BacnetPacketException(String.Format("Invalid bacnet packet for confirmed service at {0} of {1}", offset, totalLength));
                }
                // Third octet
                // [8-bits invoke ID] This is a sequence number
                if (offset + i + 1 <= totalLength)
                {
                    dataBytes[offset + i] = InvokeId;
                    i += 1;
                }
                else
                    throw new BacnetPacketException(String.Format("Invalid bacnet packet service at {0} of {1}", offset, totalLength));
            }

            if (MoreData)
            {
                // Fourth octet
                // [8-bits sequence number] [8-bits proposed window size]
                if (offset + i + 2 <= totalLength)
                {
                    dataBytes[offset + i] = SequenceNumber;
                    dataBytes[offset + i + 1] = ProposedWindowSize;
                    i += 2;
                }
                else
                    throw new BacnetPacketException(String.Format("Invalid bacnet packet for segmented apdu at {0} of {1}", offset, totalLength));
            }

            // Fifth octet
            // [8-bits service choice]
            if (offset + i + 1 <= totalLength)
            {
                // This octet is written for every PDU type, including the types for which
                // ReadHeader reads no service choice.
                dataBytes[offset + i] = (byte)ServiceChoice;
                i += 1;
            }
            else
                throw new BacnetPacketException(String.Format("Invalid bacnet packet for confirmed service at {0} of {1}", offset, totalLength));

            return i;
        }

        /// <summary>
        /// Replaces TaggedItems with the items found between offset and totalLength and returns how
        /// many bytes were used. Each pass reads one tag octet and then lets the matching item read
        /// its own data. A tag that has no mapping is logged; its data is skipped when its length
        /// code is below 5, and otherwise only the tag octet is used.
        /// </summary>
        public int DeserializeTaggedItems(ApduServices serviceChoice, byte[] dataBytes, int offset, int totalLength)
        {
            var start = offset;
            var recordsLength = totalLength;

            // An empty range sets TaggedItems to null instead of leaving earlier items in place.
            if (start >= recordsLength)
            {
                this.TaggedItems = null;
                return 0;
            }

            // A new list is made even if earlier items existed, unlike AddTaggedItems, which
            // appends.
            this.TaggedItems = new List<TaggedItem>();

            var counter = 0;
            while (offset + counter < totalLength)
            {
                // Tag takes its fields from this one octet, and counter moves past it before any
                // item data is read.
                var tag = new Tag(dataBytes[offset + counter]);
                counter += 1;

                // The ReadData of each application item returns how many data bytes it used, and
                // that moves counter to the next tag octet.
                if (tag.Type == ApduTagType.Application)
                {
                    if (tag.TagNumber == 12)
                    {
                        var item = new ObjectIdentifierItem(tag);
                        counter += item.ReadData(dataBytes, offset + counter, totalLength);
                        TaggedItems.Add(item);
                    }
                    else if (tag.TagNumber == 2)
                    {
                        var item = new UnsignedIntegerItem(tag);
                        counter += item.ReadData(dataBytes, offset + counter, totalLength);
                        TaggedItems.Add(item);
                    }
                    else if (tag.TagNumber == 3)
                    {
                        var item = new SignedIntegerItem(tag);
                        counter += item.ReadData(dataBytes, offset + counter, totalLength);
                        TaggedItems.Add(item);
                    }
                    else if (tag.TagNumber == 9)
                    {
                        var item = new EnumeratedItem(tag);
                        counter += item.ReadData(dataBytes, offset + counter, totalLength);
                        TaggedItems.Add(item);
                    }
                    else if (tag.TagNumber == 4)
                    {
                        var item = new RealItem(tag);
                        counter += item.ReadData(dataBytes, offset + counter, totalLength);
                        TaggedItems.Add(item);
                    }
                    else if (tag.TagNumber == 5)
                    {
                        var item = new DoubleItem(tag);
                        counter += item.ReadData(dataBytes, offset + counter, totalLength);
                        TaggedItems.Add(item);
                    }
                    else
                    {
                        // Any other application tag number stops the whole decode with an
                        // exception; the items collected so far stay in TaggedItems.
                        throw new BacnetPacketException(String.Format("Invalid context tag found :{0}", tag.TagNumber));
                    }
                }
                else if (tag.TagNumber <= 14)
                {
                    // Just return object instance and property identifer since this is all we use
                    switch (serviceChoice)
                    {
                        // Context tags up to number 14 are decoded only for these services and
                        // WhoIs; every other service reaches the default branch below.
                        case ApduServices.ReadProperty:
                        case ApduServices.ReadPropertyMultiple:
                        case ApduServices.WriteProperty:
                            {
                                if (tag.TagValue == 12)
                                {
                                    var item = new ObjectIdentifierItem(tag);
                                    counter += item.ReadData(dataBytes, offset + counter, totalLength);
                                    TaggedItems.Add(item);
                                }
                                else if (tag.TagValue == 25 ||
                                     tag.TagValue == 41)
                                {
                                    var item = new PropertyIdentifierItem(tag);
                                    counter += item.ReadData(dataBytes, offset + counter, totalLength);
                                    TaggedItems.Add(item);
                                }
                                else if (tag.LengthValueType == 6 ||
                                         tag.LengthValueType == 7)
                                {
                                    // Opening and closing markers read no data bytes. The resolver
                                    // may return null, and in that case nothing is added but the
                                    // tag octet is still used.
                                    var item = OpeningClosingTaggedItem.ResolveOpeningClosingTaggedItem(tag.TagValue, serviceChoice);
                                    if (item != null)
                                        TaggedItems.Add(item);
                                }
                                else
                                {
                                    TraceUtil.Warning("line no 624, Tag LengthValueType = {0}, TagValue = {1}", tag.LengthValueType, tag.TagValue);
                                    // Length codes below 5 are skipped as data bytes; for larger
                                    // codes only the tag octet is used, and the next pass starts
                                    // at the following byte.
                                    if (tag.LengthValueType < 5)
                                        counter += tag.LengthValueType;
                                }
                            }
                            break;
                        case ApduServices.WhoIs:
                            {
                                // For WhoIs, context tag 0 builds a DeviceInstanceLowTaggedItem
                                // and tag 1 builds a DeviceInstanceHighTaggedItem, and each reads
                                // its own data.
                                if (tag.TagNumber == 0)
                                {
                                    var item = new DeviceInstanceLowTaggedItem(tag);
                                    counter += item.ReadData(dataBytes, offset + counter, totalLength);
                                    TaggedItems.Add(item);
                                }
                                else if (tag.TagNumber == 1)
                                {
                                    var item = new DeviceInstanceHighTaggedItem(tag);
                                    counter += item.ReadData(dataBytes, offset + counter, totalLength);
                                    TaggedItems.Add(item);
                                }
                                else
                                {
                                    TraceUtil.Warning("line no 653, Invalid context tag value in APDU packet: {0}", tag.TagValue);
                                    if (tag.LengthValueType < 5)
                                        counter += tag.LengthValueType;
                                }
                            }
                            break;
                        default:
                            TraceUtil.Warning("line no 661, Unhandled context tag value {0} in serviceChoice: {1}", tag.TagValue, serviceChoice);
                            // This uses the same skip rule, so services with no case here keep no
                            // context items.
                            if (tag.LengthValueType < 5)
                                counter += tag.LengthValueType;
                            break;
                    }
                }
                else
                {
                    // Tag numbers above 14 add nothing, and only the tag octet is used.
                    TraceUtil.Warning("line no 665, Unhandled TagNumber>14");
                    // We are not interested in the complex context tagged values
                }

                // Stops as soon as the read position reaches or passes totalLength after the item
                // data.
                if (offset + counter >= totalLength)
                    break;
            }
            // counter is relative to offset; start and recordsLength are used only for the
            // empty-range check.
            return counter;
        }

        /// <summary>
        /// Writes the items back to back from offset, passing the running position to each one;
        /// when TaggedItems is null nothing is written and 0 is returned. It is meant to be called
        /// at offset plus the result of WriteHeader.
        /// </summary>
        public int WriteTaggedItems(byte[] dataBytes, int offset, int totalLength)
        {
            if (TaggedItems == null)
                return 0;

            var length = 0;

            foreach (var taggedItem in TaggedItems)
                length += taggedItem.WriteTagAndData(dataBytes, offset + length, totalLength);
            return length;
        }
    }
}
