using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Threading;
using MisaLio.Client.Data.LiveDataSoapWebService;
using MisaLio.Client.Trend;
using MisaLio.Common;
using MisaLio.Common.Dto.History;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Common.History;

namespace MisaLio.Client.Trend
{
    /// <summary>
    /// A live data value dispatcher that polls the live data web service and caches the received values.
    /// </summary>
    public class LiveDataDispatcher : ITrendDataProvider
    {
        #region Constants

        /// <summary>
        /// Name of the live data service endpoint.
        /// </summary>
        private const string ServiceName = "liveDataWebService";

        private const int DefaultLiveDataServiceTimeoutSeconds = 30;

        #endregion

        /// <summary>
        /// Gets and sets the amount of live data to cache for live statistics updates.
        /// </summary>
        public TimeSpan CacheCapacity { get; set; }

        #region Private variables

        private Dispatcher dispatcher;

        private LiveDataRequestItemList liveDataRequestItemList = new LiveDataRequestItemList();

        private readonly Dictionary<Guid, List<DataObservation>> dataObservationCache =
            new Dictionary<Guid, List<DataObservation>>();

        private ServiceSoapClient liveDataService;

        private byte[] checkPointsBytes;

        private Guid requestId;

        private Guid checkpointId;

        private int defaultMaxResultsPerCall = 60;

        private bool requestInProcess;

        private string errorMessage;

        private DispatcherTimer sampleValueRequestTimer = new DispatcherTimer();

        private DownsamplerEngine downsamplerEngine = new DownsamplerEngine();

        #endregion

        #region Constructor

        /// <summary>
        /// Builds a new live data dispatcher that uses the downsampling approach.
        /// </summary>
        public LiveDataDispatcher()
        {
            // Set a default polling rate of 1 second.
            this.PollInterval = 1000;
            this.CacheCapacity = new TimeSpan(0, 10, 0);
        }

        #endregion

        #region Live dispatcher methods

        /// <summary>
        /// <see cref="ITrendDataProvider.PollInterval">ITrendDataProvider.PollInterval</see>
        /// </summary>
        public int PollInterval
        {
            get
            {
                return (int)this.sampleValueRequestTimer.Interval.TotalMilliseconds;
            }

            set
            {
                this.sampleValueRequestTimer.Interval = TimeSpan.FromMilliseconds(value);
            }
        }

        /// <summary>
        /// <see cref="ITrendDataProvider.Start">ITrendDataProvider.Start</see>
        /// </summary>
        public void Start()
        {
            Start(null);
        }

        /// <summary>
        /// <see cref="ITrendDataProvider.Start">ITrendDataProvider.Start</see>
        /// </summary>
        /// <param name="remoteAddress">The destination host to connect to.</param>
        public void Start(string remoteAddress)
        {
            lock (this)
            {
                InitializeWs(remoteAddress);

                // Hook up remote data source events
                if (liveDataService != null)
                {
                    liveDataService.GetLiveDataCompleted -= HandleLiveDataResponse;
                    liveDataService.GetLiveDataCompleted += HandleLiveDataResponse;
                }

                requestInProcess = false;

                if (!this.sampleValueRequestTimer.IsEnabled)
                {
                    // Start timer used to retrieve sample values
                    sampleValueRequestTimer.Tick += HandleSampleValueRequestTimerTicked;
                    sampleValueRequestTimer.Start();
                }
            }
        }

