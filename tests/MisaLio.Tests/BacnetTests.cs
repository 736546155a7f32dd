using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using MisaLio.Common;
using MisaLio.Server.DataSource;
using MisaLio.Server.DataSource.Bacnet;
using Xunit;

namespace MisaLio.Tests
{
    public class BacnetTests : IDisposable
    {
        readonly int _port = StandIn.FreePort(SocketType.Dgram), _devicePort = StandIn.FreePort(SocketType.Dgram);
        /// <summary>
        /// Filled by the ItemChanged handler on the source's thread and drained by the test thread,
        /// which is why a blocking collection is used.
        /// </summary>
        readonly BlockingCollection<ItemChangedEventArgs> _events = new BlockingCollection<ItemChangedEventArgs>();
        ILiveDataSource _source;

        // The live data server creates the source from its config section's type, as here; the device
        // stand-in announces itself to the source's port, where the source's Who-Is goes too.
        ILiveDataSource Open()
        {
            _source = (ILiveDataSource)Activator.CreateInstance("MisaLio.Server.DataSource.Bacnet",
                "MisaLio.Server.DataSource.Bacnet.BacnetIpLiveDataSource").Unwrap();
            _source.ItemChanged += (sender, e) => _events.Add(e);
            // Short timings keep the tests fast: Who-Is every 200 ms and updates every 100 ms. A
            // request still waits up to 5000 ms, and the read after the device is lost runs into
            // that limit.
            _source.Open(new BacnetIpLiveDataConfigurationElement
            {
                Name = "Bacnet", DeviceId = 1, IpPort = _port, BroadcastAddress = "127.0.0.1",
                UpdateRate = 100, RequestTimeout = 5000, KeepAliveTimeout = 1
            }, new BacnetIpLiveDataConfigurationSection { WhoIsInterval = 200 });
            return _source;
        }

        public void Dispose()
        {
            if (_source != null)
                _source.Close();
        }

        [Fact]
        public void PathNamesObjectPropertyAndIndex()
        {
            ApduObjectTypes type;
            uint instance;
            ApduProperties property;
            int index;
            // A path without brackets gives index -1, which means no array index.
            BacnetPathParser.ParsePath("BACnet AnalogOutput:3.PresentValue", out type, out instance, out property, out index);
            Assert.Equal(ApduObjectTypes.AnalogOutput, type);
            Assert.Equal(3u, instance);
            Assert.Equal(ApduProperties.PresentValue, property);
            Assert.Equal(-1, index);
            BacnetPathParser.ParsePath("BACnet MultiStateInput:12.PresentValue[2]", out type, out instance, out property, out index);
            Assert.Equal(2, index);
            // A type name that doesn't match an ApduObjectTypes name exactly throws instead of
            // returning defaults. So does a property the parser doesn't accept.
            Assert.Throws<BacnetConversionException>(() => BacnetPathParser.ParsePath("BACnet Analog-Output:3.PresentValue", out type, out instance, out property, out index));
            Assert.Throws<BacnetConversionException>(() => BacnetPathParser.ParsePath("BACnet AnalogOutput:3.Description", out type, out instance, out property, out index));
        }

        // A Who-Is's range limits come in as few bytes as their values need (here one and two).
        [Fact]
        public void WhoIsRangeLimitsOfAnyLength()
        {
            var apdu = new Apdu();
            apdu.DeserializeTaggedItems(ApduServices.WhoIs, new byte[] { 0x09, 0x05, 0x1A, 0x01, 0x00 }, 0, 5);
            Assert.Equal(5u, ((DeviceInstanceLowTaggedItem)apdu.TaggedItems[0]).DeviceId);
            Assert.Equal(256u, ((DeviceInstanceHighTaggedItem)apdu.TaggedItems[1]).DeviceId);
        }

        [Fact]
        public void WritesThenReadsBackFromTheDevice()
        {
            var source = Open();
            using (new StandIn("BacnetDevice", _port, _devicePort))
            {
                // Each write must come back with a null ErrorDescription and is then read back
                // with a separate request. This covers a double, a boolean and an unsigned value.
                Assert.Null(source.Write("BACnet AnalogOutput:3.PresentValue", new TypedValue(42.5)).ErrorDescription);
                Assert.Equal(42.5, source.Read("BACnet AnalogOutput:3.PresentValue", TypeCode.Double).Value.DoubleValue);
                Assert.Null(source.Write("BACnet BinaryValue:4.PresentValue", new TypedValue(true)).ErrorDescription);
                Assert.True(source.Read("BACnet BinaryValue:4.PresentValue", TypeCode.Boolean).Value.BoolValue);
                Assert.Null(source.Write("BACnet MultiStateOutput:5.PresentValue", new TypedValue(3u)).ErrorDescription);
                Assert.Equal(3u, source.Read("BACnet MultiStateOutput:5.PresentValue", TypeCode.UInt32).Value.UInt32Value);
                Assert.Equal(10.5, source.Read("BACnet AnalogInput:7.PresentValue", TypeCode.Double).Value.DoubleValue);
                // the device's errors come back as the answer's error
                Assert.Contains("WRITE_ACCESS_DENIED", source.Write("BACnet AnalogInput:7.PresentValue", new TypedValue(1.0)).ErrorDescription);
                Assert.Contains("PROPERTY_IS_NOT_AN_ARRAY", source.Read("BACnet AnalogInput:7.PresentValue[1]", TypeCode.Double).ErrorDescription);
            }
        }

        [Fact]
        public void SubscribedItemsTurnBadWhileTheDeviceIsLost()
        {
            var source = Open();
            var device = new StandIn("BacnetDevice", _port, _devicePort);
            try
            {
                Assert.True(source.Subscribe(Guid.NewGuid(), Guid.NewGuid(), "BACnet AnalogInput:5.PresentValue", TypeCode.Double));
                Assert.True(source.Subscribe(Guid.NewGuid(), Guid.NewGuid(), "BACnet BinaryOutput:1.PresentValue", TypeCode.Boolean));
                Assert.Equal(2, source.TotalSubscriptionItems);
                // The two first Good events may arrive in either order, so their values are summed
                // instead of matched one by one.
                Assert.Equal(7.5, StandIn.Next(_events, ItemStatusCode.Good).Value.ToDouble() + StandIn.Next(_events, ItemStatusCode.Good).Value.ToDouble());
                source.Write("BACnet BinaryOutput:1.PresentValue", new TypedValue(true));
                Assert.True(StandIn.Next(_events, ItemStatusCode.Good).Value.BoolValue);
                // Stopping the device must turn the subscribed items Bad with no value. A direct
                // read then fails once the request timeout has passed.
                device.Dispose();
                Assert.Null(StandIn.Next(_events, ItemStatusCode.Bad).Value);
                Assert.Contains("Timed out", source.Read("BACnet AnalogInput:5.PresentValue", TypeCode.Double).ErrorDescription);
                // A new device on the same ports must be found again by the source's Who-Is, which
                // brings the items back to Good.
                device = new StandIn("BacnetDevice", _port, _devicePort);
                Assert.NotNull(StandIn.Next(_events, ItemStatusCode.Good).Value);
            }
            finally
            {
                device.Dispose();
            }
        }
    }
}
