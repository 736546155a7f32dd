using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using MisaLio.Common;
using MisaLio.Server.DataSource;
using MisaLio.Server.DataSource.Modbus;
using Xunit;

namespace MisaLio.Tests
{
    public class ModbusTests : IDisposable
    {
        /// <summary>
        /// Both the StandIn device and the source's configuration use this port, which is how the
        /// two meet.
        /// </summary>
        readonly int _port = StandIn.FreePort(SocketType.Stream);
        /// <summary>
        /// The source's event handler adds to this queue and the test thread takes from it, so a
        /// test can block until an event arrives.
        /// </summary>
        readonly BlockingCollection<ItemChangedEventArgs> _events = new BlockingCollection<ItemChangedEventArgs>();
        /// <summary>
        /// This stays null when a test never calls Open; Dispose checks for that.
        /// </summary>
        ILiveDataSource _source;

        // The live data server creates the source from its config section's type, as here.
        ILiveDataSource Open()
        {
            // CreateInstance(assembly, type) returns an ObjectHandle, and Unwrap yields the
            // instance, which is then cast to the interface.
            _source = (ILiveDataSource)Activator.CreateInstance("MisaLio.Server.DataSource.Modbus",
                "MisaLio.Server.DataSource.Modbus.ModbusTcpLiveDataSource").Unwrap();
            // The handler is attached before Open, so events the source raises from Open onward
            // reach the queue.
            _source.ItemChanged += (sender, e) => _events.Add(e);
            // The update failure timeout (500) is shorter than the read and write ones (3000).
            // That keeps the dead-device and restart tests from waiting long for status changes.
            _source.Open(new ModbusTcpLiveDataConfigurationElement
            {
                Name = "Modbus", IpAddress = "127.0.0.1", IpPort = _port, UpdateRate = 100,
                ReadFailureTimeout = 3000, WriteFailureTimeout = 3000, UpdateFailureTimeout = 500
            }, null);
            return _source;
        }

        /// <summary>
        /// The tests use the result as the next queued event that carries the given status.
        /// </summary>
        ItemChangedEventArgs Next(ItemStatusCode status)
        {
            return StandIn.Next(_events, status);
        }

        public void Dispose()
        {
            if (_source != null)
                _source.Close();
        }

        [Fact]
        public void PathNamesRegisterTypeAndAddress()
        {
            ModbusRegisterTypes type;
            ushort address;
            // A path is a register type name followed by an address in brackets. Here the type is
            // AnalogOutputHoldingRegister and the address is 12.
            ModbusPathParser.ParsePath("AnalogOutputHoldingRegister[12]", out type, out address);
            Assert.Equal(ModbusRegisterTypes.AnalogOutputHoldingRegister, type);
            Assert.Equal(12, address);
            // Three kinds of path are rejected: a name that is not a register type, an address
            // beyond ushort's 65535, and a path with no bracketed address.
            Assert.Throws<ModbusConversionException>(() => ModbusPathParser.ParsePath("HoldingRegister[12]", out type, out address));
            Assert.Throws<ModbusConversionException>(() => ModbusPathParser.ParsePath("DiscreteOutputCoil[70000]", out type, out address));
            Assert.Throws<ModbusConversionException>(() => ModbusPathParser.ParsePath("DiscreteOutputCoil", out type, out address));
        }

        [Fact]
        public void WritesThenReadsBackFromTheDevice()
        {
            using (new StandIn("ModbusDevice", _port))
            {
                var source = Open();
                // A null ErrorDescription means the write succeeded. The short is read back as
                // Int16 and compared through Int32Value.
                Assert.Null(source.Write("AnalogOutputHoldingRegister[10]", new TypedValue((short)-1234)).ErrorDescription);
                Assert.Equal(-1234, source.Read("AnalogOutputHoldingRegister[10]", TypeCode.Int16).Value.Int32Value);
                Assert.Null(source.Write("AnalogOutputHoldingRegister[20]", new TypedValue(2.5f)).ErrorDescription);
                // Comparing 2.5 exactly is sound because 2.5 is exactly representable as a float
                // and as a double.
                Assert.Equal(2.5, source.Read("AnalogOutputHoldingRegister[20]", TypeCode.Single).Value.DoubleValue);
                Assert.Null(source.Write("DiscreteOutputCoil[3]", new TypedValue(true)).ErrorDescription);
                Assert.True(source.Read("DiscreteOutputCoil[3]", TypeCode.Boolean).Value.BoolValue);
                Assert.Equal(7u, source.Read("AnalogInputRegister[7]", TypeCode.UInt16).Value.UInt32Value);
                // the device answers a read past its last register with an exception
                Assert.NotNull(source.Read("AnalogOutputHoldingRegister[65535]", TypeCode.Int32).ErrorDescription);
            }
        }

        [Fact]
        public void SubscribedItemsFollowTheDeviceAcrossARestart()
        {
            // The device is created outside the try and reassigned after the restart, so finally
            // disposes whichever device is current.
            var device = new StandIn("ModbusDevice", _port);
            try
            {
                var source = Open();
                Guid item5 = Guid.NewGuid(), item6 = Guid.NewGuid();
                Assert.True(source.Subscribe(Guid.NewGuid(), item5, "AnalogInputRegister[5]", TypeCode.UInt16));
                Assert.True(source.Subscribe(Guid.NewGuid(), item6, "AnalogInputRegister[6]", TypeCode.UInt16));
                Assert.Equal(2, source.TotalSubscriptionItems);
                // the first poll reply may come before or after an item's first event, and an item may send Good twice
                var values = new Dictionary<Guid, uint>();
                // Items may report Good more than once, so values are keyed by item id and
                // overwritten. The loop ends once both ids have a value.
                while (values.Count < 2)
                {
                    var e = Next(ItemStatusCode.Good);
                    values[e.ItemId] = e.Value.UInt32Value;
                }
                Assert.Equal(5u, values[item5]);
                Assert.Equal(6u, values[item6]);
                device.Dispose();
                // Once the device stops, the items fall back to LastKnownData with no value.
                Assert.Null(Next(ItemStatusCode.LastKnownData).Value);
                // Restarting on the same port lets the still-open source reconnect. Either
                // register may be the first to report Good.
                device = new StandIn("ModbusDevice", _port);
                Assert.StartsWith("AnalogInputRegister[", Next(ItemStatusCode.Good).ItemPath);
            }
            finally
            {
                device.Dispose();
            }
        }

        [Fact]
        public void DeadDeviceGivesNoValue()
        {
            // No device is started, so nothing listens on the port.
            var source = Open();
            // A path whose type name is not a register type makes Subscribe return false.
            Assert.False(source.Subscribe(Guid.NewGuid(), Guid.NewGuid(), "Register[5]", TypeCode.UInt16));
            source.Subscribe(Guid.NewGuid(), Guid.NewGuid(), "AnalogInputRegister[5]", TypeCode.UInt16);
            // the first event is the new item's or, when the connection fails first, the reset's
            ItemChangedEventArgs first;
            // The wait is 10000 ms. A null value with a non-Good status is accepted from either
            // the item's own event or the connection reset.
            Assert.True(_events.TryTake(out first, 10000));
            Assert.Null(first.Value);
            Assert.NotEqual(ItemStatusCode.Good, first.ItemStatus);
            // A direct read against the absent device fails with a timeout description.
            Assert.Contains("Timed out", source.Read("AnalogInputRegister[5]", TypeCode.UInt16).ErrorDescription);
        }
    }
}
