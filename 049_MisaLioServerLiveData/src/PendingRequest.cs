/*
 * Tracks one request sent to a live data server: the server, the request and response bytes, an
 * attempt count, a status and an event that signals completion. ToMuxStatus turns that status into
 * the mux response status reported for the request.
 */
using System.Threading;

using MisaLio.Common.Dto.LiveData;
using MisaLio.Server.ClientPool;

namespace MisaLio.Server.LiveData
{
    class PendingRequest
    {
        public ILiveDataServer Server;
        public ManualResetEvent CompletionEvent;
        public byte[] RequestBytes;
        public byte[] ResponseBytes;
        public long RequestId;
        public byte Attempts;
        public RequestStatusCodes Status;
        public string Message;


        /// <summary>
        /// The event starts unset, so waiters block until it is set; RequestId takes the end time
        /// and Message takes the host name.
        /// </summary>
        public PendingRequest(ILiveDataServer server, byte[] data, long endTime, string lds_host_name)
        {
            Status = RequestStatusCodes.Undefined;
            this.Server = server;
            RequestBytes = data;
            RequestId = endTime;
            CompletionEvent = new ManualResetEvent(false);
            Attempts = 0;
            Message = lds_host_name;
        }

        /// <summary>
        /// Builds a request that is already finished with the given status: its event starts set,
        /// so waits return at once, and Server and both byte fields stay null.
        /// </summary>
        public PendingRequest(RequestStatusCodes requestStatus, string lds_host_name)
        {
            this.Status = requestStatus;
            CompletionEvent = new ManualResetEvent(true);
            Attempts = 0;
            Message = lds_host_name;
        }

        public LiveDataMuxResponseStatus ToMuxStatus()
        {
            switch (Status)
            {
                case RequestStatusCodes.ConnectFailure:
                    return LiveDataMuxResponseStatus.CannotConnect;

                case RequestStatusCodes.EndpointError:
                    return LiveDataMuxResponseStatus.EndpointError;

                case RequestStatusCodes.PoolFailure:
                    return LiveDataMuxResponseStatus.PoolFailure;

                case RequestStatusCodes.ResponseFailure:
                    return LiveDataMuxResponseStatus.ResponseFailure;

                // With no status set, exactly one attempt means out of time; any other attempt
                // count, zero included, counts as success.
                case RequestStatusCodes.Undefined:
                    if (Attempts == 1)
                    {
                        return LiveDataMuxResponseStatus.ResponseOutOfTime;
                    }
                    return LiveDataMuxResponseStatus.Success;
            }
            // Statuses not listed above are logged as errors but still reported as Success.
            Diagnostics.TraceUtil.Error(global::ResourceStrings.LookupResource(22159), Status);
            return LiveDataMuxResponseStatus.Success;
        }
    }
}
