/*
 * PDU header masks, each a distinct single bit, so they can be combined with OR.
 */
namespace MisaLio.Server.DataSource.Bacnet
{
    public enum PduFlags : byte
    {
        SegmentedRequest = 0x08, MoreSegmentsToFollow = 0x04, SegmentedResponseAccepted = 0x02
    }
}
