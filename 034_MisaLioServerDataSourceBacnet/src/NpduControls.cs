using System;

namespace MisaLio.Server.DataSource.Bacnet
{
    /// <summary>
    /// Bits of the NPDU control octet.
    /// </summary>
    [Flags]
    public enum NpduControls : byte
    {
        PriorityNormalMessage = 0x00, ExpectingReply = 0x04, SourceSpecifier = 0x08, DestinationSpecifier = 0x20, NetworkLayerMessage = 0x80
    }
}