        /// <summary>
        /// Sets the live data service endpoint address. This method should typically 
        /// be used at runtime (after the application has been deployed), but can also
        /// be used during development (when running locally). An already created proxy is kept.
        /// </summary>
        /// <param name="remoteAddress">The remote address. If this parameter is null or empty the address specified in the ServiceReferences.ClientConfig is used.</param>
        private void InitializeWs(string remoteAddress)
        {
            // Determine whether the code is running in design mode; no proxy is used there.
            if (Application.Current.RootVisual == null || DesignerProperties.GetIsInDesignMode(Application.Current.RootVisual))
            {
                liveDataService = null;
                return;
            }

            // Keep the current proxy (if any).
            if (liveDataService != null)
            {
                return;
            }

            // Create new proxy instance (either using default remote address or explicitly specified remote address).
            if (String.IsNullOrEmpty(remoteAddress))
            {
                liveDataService = new ServiceSoapClient(ServiceName);
            }
            else
            {
                liveDataService = new ServiceSoapClient(ServiceName, remoteAddress);
            }

            // Set timeout
            liveDataService.InnerChannel.OperationTimeout = new TimeSpan(0, 0, DefaultLiveDataServiceTimeoutSeconds);
        }



        /// <summary>
        /// <see cref="ITrendDataProvider.Stop">ITrendDataProvider.Stop</see>
        /// </summary>
        public void Stop()
        {
            lock (this)
            {
                if (this.liveDataService != null)
                {
                    // Unhook service
                    this.liveDataService.GetLiveDataCompleted -= this.HandleLiveDataResponse;
                }

                // Stop timer
                if (this.sampleValueRequestTimer.IsEnabled)
                {
                    this.sampleValueRequestTimer.Stop();
                    this.sampleValueRequestTimer.Tick -= this.HandleSampleValueRequestTimerTicked;
                }
            }
        }



        /// <summary>
        /// <see cref="ITrendDataProvider.Dispatcher">ITrendDataProvider.Dispatcher</see>
        /// </summary>
        public Dispatcher Dispatcher
        {
            set
            {
                this.dispatcher = value;
            }
        }

        #region Initialization methods

        /// <summary>
        /// Initialize the live data dispatcher with the IDs and templates of the pens it should manage.
        /// The dispatcher must have been set before this method is called.
        /// </summary>
        /// <param name="pens">The pen definitions to manage.</param>
        /// <exception cref="InvalidOperationException">The dispatcher has not been set.</exception>
        /// <exception cref="ArgumentException">Some ID is specified twice.</exception>
        public void InitializePens(IEnumerable<Pen> pens)
        {
            if (this.dispatcher == null)
            {
                throw new InvalidOperationException(Strings.strDispatcherMustBeStoppedToReinitialize);
            }

            // Clear observation cache
            lock (this.dataObservationCache)
            {
                this.dataObservationCache.Clear();
            }

            var dataPointIds = new List<Guid>();

            // Lock the request list to protect against asynchronous access
            lock (this.liveDataRequestItemList)
            {
                // Clear the request list
                this.liveDataRequestItemList.Clear();

                // Rebuild the live data request list
                foreach (LivePen pen in pens)
                {
                    var id = new Guid(pen.Id);
                    dataPointIds.Add(id);

                    if (this.dataObservationCache.ContainsKey(id))
                    {
                        throw new ArgumentException(Strings.strIdsMustBeUniqueToUsePensOfPrivateDispatcher);
                    }

                    this.dataObservationCache.Add(id, new List<DataObservation>());

                    // Parse template parameter name/value pairs and create live data request items
                    var templateValues = new SerializablePairList();
                    templateValues.Deserialize(pen.TemplateParameters);
                    this.liveDataRequestItemList.Add(new LiveDataRequestItem { DataSourceName = pen.DataSource, Id = new Guid(pen.Id), TemplateName = pen.TemplateName, TemplateParameters = templateValues });
                }
            }

            // Update down-sampler with new/removed IDs
            this.downsamplerEngine.Refresh(dataPointIds);

            // Reset data request checkpoint
            this.checkpointId = Guid.NewGuid();

            // Reset request sequence number
            this.requestId = Guid.NewGuid();
        }

        #endregion


        #endregion

        #region Data methods

