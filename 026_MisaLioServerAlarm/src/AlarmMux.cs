/*
 * Tracks requests sent to alarm servers and turns their outcomes into one response status. Each
 * AlarmMuxRequest holds its proxy, an id, a status code, a state byte and a ManualResetEvent that
 * waiters block on. ToResponseStatus maps the status code to an AlarmMuxResponseStatus.
 * AlarmStatusAggregator pairs a primary and a secondary request and picks one status for both.
 * AlarmNamePair stores a name with an alias that is left empty when the two match.
 */
using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using MisaLio.Common.Dto.Alarm;
using MisaLio.Server.ClientPool;
using MisaLio.Server.Diagnostics;
using System.Threading;

namespace MisaLio.Server.Alarm
{
    internal class AlarmStatusAggregator
    {
        public string ServerName;
        public AlarmMuxRequest PrimaryRequest;
        public AlarmMuxRequest SecondaryRequest;

        /// <summary>
        /// UnusualReply from either request wins, then FailedPregeneratedResponse from either;
        /// otherwise the primary's status is returned, so primary ResponseTimeout with secondary
        /// ResponseSuccess gives ResponseTimeout. Both requests must be set, or the calls throw
        /// NullReferenceException.
        /// </summary>
        public AlarmMuxResponseStatus ResolveStatus()
        {
            AlarmMuxResponseStatus primaryStatus = PrimaryRequest.ToResponseStatus();
            AlarmMuxResponseStatus secondaryStatus = SecondaryRequest.ToResponseStatus();

            if(AlarmMuxResponseStatus.UnusualReply == primaryStatus || AlarmMuxResponseStatus.UnusualReply == secondaryStatus){
                return AlarmMuxResponseStatus.UnusualReply;
            }

            if(AlarmMuxResponseStatus.FailedPregeneratedResponse == primaryStatus || AlarmMuxResponseStatus.FailedPregeneratedResponse == secondaryStatus){
                return AlarmMuxResponseStatus.FailedPregeneratedResponse;
            }

            return primaryStatus;
        }
    }

    internal class AlarmMuxRequest
    {
        public IAlarmServer AlarmServer;
        public ManualResetEvent CompletionEvent;
        public string ServerAddress;
        public byte[] Payload;
        public long RequestId;
        public byte State;
        public RequestStatusCodes StatusCode;

        public string Message;

        /// <summary>
        /// Starts Pending with an unsignaled event, so anyone waiting on CompletionEvent blocks
        /// until it is set.
        /// </summary>
        public AlarmMuxRequest(
            IAlarmServer proxy,
            string command,
            long sequence,
            string serverKey
        )
        {
            StatusCode = RequestStatusCodes.Pending;

            AlarmServer = proxy;
            ServerAddress = command;
            RequestId = sequence;
            CompletionEvent = new ManualResetEvent(false);
            State = 0;
            Message = serverKey;
        }

        /// <summary>
        /// Builds an already-decided request: the event starts signaled so waiters return at once,
        /// while the proxy and payload stay null and RequestId stays 0.
        /// </summary>
        public AlarmMuxRequest(RequestStatusCodes rejectReason, string serverKey)
        {
            StatusCode = rejectReason;

            CompletionEvent = new ManualResetEvent(true); // No need to wait for me
            State = 0;
            Message = serverKey;
        }

        /// <summary>
        /// A request still Pending yields UnusualReply only when State is 1, and
        /// FailedPregeneratedResponse for any other State. Unknown codes are traced as errors and
        /// fall through to FailedPregeneratedResponse.
        /// </summary>
        public AlarmMuxResponseStatus ToResponseStatus()
        {
            switch(StatusCode){
                case RequestStatusCodes.Pending:
                    if(1 == State){
                        return AlarmMuxResponseStatus.UnusualReply;
                    }
                    return AlarmMuxResponseStatus.FailedPregeneratedResponse;
                case RequestStatusCodes.CompletedSuccessfully:
                    return AlarmMuxResponseStatus.ResponseSuccess;
                case RequestStatusCodes.CompletedWithFaultyResponse:
                    return AlarmMuxResponseStatus.ResponseFail;
                case RequestStatusCodes.TimedOut:
                    return AlarmMuxResponseStatus.ResponseTimeout;
                case RequestStatusCodes.UnableToCreateProxy:
                case RequestStatusCodes.RejectedAsServerMarkedDown:
                    return AlarmMuxResponseStatus.ResponseRejected;
                default:
                    TraceUtil.Error(AlarmServerResource.AS_AlarmMux_translateResp_NoCase, StatusCode);
                    break;
            }

            return AlarmMuxResponseStatus.FailedPregeneratedResponse;
        }
    }

    internal class AlarmNamePair
    {
        public string Name;
        public string Alias;

        /// <summary>
        /// When the two values match ignoring case, as with "SrvA" and "srva", Alias becomes empty
        /// and a warning is traced. A null sid gives a null Alias, and a null id throws.
        /// </summary>
        public AlarmNamePair(string id, string sid)
        {
            Name = id;
            if(true == id.Equals(sid, StringComparison.OrdinalIgnoreCase)){
                Alias = string.Empty;
                TraceUtil.Warning(AlarmServerResource.AS_AlarmMux_ctor_ServerInfo_IdSIdSame, id);
            }else{
                Alias = sid;
            }
        }
    }
}
