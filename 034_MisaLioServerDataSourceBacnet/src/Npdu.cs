/*
 * Encodes and decodes the network layer header that comes before the APDU. The control octet
 * drives the layout: its destination and source bits decide which address blocks GetLength counts
 * and which blocks the writer and reader handle. Both walk the same order: version, control,
 * destination, source, then hop count. Callers size the buffer with GetLength before writing, and
 * after reading they use the returned count to find where the APDU starts.
 */
using System;

namespace MisaLio.Server.DataSource.Bacnet
{
    /// <summary>
    /// Network layer header: version, control octet, destination and source network addresses and hop count.
    /// </summary>
    public class Npdu
    {
        public NpduVersions Version;
        public NpduControls Control;
        public ushort Dnet;
        public byte Dlen;
        public byte[] Dadr;
        public ushort Snet;
        public byte Slen;
        public byte[] Sadr;
        public byte HopCount;

        public Npdu()
        {
        }

        public Npdu(NpduVersions version, NpduControls control)
        {
            Version = version;
            Control = control;
        }

        public bool DestinationPresent
        {
            get { return (Control & NpduControls.DestinationSpecifier) != 0; }
            // Setting or clearing the bit changes what GetLength counts and whether the
            // destination address and hop count are written.
            set { Control = value ? Control | NpduControls.DestinationSpecifier : Control & ~NpduControls.DestinationSpecifier; }
        }

        public bool SourcePresent
        {
            get { return (Control & NpduControls.SourceSpecifier) != 0; }
        }

        /// <summary>
        /// False for a network layer message, which carries no application data.
        /// </summary>
        public bool ContainsApdu
        {
            get { return (Control & NpduControls.NetworkLayerMessage) == 0; }
        }

        public int GetLength()
        {
            // Version and control take 2 octets. The destination block is 2 network, 1 length,
            // Dlen address and 1 hop count octets, and the source block has no hop count. A
            // destination with Dlen 0 and no source gives 2 + 4 + 0 = 6.
            return 2 + (DestinationPresent ? 4 + Dlen : 0) + (SourcePresent ? 3 + Slen : 0);
        }

        public int WriteHeaderAndAddressData(byte[] dataBytes, int offset, int totalLength)
        {
            if (offset + GetLength() > totalLength)
                throw new BacnetPacketException(String.Format("Invalid bacnet packet at {0} of {1}", offset, totalLength));
            int i = offset;
            dataBytes[i++] = (byte)Version;
            dataBytes[i++] = (byte)Control;
            if (DestinationPresent)
                i = WriteAddress(dataBytes, i, Dnet, Dlen, Dadr);
            if (SourcePresent)
                i = WriteAddress(dataBytes, i, Snet, Slen, Sadr);
            // The hop count follows both address blocks, so it is written after the source block,
            // not with the destination.
            if (DestinationPresent)
                dataBytes[i++] = HopCount;
            return i - offset;
        }

        private static int WriteAddress(byte[] dataBytes, int i, ushort network, byte length, byte[] address)
        {
            dataBytes[i++] = (byte)(network >> 8);
            dataBytes[i++] = (byte)network;
            dataBytes[i++] = length;
            for (int j = 0; j < length; j++)
                dataBytes[i++] = address[j];
            return i;
        }

        public int ReadHeaderAndAddressData(byte[] dataBytes, int offset, int totalLength)
        {
            int i = offset;
            // Every octet goes through Next, which throws once a read would pass totalLength, so a
            // truncated header fails instead of indexing past the data.
            byte Next()
            {
                if (i >= totalLength)
                    throw new BacnetPacketException(String.Format("Invalid NPDU at {0} of {1}", offset, totalLength));
                return dataBytes[i++];
            }
            byte[] Address(out ushort network, out byte length)
            {
                network = (ushort)(Next() << 8);
                network += Next();
                length = Next();
                byte[] address = new byte[length];
                for (int j = 0; j < length; j++)
                    address[j] = Next();
                return address;
            }
            Version = (NpduVersions)Next();
            Control = (NpduControls)Next();
            if (DestinationPresent)
                Dadr = Address(out Dnet, out Dlen);
            if (SourcePresent)
                Sadr = Address(out Snet, out Slen);
            if (DestinationPresent)
                HopCount = Next();
            // A network layer message has a message type octet after the header, and it is
            // consumed and included in the returned count.
            if (!ContainsApdu)
                Next(); // network layer message type
            return i - offset;
        }
    }
}
