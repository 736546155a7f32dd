/*
 * MS/TP frame types, numbered consecutively from Token at 0 to 7.
 */
namespace MisaLio.Server.DataSource.Bacnet
{
    public enum MstpFrameTypes : byte
    {
        Token = 0x00, PollForMaster, ReplyToPollMaster, TestRequest, TestResponse, DataExpectingReply, DataNotExpectingReply, ReplyPostponed
    }
}
