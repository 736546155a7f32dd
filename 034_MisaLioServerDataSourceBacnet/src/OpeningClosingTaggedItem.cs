using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.DataSource.Bacnet
{
    public abstract class OpeningClosingTaggedItem : TaggedItem
    {
        public OpeningClosingTaggedItem(Tag tag)
            : base(tag)
        {
        }

        public override int ReadData(byte[] dataBytes, int offset, int totalLength)
        {
            return 0;
        }

        public override int WriteTagAndData(byte[] dataBytes, int offset, int totalLength)
        {
            if (offset + 1 <= totalLength)
            {
                dataBytes[offset] = this._tag.TagValue;
                return 1;
            }
            else
            {
                throw new BacnetPacketException("Offset(" + offset + ") is greater than the total length(" + totalLength + ")");
            }
        }

        public override int GetLength()
        {
            return 1;
        }

        public static OpeningClosingTaggedItem ResolveOpeningClosingTaggedItem(byte tag, ApduServices serviceChoice)
        {
            switch (serviceChoice)
            {
                case ApduServices.ReadProperty:
                case ApduServices.ReadPropertyMultiple:
                    switch (tag)
                    {
                        case PropertyReadOpeningItem.TagValue:
                            return PropertyReadOpeningItem.StaticInstance;
                        case PropertyReadClosingItem.TagValue:
                            return PropertyReadClosingItem.StaticInstance;
                        case ReadSingleValueOpeningItem.TagValue:
                            return ReadSingleValueOpeningItem.StaticInstance;
                        case ReadSingleValueClosingItem.TagValue:
                            return ReadSingleValueClosingItem.StaticInstance;
                        case ReadMultipleValueOpeningItem.TagValue:
                            return ReadMultipleValueOpeningItem.StaticInstance;
                        case ReadMultipleValueClosingItem.TagValue:
                            return ReadMultipleValueClosingItem.StaticInstance;
                        case ReadErrorOpeningItem.TagValue:
                            return ReadErrorOpeningItem.StaticInstance;
                        case ReadErrorClosingItem.TagValue:
                            return ReadErrorClosingItem.StaticInstance;
                        default:
                            TraceUtil.Error("Invalid tag {0} for ReadPropertyMultiple apdu", tag);
                            break;
                    };
                    break;
                case ApduServices.WriteProperty:
                    switch (tag)
                    {
                        case WriteSingleValueOpeningItem.TagValue:
                            return new WriteSingleValueOpeningItem();
                        case WriteSingleValueClosingItem.TagValue:
                            return new WriteSingleValueClosingItem();
                        case WriteMultipleValueOpeningItem.TagValue:
                            return new WriteMultipleValueOpeningItem();
                        case WriteMultipleValueClosingItem.TagValue:
                            return new WriteMultipleValueClosingItem();
                        case WriteErrorOpeningItem.TagValue:
                            return new WriteErrorOpeningItem();
                        case WriteErrorClosingItem.TagValue:
                            return new WriteErrorClosingItem();
                        case FirstFailedWriteAttemptOpeningItem.TagValue:
                            return new FirstFailedWriteAttemptOpeningItem();
                        case FirstFailedWriteAttemptClosingItem.TagValue:
                            return new FirstFailedWriteAttemptClosingItem();
                        default:
                            TraceUtil.Error("Invalid tag {0} for WriteProperty apdu", tag);
                            break;
                    }
                    break;
                default:
                    TraceUtil.Error("Failed to resolve the OpeningClosingTaggedItem with tag {0} to the service {1} not supported", tag, serviceChoice.ToString());
                    break;
            }
            return null;
        }
    }
    /// <summary>
    /// Represents the opening tagged item used by the service ReadPropertyMultiple
    /// </summary>
    public class ReadSingleValueOpeningItem : OpeningClosingTaggedItem
    {
        public const byte TagValue = 0x3E;
        public static ReadSingleValueOpeningItem StaticInstance = new ReadSingleValueOpeningItem();

        private ReadSingleValueOpeningItem()
            : base(new Tag(TagValue))
        {
        }
    }

    /// <summary>
    /// Represents the closing tagged item used by the service ReadPropertyMultiple
    /// </summary>
    public class ReadSingleValueClosingItem : OpeningClosingTaggedItem
    {
        public const byte TagValue = 0x3F;
        public static ReadSingleValueClosingItem StaticInstance = new ReadSingleValueClosingItem();

        private ReadSingleValueClosingItem()
            : base(new Tag(TagValue))
        {
        }
    }

    /// <summary>
    /// Represents the opening tagged item used by the service ReadPropertyMultiple
    /// </summary>
    public class ReadMultipleValueOpeningItem : OpeningClosingTaggedItem
    {
        public const byte TagValue = 0x4E;
        public static ReadMultipleValueOpeningItem StaticInstance = new ReadMultipleValueOpeningItem();

        private ReadMultipleValueOpeningItem()
            : base(new Tag(TagValue))
        {
        }
    }

    /// <summary>
    /// Represents the closing tagged item used by the service ReadPropertyMultiple
    /// </summary>
    public class ReadMultipleValueClosingItem : OpeningClosingTaggedItem
    {
        public const byte TagValue = 0x4F;
        public static ReadMultipleValueClosingItem StaticInstance = new ReadMultipleValueClosingItem();

        private ReadMultipleValueClosingItem()
            : base(new Tag(TagValue))
        {
        }
    }

    /// <summary>
    /// Represents the opening tagged item used by the service WriteProperty
    /// </summary>
    public class WriteSingleValueOpeningItem : OpeningClosingTaggedItem
    {
        public const byte TagValue = 0x3E;

        public WriteSingleValueOpeningItem()
            : base(new Tag(TagValue))
        {
        }
    }

    /// <summary>
    /// Represents the closing tagged item used by the service WriteProperty
    /// </summary>
    public class WriteSingleValueClosingItem : OpeningClosingTaggedItem
    {
        public const byte TagValue = 0x3F;
        public WriteSingleValueClosingItem()
            : base(new Tag(TagValue))
        {
        }
    }

    /// <summary>
    /// Represents the opening tagged item used by the service WritePropertyMultiple
    /// </summary>
    public class WriteMultipleValueOpeningItem : OpeningClosingTaggedItem
    {
        public const byte TagValue = 0x2E;
        public WriteMultipleValueOpeningItem()
            : base(new Tag(TagValue))
        {
        }
    }

    /// <summary>
    /// Represents the closing tagged item used by the service WritePropertyMultiple
    /// </summary>
    public class WriteMultipleValueClosingItem : OpeningClosingTaggedItem
    {
        public const byte TagValue = 0x2F;
        public WriteMultipleValueClosingItem()
            : base(new Tag(TagValue))
        {
        }
    }

    /// <summary>
    /// Represents the opening tagged item used by the service ReadProperty
    /// </summary>
    public class PropertyReadOpeningItem : OpeningClosingTaggedItem
    {
        public const byte TagValue = 0x1E;
        public static PropertyReadOpeningItem StaticInstance = new PropertyReadOpeningItem();

        private PropertyReadOpeningItem()
            : base(new Tag(TagValue))
        {
        }
    }

    /// <summary>
    /// Represents the closing tagged item used by the service ReadProperty
    /// </summary>
    public class PropertyReadClosingItem : OpeningClosingTaggedItem
    {
        public const byte TagValue = 0x1F;
        public static PropertyReadClosingItem StaticInstance = new PropertyReadClosingItem();

        private PropertyReadClosingItem()
            : base(new Tag(TagValue))
        {
        }
    }

    /// <summary>
    /// Represents the opening tagged item used by the service ReadPropertyMultiple
    /// </summary>
    public class ReadErrorOpeningItem : OpeningClosingTaggedItem
    {
        public const byte TagValue = 0x5E;
        public static ReadErrorOpeningItem StaticInstance = new ReadErrorOpeningItem();

        private ReadErrorOpeningItem()
            : base(new Tag(TagValue))
        {
        }
    }

    /// <summary>
    /// Represents the closing tagged item used by the service ReadPropertyMultiple
    /// </summary>
    public class ReadErrorClosingItem : OpeningClosingTaggedItem
    {
        public const byte TagValue = 0x5F;
        public static ReadErrorClosingItem StaticInstance = new ReadErrorClosingItem();

        private ReadErrorClosingItem()
            : base(new Tag(TagValue))
        {
        }
    }

    /// <summary>
    /// Represents the opening tagged item used by the service WriteProperty
    /// </summary>
    public class WriteErrorOpeningItem : OpeningClosingTaggedItem
    {
        public const byte TagValue = 0x0E;

        public WriteErrorOpeningItem()
            : base(new Tag(TagValue))
        {
        }
    }

    /// <summary>
    /// Represents the closing tagged item used by the service WriteProperty
    /// </summary>
    public class WriteErrorClosingItem : OpeningClosingTaggedItem
    {
        public const byte TagValue = 0x0F;

        public WriteErrorClosingItem()
            : base(new Tag(TagValue))
        {
        }
    }

    /// <summary>
    /// Represents the opening tagged item used by the service WritePropertyMultiple
    /// </summary>
    public class FirstFailedWriteAttemptOpeningItem : OpeningClosingTaggedItem
    {
        public const byte TagValue = 0x1E;
        public FirstFailedWriteAttemptOpeningItem()
            : base(new Tag(TagValue))
        {
        }
    }

    /// <summary>
    /// Represents the closing tagged item used by the service WritePropertyMultiple
    /// </summary>
    public class FirstFailedWriteAttemptClosingItem : OpeningClosingTaggedItem
    {
        public const byte TagValue = 0x1F;
        public FirstFailedWriteAttemptClosingItem()
            : base(new Tag(TagValue))
        {
        }
    }

}
