/*
 * Reads and writes the fixed four-octet link-control prefix of a packet: one type octet, one
 * function octet and a total length with the high byte first.
 */
using System;

namespace MisaLio.Server.DataSource.Bacnet
{
    public class Bvlc
    {
        public BvlcTypes Type;
        public BvlcFunctions Function;
        public UInt16 BvlcLength;

        public static int GetLength()
        {
            return 4;
        }

        /// <summary>
        /// Reads indices 0 to 3 whatever offset is, so offset only enters the bounds check, and
        /// returns 4. Example: the length octets 0x00 0x18 give 24, and a totalLength below 24
        /// throws.
        /// </summary>
        public int Read(byte[] dataBytes, int offset, int totalLength)
        {
            var count = offset + 4;

            // The loop body runs at most once, because it either returns or the loop is left to
            // throw.
            while (count <= totalLength)
            {
                // Return the array as a BVLC object
                Type = (BvlcTypes)dataBytes[0];
                Function = (BvlcFunctions)dataBytes[1];
                BvlcLength = (ushort)((dataBytes[2] << 8) + dataBytes[3]);

                if (BvlcLength > totalLength)
                    throw new BacnetPacketException(String.Format("The entire message of {2} bytes is incomplete at {0} of {1}", offset, totalLength, BvlcLength));
                return 4;
            }
            throw new BacnetPacketException(String.Format("Invalid bacnet packet at {0} of {1}", offset, totalLength));
        }

        /// <summary>
        /// Fills indices 0 to 3 and returns 4; BvlcLength must already hold the full packet length.
        /// </summary>
        public int Write(byte[] dataBytes, int offset, int totalLength)
        {
            var count = offset + 1 + 1 + 2;

            while (count <= totalLength)
            {
                dataBytes[0] = (byte)Type;
                dataBytes[1] = (byte)Function;
                dataBytes[2] = (byte)((BvlcLength >> 8) & 0xFF);
                dataBytes[3] = (byte)(BvlcLength & 0xFF);
                return 4;
            }
            throw new BacnetPacketException(String.Format("Invalid bacnet packet at {0} of {1}", offset, totalLength));
        }
    }
}
