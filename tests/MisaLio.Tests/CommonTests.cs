/*
 * Checks the shared value types of MisaLio.Common: TypedValue's conversion modes and binary form,
 * and the text forms of SerializablePairList and SerializableGuidList.
 */
using System;
using System.Collections.Generic;
using MisaLio.Common;
using Xunit;

// The servers, devices and web apps that the tests start share two cores: one test at a time keeps their timing.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MisaLio.Tests
{
    public class CommonTests
    {
        [Fact]
        public void TypedValueConversionModes()
        {
            // Optimistic conversion drops the fraction (2.9 gives 2) and reads 0 as false.
            // StorageAware widens a short to Int32 but, like Strict, refuses an int as Double. Not
            // even Optimistic parses a string.
            Assert.Equal(2, new TypedValue(2.9, TypeCode.Int32, TypedValueConversion.Optimistic).Int32Value);
            Assert.False(new TypedValue(0, TypeCode.Boolean, TypedValueConversion.Optimistic).BoolValue);
            Assert.Equal(TypeCode.Int32, new TypedValue((short)7, TypeCode.Int32, TypedValueConversion.StorageAware).TypeCode);
            Assert.Throws<ArgumentException>(() => new TypedValue(7, TypeCode.Double, TypedValueConversion.StorageAware));
            Assert.Throws<ArgumentException>(() => new TypedValue(7, TypeCode.Double, TypedValueConversion.Strict));
            Assert.Throws<ArgumentException>(() => new TypedValue("7", TypeCode.Int32, TypedValueConversion.Optimistic));
            // FromString accepts group separators, so "1,234.5" becomes 1234.5. It throws
            // ArgumentException on text that isn't a number.
            Assert.Equal(1234.5, TypedValue.FromString(TypeCode.Double, "1,234.5").DoubleValue);
            Assert.Throws<ArgumentException>(() => TypedValue.FromString(TypeCode.Int32, "x"));
        }

        [Fact]
        public void TypedValueBinaryFormRoundTrips()
        {
            // Extreme values and each kind of value listed must keep their TypeCode and compare
            // equal with == after Serialize and Deserialize.
            foreach (var value in new[] { new TypedValue(-5), new TypedValue((byte)200), new TypedValue(1.5f),
                new TypedValue(long.MinValue), new TypedValue(ulong.MaxValue), new TypedValue("text"), new TypedValue(true) })
            {
                var copy = TypedValue.Deserialize(value.Serialize());
                Assert.Equal(value.TypeCode, copy.TypeCode);
                Assert.True(value == copy, value.ToString());
            }
        }

        [Fact]
        public void PairListEscapesDelimitersInValues()
        {
            var list = new SerializablePairList();
            list.Add(new KeyValuePair<string, string>("row", "a=b;c\\d"));
            list.Add(new KeyValuePair<string, string>("n", "1"));
            string text = list.Serialize();
            // Each '=', ';' and backslash inside a value gets a backslash in front of it, and each
            // pair ends with ';'.
            Assert.Equal("row=a\\=b\\;c\\\\d;n=1;", text);

            var copy = new SerializablePairList();
            copy.Deserialize(text);
            Assert.Equal(list, copy);
            // Deserialize rejects a repeated key, an unknown escape, and a last pair that has
            // neither '=' nor a closing ';'.
            Assert.Throws<ArgumentException>(() => copy.Deserialize("a=b;a=c;"));
            Assert.Throws<ArgumentException>(() => copy.Deserialize("a=b\\x"));
            Assert.Throws<ArgumentException>(() => copy.Deserialize("a=b;c"));
        }

        [Fact]
        public void GuidListRoundTrips()
        {
            var list = new SerializableGuidList { Guid.NewGuid(), Guid.NewGuid() };
            var copy = new SerializableGuidList();
            copy.Deserialize(list.Serialize());
            Assert.Equal(list, copy);
        }
    }
}