        /// <summary>
        /// Calculates the target sampling rate.
        /// </summary>
        /// <param name="start">Requested beginning of time interval.</param>
        /// <param name="end">Requested end of time interval.</param>
        /// <param name="maxPoints">Maximum number of points per signal per interval.</param>
        /// <returns>Target sampling rate, guaranteeing recovery of requested number of points.</returns>
        private static SamplingRate CalculateTargetSamplingRate(DateTime start, DateTime end, short maxPoints)
        {
            var span = end.Subtract(start);
            double seconds = span.TotalSeconds / maxPoints;
            SamplingRate[] allRates = {SamplingRate.Auto, SamplingRate.Source, SamplingRate.PerSecond, SamplingRate.PerTenSeconds,
                                       SamplingRate.PerMinute, SamplingRate.PerTenMinutes, SamplingRate.PerHour, SamplingRate.PerDay};
            foreach (var rate in allRates)
            {
                // Get first fitting sampling rate
                if ((int)rate > seconds || ((int)rate == 0 && seconds < 0.2))
                {
                    return rate;
                }
            }

            // Else, worst case fall back to one value per day
            return SamplingRate.PerDay;
        }



        /// <summary>
        /// Gets cached trend data for the specified range and sampling level.
        /// Note: The time span between <paramref name="start"/> and <paramref name="end"/> cannot be too big.
        /// </summary>
        /// <param name="start">Beginning of trend data to return.</param>
        /// <param name="end">End of trend data to return.</param>
        /// <param name="maxPoints">Maximum number of records per datapoint.</param>
        /// <param name="trendingDataTarget">The target (<see cref="TrendingDataTarget"/>) of the trending data fetching operation (e.g. control, chart).</param>
        public void GetData(DateTime start, DateTime end, short maxPoints, TrendingDataTarget trendingDataTarget)
        {
            // Error check
            if (this.DataReceived == null)
                throw new InvalidOperationException(Strings.strDataReceivedMustBeHookedBeforeCallingGetData);

            // Calculate sampling level to match requested resolution
            SamplingRate targetSamplingRate = CalculateTargetSamplingRate(start, end, maxPoints);

            // Create event arguments for return data
            var eventArgs = new TrendDataEventArgs
            {
                Start = start, End = end,
                TrendingDataTarget = trendingDataTarget,
                TrendingDataSource = TrendingDataSource.Live,
                DataObservations = new List<DataObservation>(),
                TargetSamplingRate = targetSamplingRate,
                ErrorMessage = this.errorMessage
            };

            // Copy observations in our cache that fall within the specified time interval
            lock (this.dataObservationCache)
            {
                foreach (var observations in this.dataObservationCache.Values)
                {
                    int firstIndex = eventArgs.DataObservations.Count;

                    var latestOutdated = observations.LastOrDefault(b => b.Timestamp < start && b.SamplingRate == targetSamplingRate);
                    if (latestOutdated != null) eventArgs.DataObservations.Add(latestOutdated);

                    eventArgs.DataObservations.AddRange(observations.Where(b => b.Timestamp >= start && b.Timestamp <= end && b.SamplingRate == targetSamplingRate));

                    if (eventArgs.DataObservations.Count == firstIndex)
                    {
                        // Ok, we couldn't found any applicable observation for this data point in the cache.
                        if (targetSamplingRate != SamplingRate.Source)
                        {
                            var latestOutdatedValue = observations.LastOrDefault(b => b.SamplingRate == SamplingRate.Source); // Let's try to find anything that we got

                            if (latestOutdatedValue != null && latestOutdatedValue.Status == ObservationStatusCode.Good)
                            {
                                // If the value is good, we can extrapolate the last good value to the requested period
                                var newestOutdated = new DataObservation(latestOutdatedValue);
                                newestOutdated.SamplingRate = targetSamplingRate;

                                // Fix time stamp to match requested sampling rate
                                newestOutdated.Timestamp = new DateTime(newestOutdated.Timestamp.Ticks - (newestOutdated.Timestamp.Ticks % new TimeSpan(0, 0, (int)targetSamplingRate).Ticks));
                                eventArgs.DataObservations.Add(newestOutdated);
                            }
                        }
                    }
                }
            }

            if (DataReceived != null) DataReceived(eventArgs);

        }

