/*
 * Stand-in for BACnet/IP devices, for the BACnet data source to talk to. Each device listens on its own
 * UDP port on 127.0.0.1 and keeps objects 0-99 of the types analog, binary and multi-state input, output
 * and value in memory, each with a present value (REAL, ENUMERATED 0/1, UNSIGNED from 1). It answers
 * Who-Is with I-Am, ReadProperty and WriteProperty of Present_Value (writes to inputs are denied), other
 * properties, objects or services with an error or reject. As the data source sends its Who-Is only to
 * its own port, each device also announces itself with an I-Am to the data source's port every second.
 * Arguments: the data source's port (47810), then one port per device, device instance 1, 2, ...
 * (47808 47809). Inputs start at a value taken from their instance number.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MisaLio.Stubs.BacnetDevice
{
    class Device
    {
        const int PresentValue = 85;
        static readonly int[] ObjectTypes = { 0, 1, 2, 3, 4, 5, 13, 14, 19 };
        readonly uint _instance;
        readonly UdpClient _socket;
        readonly Dictionary<uint, double> _presentValues = new Dictionary<uint, double>();

        static void Main(string[] args)
        {
            int driverPort = args.Length > 0 ? int.Parse(args[0]) : 47810;
            var ports = new List<int>();
            for (int i = 1; i < args.Length; i++)
                ports.Add(int.Parse(args[i]));
            if (ports.Count == 0)
                ports.AddRange(new[] { 47808, 47809 });
            var devices = new List<Device>();
            for (int i = 0; i < ports.Count; i++)
            {
                devices.Add(new Device((uint)(i + 1), ports[i]));
                Console.Write("BACnet device {0} on 127.0.0.1:{1}; ", i + 1, ports[i]);
            }
            Console.WriteLine("I-Am to port {0}", driverPort);
            var driver = new IPEndPoint(IPAddress.Loopback, driverPort);
            while (true)
            {
                foreach (var device in devices)
                    device.SendIAm(driver);
                Thread.Sleep(1000);
            }
        }

        Device(uint instance, int port)
        {
            _instance = instance;
            _socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            foreach (int type in ObjectTypes)
                for (uint i = 0; i < 100; i++)
                    _presentValues[ObjectId(type, i)] = type == 0 ? i * 1.5 : type == 3 ? i % 2 : type == 13 ? i % 3 + 1 : type >= 13 ? 1 : 0;
            new Thread(Serve) { IsBackground = true }.Start();
        }

        static uint ObjectId(int type, uint instance)
        {
            return ((uint)type << 22) | instance;
        }

        void Serve()
        {
            while (true)
            {
                var sender = new IPEndPoint(IPAddress.Any, 0);
                byte[] packet = _socket.Receive(ref sender);
                try
                {
                    byte[] reply = Process(packet, sender);
                    if (reply != null)
                        Send(reply, 0x0A, sender);
                }
                catch (IndexOutOfRangeException)
                {
                    // too short to be a request: ignored
                }
            }
        }

        void Send(byte[] apdu, byte bvlcFunction, IPEndPoint to)
        {
            var packet = new byte[6 + apdu.Length];
            packet[0] = 0x81;
            packet[1] = bvlcFunction;
            packet[2] = (byte)(packet.Length >> 8);
            packet[3] = (byte)packet.Length;
            packet[4] = 1; // NPDU version, no routing information
            Buffer.BlockCopy(apdu, 0, packet, 6, apdu.Length);
            lock (_socket)
                _socket.Send(packet, packet.Length, to);
        }

        void SendIAm(IPEndPoint to)
        {
            uint id = ObjectId(8, _instance);
            Send(new byte[] { 0x10, 0x00, 0xC4, (byte)(id >> 24), (byte)(id >> 16), (byte)(id >> 8), (byte)id,
                0x22, 0x05, 0xC4, 0x91, 0x03, 0x21, 0x00 }, 0x0B, to);
        }

        // Returns the APDU to answer with, or null
        byte[] Process(byte[] p, IPEndPoint sender)
        {
            if (p[0] != 0x81 || (p[1] != 0x0A && p[1] != 0x0B))
                return null;
            int i = 4, control = p[5];
            i += 2;
            if ((control & 0x20) != 0)
                i += 3 + p[i + 2];
            if ((control & 0x08) != 0)
                i += 3 + p[i + 2];
            if ((control & 0x20) != 0)
                i++;
            if ((control & 0x80) != 0)
                return null;
            int type = p[i] >> 4;
            if (type == 1 && p[i + 1] == 8)
            {
                uint low = 0, high = 4194303;
                if (i + 2 < p.Length)
                {
                    int at = i + 2;
                    low = Unsigned(p, ref at);
                    high = Unsigned(p, ref at);
                }
                if (low <= _instance && _instance <= high)
                    SendIAm(sender);
                return null;
            }
            if (type != 0)
                return null;
            byte invokeId = p[i + 2], service = p[i + 3];
            if (service != 12 && service != 15)
                return new byte[] { 0x60, invokeId, 9 }; // reject: unrecognized service
            int at2 = i + 4;
            if (p[at2++] != 0x0C)
                return Error(invokeId, service, 5, 16); // services, missing required parameter
            uint objectId = (uint)(p[at2] << 24 | p[at2 + 1] << 16 | p[at2 + 2] << 8 | p[at2 + 3]);
            at2 += 4;
            uint property = Unsigned(p, ref at2);
            int objectType = (int)(objectId >> 22);
            if (at2 < p.Length && p[at2] >> 4 == 2 && (p[at2] & 0x08) != 0)
                return Error(invokeId, service, 2, 50); // property is not an array
            lock (_presentValues)
            {
                if (!_presentValues.ContainsKey(objectId))
                    return Error(invokeId, service, 1, 31); // unknown object
                if (property != PresentValue)
                    return Error(invokeId, service, 2, 32); // unknown property
                if (service == 12)
                    return ReadAck(invokeId, objectId, objectType, _presentValues[objectId]);
                if (objectType == 0 || objectType == 3 || objectType == 13)
                    return Error(invokeId, service, 2, 40); // write access denied
                if (p[at2++] != 0x3E)
                    return Error(invokeId, service, 5, 16);
                int tag = p[at2] >> 4, expected = objectType <= 2 ? 4 : objectType <= 5 ? 9 : 2;
                if (tag != expected)
                    return Error(invokeId, service, 2, 9); // invalid data type
                double value;
                if (tag == 4)
                {
                    byte[] bytes = { p[at2 + 1], p[at2 + 2], p[at2 + 3], p[at2 + 4] };
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(bytes);
                    value = BitConverter.ToSingle(bytes, 0);
                }
                else
                    value = Unsigned(p, ref at2);
                if ((tag == 9 && value > 1) || (tag == 2 && value < 1))
                    return Error(invokeId, service, 2, 37); // value out of range
                _presentValues[objectId] = value;
                return new byte[] { 0x20, invokeId, service };
            }
        }

        // Reads a tag with a length of 1 to 4 and the unsigned number that follows
        static uint Unsigned(byte[] p, ref int at)
        {
            int length = p[at++] & 7;
            uint value = 0;
            for (int j = 0; j < length; j++)
                value = value << 8 | p[at++];
            return value;
        }

        static byte[] ReadAck(byte invokeId, uint objectId, int objectType, double value)
        {
            var ack = new List<byte> { 0x30, invokeId, 12, 0x0C, (byte)(objectId >> 24), (byte)(objectId >> 16), (byte)(objectId >> 8), (byte)objectId, 0x19, PresentValue, 0x3E };
            if (objectType <= 2)
            {
                byte[] bytes = BitConverter.GetBytes((float)value);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);
                ack.Add(0x44);
                ack.AddRange(bytes);
            }
            else
            {
                uint number = (uint)value;
                int length = number > 0xFFFFFF ? 4 : number > 0xFFFF ? 3 : number > 0xFF ? 2 : 1;
                ack.Add((byte)((objectType <= 5 ? 0x90 : 0x20) | length));
                for (int j = length - 1; j >= 0; j--)
                    ack.Add((byte)(number >> 8 * j));
            }
            ack.Add(0x3F);
            return ack.ToArray();
        }

        static byte[] Error(byte invokeId, byte service, byte errorClass, byte errorCode)
        {
            return new byte[] { 0x50, invokeId, service, 0x91, errorClass, 0x91, errorCode };
        }
    }
}
