/*
 * Turns a stream of raw datapoint observations into time-weighted rollups at six fixed sampling
 * rates. DownsamplerEngine keeps one DataPointState per datapoint id in a dictionary that also
 * serves as its lock, and each DataPointState holds one SamplingState per rate. For each raw
 * observation, every SamplingState either folds it into its current window or, once the
 * observation falls past the window end, closes that window into a rollup and restarts on the
 * observation. Refresh drops datapoints that are no longer wanted and emits NotAvailable markers
 * for them. Stop flushes the open windows of one datapoint with a final observation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaLio.Common.Dto.History;

namespace MisaLio.Common.History
{
    /// <summary>
    /// A state object for real-time downsampling of client datapoints, holding one sampling state per supported rate.
    /// </summary>
    public class DataPointState
    {
        /// <summary>
        /// The order of this array must match the indices in GetSamplingState; the engine iterates
        /// it directly, so every rate is updated for each observation.
        /// </summary>
        public SamplingState[] SamplingStates = new SamplingState[]
        {
            new SamplingState(SamplingRate.Second),
            new SamplingState(SamplingRate.TenSecond),
            new SamplingState(SamplingRate.Minute),
            new SamplingState(SamplingRate.TenMinutes),
            new SamplingState(SamplingRate.Hour),
            new SamplingState(SamplingRate.Day),
        };

        /// <summary>
        /// The first observation starts every window; because LastRawStatus begins as NotAvailable,
        /// no value is carried into these first windows.
        /// </summary>
        public DataPointState(DataObservation observation)
        {
            foreach (SamplingState state in SamplingStates)
                state.Reset(observation);
        }

        public SamplingState GetSamplingState(SamplingRate samplingRate)
        {
            // Maps each rate to its fixed slot in SamplingStates; any other value, including
            // SamplingRate.None, throws.
            switch (samplingRate)
            {
                case SamplingRate.Second:
                    return SamplingStates[0];
                case SamplingRate.TenSecond:
                    return SamplingStates[1];
                case SamplingRate.Minute:
                    return SamplingStates[2];
                case SamplingRate.TenMinutes:
                    return SamplingStates[3];
                case SamplingRate.Hour:
                    return SamplingStates[4];
                case SamplingRate.Day:
                    return SamplingStates[5];
                default:
                    throw new ArgumentOutOfRangeException(String.Format("GetSamplingState: invalid samplingRate {0}", samplingRate));
            }
        }
    }

    public class DownsamplerEngine
    {
        /// <summary>
        /// Per-datapoint state keyed by datapoint id; the dictionary itself is the lock object that
        /// guards each access to it in this class.
        /// </summary>
        Dictionary<Guid, DataPointState> _dataPointStateMap = new Dictionary<Guid, DataPointState>();

        /// <summary>
        /// Creates observations for datapoints in the state map which are not in the list of new datapoints passed in,
        /// removes the datapoint state processors from the state map for datapoints not in this list they are no longer being tracked.
        /// </summary>
        public List<DataObservation> Refresh(IEnumerable<Guid> newDatapointIds)
        {
            lock (_dataPointStateMap)
            {
                // Removals are collected and applied after the loop because removing from a
                // Dictionary while enumerating its Keys throws InvalidOperationException.
                List<Guid> remove = null;
                List<DataObservation> ret = new List<DataObservation>();
                DateTime loggingTimestamp = DateTime.UtcNow;
                foreach (Guid dpId in _dataPointStateMap.Keys)
                {
                    // This is the LINQ Contains on the sequence, so a lazily evaluated
                    // newDatapointIds is enumerated again for each tracked id.
                    if (!newDatapointIds.Contains(dpId))
                    {
                        if (remove == null)
                            remove = new List<Guid>();

                        remove.Add(dpId);

                        // The marker uses SamplingRate.None and the current UTC time because it
                        // belongs to no sampling window.
                        ret.Add(
                            new DataObservation
                            {
                                DataPointId = dpId,
                                Status = ObservationStatusCode.NotAvailable,
                                SamplingRate = SamplingRate.None,
                                Timestamp = loggingTimestamp
                            });
                    }
                }
                if (remove != null)
                {
                    //remove datapoints that we no longer care about
                    foreach(Guid dpId in remove)
                        _dataPointStateMap.Remove(dpId);
                }
                return ret;
            }
        }

        public List<DataObservation> Stop(Guid dpId, DataObservation rawFaultObservation)
        {
            List<DataObservation> observationsToLog = new List<DataObservation>();
            // The lock covers only the following if statement. The state stays in the map
            // afterward.
            lock (_dataPointStateMap)
            if (_dataPointStateMap.ContainsKey(dpId))
            {
                DataPointState state = _dataPointStateMap[dpId];
                foreach(var v in state.SamplingStates)
                {
                    // If the window was Ok, a non-Ok fault observation switches it to
                    // NotAvailable, so the flushed rollup reports NotAvailable with zero Value and
                    // LastValue; a fault no later than the last raw timestamp is ignored.
                    if (v.IsWithin(rawFaultObservation))
                    {
                        v.AddObservation(rawFaultObservation);
                    }
                    else // schedule and reset the state object for the next poll
                    {
                        DataObservation loggingObs = v.CloseObservation(dpId);//close the current observation out, roll into the new one
                        if(loggingObs != null)
                            observationsToLog.Add(loggingObs);
                        v.Reset(rawFaultObservation);
                    }

                    // Closing again emits the window that now holds the fault, whether the fault
                    // was added to the old window or started a new one; CloseObservation does not
                    // reset the state.
                    DataObservation loggingObs2 = v.CloseObservation(dpId);
                    if (loggingObs2 != null)
                        observationsToLog.Add(loggingObs2);
                }
            }
            return observationsToLog;
        }
        /// <summary>
        /// Downsamples observations from a raw queue.
        /// </summary>
        /// <param name="rawQueue">Raw queue of observations from a query processor.</param>
        /// <param name="isAddRaw">If true, will send raw observations to downsampled queue.</param>
        /// <returns>List of downsampled observations.</returns>
        public List<DataObservation> DownsampleObservations(List<DataObservation> rawQueue, bool isAddRaw)
        {
            List<DataObservation> observationsToLog = new List<DataObservation>();
            foreach (var nextRawObservation in rawQueue)
            {
                // The lock is taken per observation, so Refresh or Stop can run between items of
                // the same queue.
                lock (_dataPointStateMap)
                {
                    if (_dataPointStateMap.ContainsKey(nextRawObservation.DataPointId))
                    {
                        DataPointState state = _dataPointStateMap[nextRawObservation.DataPointId];
                        foreach (var v in state.SamplingStates)
                        {
                            if (v.IsWithin(nextRawObservation))
                            {
                                v.AddObservation(nextRawObservation);
                            }
                            else // schedule and reset the state object for the next poll
                            {
                                // The finished window is closed before Reset overwrites its
                                // fields; Reset then takes the closed window's final status and
                                // value as the new window's start.
                                DataObservation obs = v.CloseObservation(nextRawObservation.DataPointId);//close the current observation out, roll into the new one
                                v.Reset(nextRawObservation);
                                if (obs != null)
                                    observationsToLog.Add(obs);
                            }
                        }
                    }
                    else
                    {
                        // An unknown datapoint gets state seeded from this observation, and no
                        // rollup is produced for it.
                        _dataPointStateMap.Add(nextRawObservation.DataPointId, new DataPointState(nextRawObservation));
                    }
                }
                if (isAddRaw)
                {
                    // The raw observation follows any rollups it closed, so in the output each
                    // closed window comes before the observation that ended it.
                    observationsToLog.Add(nextRawObservation);//add it to the downsampled queue directly
                }
            }

            return observationsToLog;
        }
    }

    /// <summary>
    /// Accumulates one window of a single datapoint at one rate; (int)SamplingRate is used as the
    /// window length in seconds.
    /// </summary>
    public class SamplingState
    {
        const long TICKS_PER_SEC = TimeSpan.TicksPerSecond;
        public SamplingRate SamplingRate;
        public ObservationStatusCode LastRawStatus = ObservationStatusCode.NotAvailable; //when we reset must be not available
        public DateTime StartTimestamp;
        public ObservationStatusCode StartRawStatus;
        public double StartRawValue;
        public DateTime LastRawTimestamp;
        public double LastRawValue;
        /// <summary>
        /// Running sum of value times seconds over the parts of the window that had an Ok value.
        /// </summary>
        public double AverageIntegral;
        /// <summary>
        /// Seconds the integral is divided by: the full window length minus the gaps without Ok
        /// data.
        /// </summary>
        public double AverageTime;
        public double Min;
        public double Max;
        /// <summary>
        /// Set by the first CloseObservation call, which always returns null.
        /// </summary>
        private bool _beginningKnown;

        internal SamplingState(SamplingRate samplingRate)
        {
            SamplingRate = samplingRate;
        }
        /// <summary>
        /// Starts the window containing the observation, aligned down to a whole multiple of the
        /// window length (with (int)SamplingRate of 60, 12:34:56.7 gives 12:34:00). The previous
        /// window's final status and value are carried in as the value held from the start until
        /// this observation.
        /// </summary>
        public void Reset(DataObservation nextRawObservation)
        {
            //adjust timestamp:
            StartTimestamp = new DateTime(
                nextRawObservation.Timestamp.Ticks / TICKS_PER_SEC / (int)SamplingRate * (int)SamplingRate * TICKS_PER_SEC);
            DateTime timestamp = nextRawObservation.Timestamp;
            // An observation exactly on the boundary is recorded 0.01 s later, so LastRawTimestamp
            // lies strictly after the start and intervalSec is 0.01 rather than 0.
            if (nextRawObservation.Timestamp == StartTimestamp)
                timestamp = StartTimestamp.AddSeconds(.01);

            //set new starting point:
            StartRawStatus = LastRawStatus;
            if (StartRawStatus == ObservationStatusCode.Ok)
            {
                StartRawValue = LastRawValue;
            }
            else //last observation was nav/invalid
            {
                StartRawValue = 0.0;
            }

            //update state to this observation up to actual timestamp:
            LastRawStatus = nextRawObservation.Status; //status is reported if it goes from good<->not ok
            LastRawTimestamp = timestamp;
            // The value is stored even for non-Ok observations; it is only read while
            // LastRawStatus is Ok.
            LastRawValue = nextRawObservation.Value;

            // Sentinels meaning no Ok value seen yet; CloseObservation returns null while they
            // remain.
            Min = double.MaxValue;
            Max = double.MinValue;

            // With an Ok start value, this span is credited at StartRawValue and the whole window
            // counts; otherwise the span is dropped from AverageTime. For example, a 10 s window
            // with the observation at 2 s and no Ok start gives AverageIntegral 0 and AverageTime
            // 8.
            double intervalSec = new TimeSpan(timestamp.Ticks - StartTimestamp.Ticks).TotalSeconds;
            if (StartRawStatus == ObservationStatusCode.Ok)
            {
                Min = Max = StartRawValue;
                AverageIntegral = intervalSec * StartRawValue;
                AverageTime = (int)SamplingRate;
            }
            else //last observation was nav/invalid
            {
                AverageIntegral = 0.0;
                AverageTime = (int)SamplingRate - intervalSec;
            }
            if (nextRawObservation.Status == ObservationStatusCode.Ok)
            {
                if (LastRawValue < Min)
                    Min = LastRawValue;

                if (Max < LastRawValue)
                    Max = LastRawValue;
            }
        }
        public bool IsWithin(DataObservation nextRawObservation)
        {
            // Only the upper bound is checked; earlier observations count as within and are then
            // dropped by the timestamp check in AddObservation.
            return nextRawObservation.Timestamp < StartTimestamp.AddSeconds((int)SamplingRate);
        }

        public void AddObservation(DataObservation nextRawObservation)
        {
            // Duplicate or out-of-order observations are dropped, which keeps every integral step
            // nonnegative.
            if (nextRawObservation.Timestamp <= LastRawTimestamp)
            {
                return;
            }
            // base our integral estimate on the last datapoint if it was StatusCode.Ok else assume 0
            if (LastRawStatus == ObservationStatusCode.Ok)
            {
                // The previous value is held until this observation, so the step from
                // LastRawTimestamp to now is credited at LastRawValue.
                AverageIntegral += new TimeSpan(nextRawObservation.Timestamp.Ticks - LastRawTimestamp.Ticks).TotalSeconds * LastRawValue;
                if (nextRawObservation.Status == ObservationStatusCode.Ok)
                {
                    LastRawValue = nextRawObservation.Value;
                    if (LastRawValue < Min)
                        Min = LastRawValue;

                    if (Max < LastRawValue)
                        Max = LastRawValue;
                }
                else
                {
                    // Any non-Ok status is recorded as NotAvailable.
                    LastRawStatus = ObservationStatusCode.NotAvailable; //ending status
                }
                LastRawTimestamp = nextRawObservation.Timestamp;
            }
            else //last rawstatus was NotAvailable
            {
                if (nextRawObservation.Status == ObservationStatusCode.Ok)
                {
                    // The whole outage is subtracted here, because further non-Ok observations
                    // return without advancing LastRawTimestamp, leaving it at the start of the
                    // outage.
                    AverageTime -= new TimeSpan(nextRawObservation.Timestamp.Ticks - LastRawTimestamp.Ticks).TotalSeconds;
                    LastRawStatus = ObservationStatusCode.Ok;
                    LastRawValue = nextRawObservation.Value;
                    if (LastRawValue < Min)
                        Min = LastRawValue;

                    if (Max < LastRawValue)
                        Max = LastRawValue;

                    LastRawTimestamp = nextRawObservation.Timestamp;
                }
                else
                    return; //did not need to advance
            }
        }

        /// <summary>
        /// Builds the rollup for the current window without resetting it. Example with a 10 s
        /// window and no Ok start: value 4 at 2 s gives AverageTime 8; value 8 at 6 s adds 4*4=16;
        /// closing adds (10-6)*8=32 for the last value held to the window end, giving (16+32)/8 =
        /// 6.
        /// </summary>
        public DataObservation CloseObservation(Guid dataPointId)
        {
            DataObservation drollingup = new DataObservation
            {
                SamplingRate = SamplingRate,
                DataPointId = dataPointId,
                Timestamp = StartTimestamp,
                Status = LastRawStatus,
            };
            if (LastRawStatus == ObservationStatusCode.Ok)
            {
                drollingup.LastValue = LastRawValue;
                drollingup.Value = (AverageIntegral + new TimeSpan(
                    StartTimestamp.AddSeconds((long)(int)SamplingRate).Ticks - LastRawTimestamp.Ticks).TotalSeconds * LastRawValue) / AverageTime;
            }
            else
            {
                // Without an Ok final status the values are zero, though MinValue and MaxValue are
                // refilled below if an Ok value was seen earlier in the window.
                drollingup.Value = drollingup.LastValue = drollingup.MaxValue = drollingup.MinValue = 0.0;
            }
            // The first call on each state returns null whatever the data; after that, a window
            // with no Ok value also returns null.
            if (Min != double.MaxValue && Max != double.MinValue)
            {
                drollingup.MinValue = Min;
                drollingup.MaxValue = Max;
                if (!_beginningKnown) //skip the very first observation
                {
                    _beginningKnown = true;
                    return null;
                }
            }
            else
            {
                _beginningKnown = true;
                return null;
            }
            return drollingup;
        }
    }
}