        /// <summary>
        /// Gets recent trend data for the specified data points and sampling level.
        /// </summary>
        /// <param name="start">Beginning of trend data to return.</param>
        /// <param name="end">End of trend data to return.</param>
        /// <param name="samplingRate">Sampling level to return data for.</param>
        /// <param name="trendingDataTarget">The target (<see cref="TrendingDataTarget"/>) of the trending data fetching operation (e.g. control, chart).</param>
        public void GetUpdates(
            DateTime start,
            DateTime end,
            SamplingRate samplingRate,
            TrendingDataTarget trendingDataTarget)
        {

            if (this.liveDataRequestItemList == null)
                throw new InvalidOperationException(Strings.strDispatcherNotInitializedWithPens);

            // Error check
            if (this.UpdatesReceived == null)
              throw new InvalidOperationException(Strings.strDataReceivedMustBeHookedBeforeCallingGetData);

            // Load requested data points from in-memory cache
            var eventArgs = new TrendDataEventArgs
                                {
                                  Start = start,
                                  End = end,
                                  TrendingDataTarget = trendingDataTarget,
                                  TrendingDataSource = TrendingDataSource.Live,
                                  DataObservations = new List<DataObservation>(),
                                  TargetSamplingRate = samplingRate,
                                  ErrorMessage = this.errorMessage
                                };

            lock (this.dataObservationCache)
            {
                foreach (var observations in this.dataObservationCache.Values)
                {
                    eventArgs.DataObservations.AddRange(observations.Where(b => b.Timestamp >= start && b.Timestamp <= end && b.SamplingRate == samplingRate));
                }

            }

            // Invoke event to return retrieved values
            if (this.UpdatesReceived != null) this.UpdatesReceived(eventArgs);
        }

        /// <summary>
        /// Handles retrieved (raw) sample values.
        /// </summary>
        /// <param name="values">The sample values list received from the remote data source.</param>
        private void CacheLiveDataValues(LiveDataResponseItemList values)
        {
            var newDataValues = new Dictionary<Guid, List<DataObservation>>();

            // Group (and convert to) data observations by datapoint id (we need to do sorting and cleanup)
            foreach (var value in values)
            {
                var observation = new DataObservation();
                observation.SamplingRate = SamplingRate.Source;
                observation.Status = value.IsGood ? ObservationStatusCode.Good : ObservationStatusCode.Bad;
                observation.DataPointId = value.Id;
                observation.Timestamp = value.Timestamp;

                try
                {
                    if (observation.Status == ObservationStatusCode.Good)
                        observation.MaxValue =
                          observation.MinValue = observation.LastValue = observation.Value = value.Value.ToDouble();
                }
                catch (InvalidCastException)
                {
                    this.errorMessage = Strings.strDataPointMustBeNumeric;
                    continue;
                }


                if (!newDataValues.ContainsKey(observation.DataPointId))
                {
                    // Add data point id to result set
                    newDataValues.Add(observation.DataPointId, new List<DataObservation>());
                }

                // Always add data observation to appropriate id list
                newDataValues[observation.DataPointId].Add(observation);
            }

            DateTime now = DateTime.UtcNow;

            // For each data point, remove cached observations that are too old
            lock (this.dataObservationCache)
            {
                foreach (var observations in this.dataObservationCache.Values)
                {
                    for (int i = observations.Count - 1; i >= 0; i--)
                    {
                        // Check if observation is too old
                        if (now.Subtract(observations[i].Timestamp) > this.CacheCapacity)
                        {
                            // Remove this observation
                            observations.RemoveAt(i);
                        }
                    }
                }
            }

            // Merge new data values with cached ones
            foreach (var newDataPointId in newDataValues.Keys)
            {
                lock (this.dataObservationCache)
                {
                    // Make sure we aren't trying to store values for an out-of-date data point id
                    if (this.dataObservationCache.ContainsKey(newDataPointId))
                    {
                        // Downsample new set, bypassing in-memory state save (will be done afterwards, when inserting new values)
                        var downsampledObservations =
                            this.downsamplerEngine.DownsampleObservations(
                              newDataValues[newDataPointId],
                              true);

                        // Add downsampled sets to cache
                        this.dataObservationCache[newDataPointId].AddRange(downsampledObservations);
                    }
                }
            }
        }

