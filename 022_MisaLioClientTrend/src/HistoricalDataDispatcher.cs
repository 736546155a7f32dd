/*
 * Requests historical trend observations for a set of pens from a SOAP history-reader service and
 * hands the results back as events on a UI dispatcher. Callers set Dispatcher, call
 * InitializeWebService and InitializePens, subscribe to DataReceived or UpdatesReceived, then call
 * GetData or GetUpdates. Each request builds a TrendDataEventArgs and passes it as the
 * asynchronous call's user state. The matching completion handler recovers it, fills in
 * observations or an error message and raises the event through Dispatcher.BeginInvoke. The pen
 * list is kept as one semicolon-terminated string that both kinds of request share.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using MisaLio.Client.Data.HistoryReaderSoapWebService;
using MisaLio.Common.Dto.History;
using System.Collections.Generic;
using System.ServiceModel;
using System.Text;

namespace MisaLio.Client.Trend
{
    public class HistoricalDataDispatcher : ITrendDataProvider
    {
        /// <summary>
        /// Endpoint configuration name given to the generated SOAP client; when remoteAddress is
        /// non-empty it is paired with that address.
        /// </summary>
        private const string HistoryReaderSvcName = "historyReaderWebService";
        private const int ServiceContractOperationTimeoutSeconds = 30;

        /// <summary>
        /// Stays null in design mode or when there is no root visual, and GetData and GetUpdates
        /// then send no request and raise no event.
        /// </summary>
        private ServiceSoapClient _webService;
        /// <summary>
        /// Null until InitializePens runs, which GetData and GetUpdates check; an empty string
        /// means the pen list was empty, and requests then answer at once with no observations.
        /// </summary>
        private string _pensString;

        #region Events

        public event DataEventHandler DataReceived;
        public event DataEventHandler UpdatesReceived;

        #endregion

        /// <summary>
        /// Every event is raised through this dispatcher so subscribers run on its thread;
        /// InitializePens refuses to run until it is set, and the failure path of
        /// InitializeWebService also posts through it.
        /// </summary>
        public System.Windows.Threading.Dispatcher Dispatcher { set; private get; }

        public void InitializeWebService(string remoteAddress)
        {
            if (Application.Current.RootVisual == null || DesignerProperties.GetIsInDesignMode(Application.Current.RootVisual))
            {
                _webService = null;
                return;
            }
            // Once a client exists, later calls return immediately, so a different remoteAddress
            // passed afterwards has no effect.
            if (_webService != null)
            {
                return;
            }
            try
            {
                if (string.IsNullOrEmpty(remoteAddress))
                {
                    _webService = new ServiceSoapClient(HistoryReaderSvcName);
                }
                else
                {
                    _webService = new ServiceSoapClient(HistoryReaderSvcName, remoteAddress);
                }
                ((IContextChannel)_webService.InnerChannel).OperationTimeout = new TimeSpan(0, 0, ServiceContractOperationTimeoutSeconds);
                // Both completion events go to methods named OnDataReaderGetDataCompleted;
                // overload resolution by event-args type sends GetUpdatesCompleted to the
                // GetUpdatesCompletedEventArgs version.
                _webService.GetDataCompleted += OnDataReaderGetDataCompleted;
                _webService.GetUpdatesCompleted += OnDataReaderGetDataCompleted;
            }
            catch (Exception ex)
            {
                var args = new TrendDataEventArgs();
                args.ErrorMessage = "Could not contact web service: " + ex.Message;
                // A construction failure is reported as an update carrying only ErrorMessage.
                Dispatcher.BeginInvoke(() => UpdatesReceived(args));
            }
        }

        public void InitializePens(IEnumerable<Pen> pens)
        {
            if (Dispatcher == null)
            {
                throw new System.InvalidOperationException("Need to set Dispatcher property before initializing pens");
            }

            // Tracks ids already seen, so a repeated pen aborts with ArgumentException before
            // _pensString is changed.
            var penList = new Dictionary<Guid, bool>();
            var penStringBuilder = new StringBuilder();
            foreach (var pen in pens)
            {
                // pen.Id must parse as a Guid; the Guid constructor throws on any other string,
                // which also leaves _pensString unchanged.
                var penId = new Guid(pen.Id);
                if (penList.ContainsKey(penId))
                {
                    throw new ArgumentException("Found duplicate pen");
                }
                else
                {
                    penList.Add(penId, true);
                    // Each id is written in the standard hyphenated form followed by ';', so pens
                    // with ids A and B give "A;B;", with a trailing separator.
                    penStringBuilder.Append(penId.ToString() + ";");
                }
            }
            _pensString = penStringBuilder.ToString();
        }

        public void GetData(DateTime start, DateTime end, short maxPoints, TrendingDataTarget trendingDataTarget)
        {
            if (_pensString == null)
            {
                throw new System.InvalidOperationException("Attempting to call GetData with no pens specified");
            }
            if (DataReceived == null)
            {
                throw new System.InvalidOperationException("Nobody is listening to the DataReceived event");
            }
            
            var eventArgs = new TrendDataEventArgs();
            eventArgs.Start = start;
            eventArgs.End = end;
            eventArgs.TrendingDataTarget = trendingDataTarget;
            eventArgs.TrendingDataSource = TrendingDataSource.Historical;

            // An empty pen string skips the service and delivers an empty observation list right
            // away.
            if (!string.IsNullOrEmpty(_pensString))
            {
                try
                {
                    if (_webService != null)
                    {
                        // eventArgs comes back as e.UserState in OnDataReaderGetDataCompleted,
                        // carrying the request range and target through to the result.
                        _webService.GetDataAsync(_pensString, eventArgs.Start, eventArgs.End, maxPoints, eventArgs);
                    }
                }
                catch (Exception ex)
                {
                    // A failure while starting the call is reported through the same event as a
                    // normal result, with an empty list.
                    eventArgs.ErrorMessage = "Could not contact web service: " + ex.Message;
                    eventArgs.DataObservations = new List<DataObservation>();

                    Dispatcher.BeginInvoke(
                        () => DataReceived(eventArgs)
                     );
                }
            }
            else
            {
                eventArgs.DataObservations = new List<DataObservation>();

                Dispatcher.BeginInvoke(
                    () => DataReceived(eventArgs)
                 );
            }
        }

        public void GetUpdates(DateTime start, DateTime end, SamplingRate samplingRate, TrendingDataTarget trendingDataTarget)
        {
            if (_pensString == null)
            {
                throw new System.InvalidOperationException("Attempting to call GetData with no pens specified");
            }
            if (UpdatesReceived == null)
            {
                throw new System.InvalidOperationException("Nobody is listening to the DataReceived event");
            }

            var eventArgs = new TrendDataEventArgs();
            eventArgs.Start = start;
            eventArgs.End = end;
            eventArgs.TrendingDataTarget = trendingDataTarget;
            eventArgs.TrendingDataSource = TrendingDataSource.Historical;
            // Unlike GetData, the requested rate is stored up front, and subscribers see it
            // because the updates handler never overwrites it.
            eventArgs.TargetSamplingRate = samplingRate;

            if (!string.IsNullOrEmpty(_pensString))
            {
                try
                {
                    if (_webService != null)
                    {
                        // The sampling rate goes to the service as its underlying integer value.
                        _webService.GetUpdatesAsync(
                            _pensString,
                            eventArgs.Start,
                            eventArgs.End,
                            (int)samplingRate,
                            eventArgs);
                    }
                }
                catch (Exception ex)
                {
                    eventArgs.ErrorMessage = "Could not contact web service: " + ex.Message;
                    eventArgs.DataObservations = new List<DataObservation>();

                    Dispatcher.BeginInvoke(() => UpdatesReceived(eventArgs));
                }
            }
            else
            {
                eventArgs.DataObservations = new List<DataObservation>();

                Dispatcher.BeginInvoke(() => UpdatesReceived(eventArgs));
            }
        }

        /// <summary>
        /// Turns a finished GetData call into a DataReceived event, returning silently when nobody
        /// subscribes or the args are null. Transport errors, a missing payload and a non-Ok status
        /// each produce an ErrorMessage.
        /// </summary>
        private void OnDataReaderGetDataCompleted(object sender, GetDataCompletedEventArgs e)
        {
            if (DataReceived == null)
            {
                return;
            }

            if (e == null)
            {
                return;
            }

            var userStateArgs = e.UserState as TrendDataEventArgs;

            if (e.Error != null)
            {
                // e.Error is known to be non-null inside this branch, so the message is always the
                // error's own text.
                userStateArgs.ErrorMessage = "Error Message: " + (e.Error != null ? e.Error.Message : string.Empty);
                userStateArgs.DataObservations = new List<DataObservation>();
                Dispatcher.BeginInvoke(() => DataReceived(userStateArgs));
                return;
            }

            var resultArgs = userStateArgs = e.UserState as TrendDataEventArgs;

            try
            {
                var list = new DataObservationList();
                // Only an Ok status with a payload yields observations; Ok without bytes still
                // reaches subscribers, with an empty list and an explanatory message.
                if (e.Result == (int)HistoryReaderResponseStatus.Ok)
                {
                    //Fetch the observations
                    if (e.responseObservationBytes != null)
                    {
                        list.Deserialize(e.responseObservationBytes);
                    }
                    else
                    {
                        resultArgs.ErrorMessage = "No data available for specified time range and entities.";
                    }
                }
                else
                {
                    // The status code is inserted as a number into the resource format string.
                    resultArgs.ErrorMessage = string.Format(Strings.strHistoricalDataServerReturnedBadStatus, e.Result.ToString());
                }

                resultArgs.DataObservations = list;
                // The reported rate is that of the first observation; an empty list, for example
                // after a bad status, gives the -1 marker from GetSamplingRate.
                resultArgs.TargetSamplingRate = GetSamplingRate(list);
                Dispatcher.BeginInvoke(() => DataReceived(resultArgs));
            }
            catch (Exception ex)
            {
                // An exception from deserializing skips the assignments above, so DataObservations
                // keeps whatever it held when the request was made.
                resultArgs.ErrorMessage = "Exception Message: " + ex.ToString();
                Dispatcher.BeginInvoke(() => DataReceived(resultArgs));
            }
        }

        /// <summary>
        /// Reads the rate from the first observation only; later observations are not consulted.
        /// </summary>
        private SamplingRate GetSamplingRate(DataObservationList list)
        {
            if (list.Count == 0)
            {
                // A value cast from -1 marks a result with no observations.
                return (SamplingRate)(-1);
            }
            return list[0].SamplingRate;
        }

        /// <summary>
        /// Counterpart for GetUpdates that raises UpdatesReceived; it differs by leaving
        /// TargetSamplingRate as GetUpdates set it.
        /// </summary>
        private void OnDataReaderGetDataCompleted(object sender, GetUpdatesCompletedEventArgs e)
        {
            if (UpdatesReceived == null)
            {
                return;
            }

            if (e == null)
            {
                return;
            }

            var userStateArgs = e.UserState as TrendDataEventArgs;

            if (e.Error != null)
            {
                userStateArgs.ErrorMessage = "UpdatesCompletedEventArgs.cs: " + (e.Error != null ? e.Error.Message : string.Empty);
                userStateArgs.DataObservations = new List<DataObservation>();
                Dispatcher.BeginInvoke(() => UpdatesReceived(userStateArgs));
                return;
            }

            var resultArgs = userStateArgs = e.UserState as TrendDataEventArgs;

            try
            {
                var list = new DataObservationList();

                if (e.Result == (int)HistoryReaderResponseStatus.Ok)
                {
                    //Fetch the observations
                    if (e.responseObservationBytes != null)
                    {
                        list.Deserialize(e.responseObservationBytes);
                    }
                    else
                    {
                        resultArgs.ErrorMessage = "No data available for specified time range and entities.";
                    }
                }
                else
                {
                    resultArgs.ErrorMessage = string.Format(Strings.strHistoricalDataServerReturnedBadStatus, e.Result.ToString());
                }

                // On this path the list is assigned even when empty, so subscribers do not receive
                // null observations.
                resultArgs.DataObservations = list;

                Dispatcher.BeginInvoke(() => UpdatesReceived(resultArgs));
            }
            catch (Exception ex)
            {
                resultArgs.ErrorMessage = "Exception in GotUpdates: " + ex.ToString();
                Dispatcher.BeginInvoke(() => UpdatesReceived(resultArgs));
            }
        }
    }
}
