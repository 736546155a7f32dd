/*
 * Stand-in for a Modbus TCP device (a PLC or gateway), for the Modbus data source to talk to.
 * It keeps 65536 coils, discrete inputs, input registers and holding registers in memory and
 * serves Modbus TCP on 127.0.0.1 (port 5020 unless given as the first argument): function codes
 * 01/02/03/04 read them, 05/06/16 write coils and holding registers, anything else or an address
 * out of range is answered with an exception reply. The MBAP header's transaction and unit id are
 * echoed; all unit ids share the same tables. Inputs start at a value derived from their address.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MisaLio.Stubs.ModbusDevice
{
    static class Program
    {
        static readonly bool[] Coils = new bool[65536], DiscreteInputs = new bool[65536];
        static readonly ushort[] HoldingRegisters = new ushort[65536], InputRegisters = new ushort[65536];

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5020;
            for (int i = 0; i < 65536; i++)
            {
                InputRegisters[i] = (ushort)i;
                DiscreteInputs[i] = i % 2 == 1;
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Modbus TCP device stand-in listening on 127.0.0.1:{0}", port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var header = new byte[7];
                while (ReadFully(stream, header, 7))
                {
                    // The MBAP length field is read as sent, up to 65535. The Modbus TCP
                    // specification caps a frame at 260 bytes, so this stub accepts frames far
                    // longer than a conforming device would.
                    var pdu = new byte[Math.Max(((header[4] << 8) | header[5]) - 1, 0)];
                    if (!ReadFully(stream, pdu, pdu.Length))
                        break;
                    byte[] reply = Process(pdu);
                    var packet = new byte[7 + reply.Length];
                    Buffer.BlockCopy(header, 0, packet, 0, 4);
                    packet[4] = (byte)((reply.Length + 1) >> 8);
                    packet[5] = (byte)(reply.Length + 1);
                    packet[6] = header[6];
                    Buffer.BlockCopy(reply, 0, packet, 7, reply.Length);
                    stream.Write(packet, 0, packet.Length);
                }
            }
        }

        static bool ReadFully(NetworkStream stream, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) <= 0)
                    return false;
            return true;
        }

        static byte[] Process(byte[] pdu)
        {
            if (pdu.Length < 5)
                return Exception(pdu.Length > 0 ? pdu[0] : (byte)0, 3);
            byte function = pdu[0];
            int address = (pdu[1] << 8) | pdu[2], value = (pdu[3] << 8) | pdu[4];
            lock (Coils)
            {
                switch (function)
                {
                    case 1:
                    case 2:
                        return ReadBits(function, function == 1 ? Coils : DiscreteInputs, address, value);
                    case 3:
                    case 4:
                        return ReadRegisters(function, function == 3 ? HoldingRegisters : InputRegisters, address, value);
                    case 5:
                        if (value != 0xFF00 && value != 0)
                            return Exception(function, 3);
                        Coils[address] = value == 0xFF00;
                        return pdu;
                    case 6:
                        HoldingRegisters[address] = (ushort)value;
                        return pdu;
                    case 16:
                        if (value < 1 || value > 123 || pdu.Length < 6 + 2 * value || pdu[5] != 2 * value)
                            return Exception(function, 3);
                        if (address + value > 65536)
                            return Exception(function, 2);
                        for (int i = 0; i < value; i++)
                            HoldingRegisters[address + i] = (ushort)((pdu[6 + 2 * i] << 8) | pdu[7 + 2 * i]);
                        return new byte[] { function, pdu[1], pdu[2], pdu[3], pdu[4] };
                    default:
                        return Exception(function, 1);
                }
            }
        }

        static byte[] ReadBits(byte function, bool[] table, int address, int count)
        {
            if (count < 1 || count > 2000)
                return Exception(function, 3);
            if (address + count > 65536)
                return Exception(function, 2);
            var reply = new byte[2 + (count + 7) / 8];
            reply[0] = function;
            reply[1] = (byte)(reply.Length - 2);
            for (int i = 0; i < count; i++)
                if (table[address + i])
                    reply[2 + i / 8] |= (byte)(1 << (i % 8));
            return reply;
        }

        static byte[] ReadRegisters(byte function, ushort[] table, int address, int count)
        {
            if (count < 1 || count > 125)
                return Exception(function, 3);
            if (address + count > 65536)
                return Exception(function, 2);
            var reply = new byte[2 + 2 * count];
            reply[0] = function;
            reply[1] = (byte)(2 * count);
            for (int i = 0; i < count; i++)
            {
                reply[2 + 2 * i] = (byte)(table[address + i] >> 8);
                reply[3 + 2 * i] = (byte)table[address + i];
            }
            return reply;
        }

        static byte[] Exception(byte function, byte code)
        {
            return new byte[] { (byte)(function | 0x80), code };
        }
    }
}
