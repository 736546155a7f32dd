/*
 * Merges the outcomes of two pending requests kept under one key into a single mux status.
 */
using MisaLio.Common.Dto.LiveData;
using MisaLio.Server.ClientPool;

namespace MisaLio.Server.LiveData
{
    class ResponseStatusPair
    {
        public string Key;
        public PendingRequest First;
        public PendingRequest Second;

        public LiveDataMuxResponseStatus Combine()
        {
            LiveDataMuxResponseStatus status1 = First.ToMuxStatus();
            LiveDataMuxResponseStatus status2 = Second.ToMuxStatus();
            // Out of time on either side wins, then success on either side; when both fail,
            // First's status is returned, e.g. ConnectFailure with PoolFailure gives
            // CannotConnect.
            if ((status1 == LiveDataMuxResponseStatus.ResponseOutOfTime) || (status2 == LiveDataMuxResponseStatus.ResponseOutOfTime))
            {
                return LiveDataMuxResponseStatus.ResponseOutOfTime;
            }
            if ((status1 == LiveDataMuxResponseStatus.Success) || (status2 == LiveDataMuxResponseStatus.Success))
            {
                return LiveDataMuxResponseStatus.Success;
            }
            return status1;
        }
    }
}