        #endregion

        #region Event handling methods

        /// <summary>
        /// Time for a new sample values request.
        /// </summary>
        /// <param name="sender">Sender of event (the timer).</param>
        /// <param name="args">Event arguments.</param>
        private void HandleSampleValueRequestTimerTicked(object sender, EventArgs args)
        {
            // Synchronized to ensure this method is only running once per instance
            lock (this)
            {
                // Stop timer for duration of call
                this.sampleValueRequestTimer.Stop();

                if (this.liveDataRequestItemList.Count > 0)
                {
                    // Request next batch of sample values if we have an open/valid channel
                    if (!this.requestInProcess)
                    {
                        try
                        {
                            if (this.liveDataService != null)
                            {
                                // Request data from remote data source
                                if (this.checkPointsBytes == null)
                                {
                                    this.liveDataService.GetLiveDataAsync(
                                      this.requestId,
                                      this.checkpointId,
                                      this.defaultMaxResultsPerCall,
                                      this.liveDataRequestItemList.Serialize(), true,checkPointsBytes);
                                }
                                else
                                {
                                    this.liveDataService.GetLiveDataAsync(
                                      this.requestId,
                                      this.checkpointId,this.defaultMaxResultsPerCall,null, true,checkPointsBytes);
                                }

                                // Set busy flag
                                this.requestInProcess = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            this.errorMessage = "Error in data point dispatcher: " + ex.Message;
                        }
                    }
                }

                // Start timer for next sample values request
                this.sampleValueRequestTimer.Start();
            }
        }

        /// <summary>
        /// Handles the response from the live data service.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Event arguments.</param>
        private void HandleLiveDataResponse(object sender, GetLiveDataCompletedEventArgs e)
        {
            try
            {
                // Handle service errors
                if (e == null || e.Error != null)
                {
                    this.errorMessage = e != null && e.Error != null ? e.Error.Message : Strings.strUnknownProblem;
                }
                else
                {
                    switch (e.Result)
                    {
                        case 0:
                        {
                            // Handle retrieved new values
                            if (e.responseItemBytes != null)
                            {
                                this.errorMessage = null;

                                // Deserialize message
                                var responseItems = new LiveDataResponseItemList();
                                responseItems.Deserialize(e.responseItemBytes);
                                
                                // Handle retrieved new values
                                this.CacheLiveDataValues(responseItems);

                            }
                            else
                            {
                                // We don't have to do anything, no change
                                this.errorMessage = Strings.strLiveDataServerReturnedOk;
                            }

                            // Store check point data once the values are in
                            this.checkPointsBytes = e.checkPointsBytes;
                            break;
                        }

                        case 2:
                        {
                            // Reset check point data since live data server has ran out of buffers to compare with
                            this.checkPointsBytes = null;

                            // Generate new check point id since the live data server has restarted
                            this.checkpointId = Guid.NewGuid();
                            break;
                        }

                        default:
                        {
                            this.errorMessage = string.Format(Strings.strLiveDataServerReturnedBadStatus, e.Result.ToString());
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.errorMessage = Strings.strExceptionInDataPointDispatcher + ex;
            }

            // Reset busy flag for new requests
            this.requestInProcess = false;
        }

        #endregion Event handling methods

        #region Data events

        public event DataEventHandler DataReceived;
        public event DataEventHandler UpdatesReceived;

        #endregion
    }
}
