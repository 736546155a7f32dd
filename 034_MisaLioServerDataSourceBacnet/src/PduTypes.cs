/*
 * PDU type numbers 0 to 7 in declaration order, with Unknown at 0xFF.
 */
namespace MisaLio.Server.DataSource.Bacnet
{
    public enum PduTypes : byte
    {
        ConfirmedRequest = 0x00, UnconfirmedRequest, SimpleAck, ComplexAck, SegmentAck, Error, Reject, Abort, Unknown = 0xFF, UnconfirmedServiceRequest = UnconfirmedRequest, Unconfirmed = UnconfirmedRequest
    }
}
