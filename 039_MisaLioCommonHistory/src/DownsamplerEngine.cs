/*
 * Turns a stream of raw observations into downsampled ones by keeping a DataPointState per data
 * point id, in a dictionary that is also the lock object. DownsampleObservations feeds each raw
 * observation to every sampling state of its data point and collects the intervals that close.
 * Stop pushes a final fault through every rate and flushes it. Refresh drops data points that are
 * no longer listed and reports each one as a raw fault. A data point is registered only by
 * DownsampleObservations, so Stop and Refresh affect only ids already seen there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaLio.Common.Dto.History;

namespace MisaLio.Common.History
{
    public class DownsamplerEngine
    {
        /// <summary>
        /// Keyed by data point id. All three public methods lock on this dictionary before reading
        /// or changing it.
        /// </summary>
        private Dictionary<Guid, DataPointState> _dataPointStateMap =
            new Dictionary<Guid, DataPointState>();

        public List<DataObservation> Refresh(IEnumerable<Guid> newDatapointIds)
        {
            var newObservations = new List<DataObservation>();
            // Taken once, so every fault emitted by one call shares the same timestamp.
            var faultTimestamp = DateTime.UtcNow;

            // remove all data points that are not in the new datapoints
            lock (_dataPointStateMap)
            {
                // Removal waits for a second pass because removing from a Dictionary while
                // enumerating its Keys throws InvalidOperationException.
                List<Guid> guidsToRemove = null;
                foreach (var guid in _dataPointStateMap.Keys)
                {
                    if (!newDatapointIds.Contains(guid))
                    {
                        if (guidsToRemove == null)
                            guidsToRemove = new List<Guid>();
                        guidsToRemove.Add(guid);

                        newObservations.Add(new DataObservation()
                                                    {
                                                        DataPointId = guid,
                                                        Status = ObservationStatusCode.Fault,
                                                        SamplingRate = SamplingRate.Raw,
                                                        Timestamp = faultTimestamp
                                                    });
                    }
                }
                if (guidsToRemove != null)
                {
                    foreach (var guid in guidsToRemove)
                    {
                        _dataPointStateMap.Remove(guid);
                    }
                }
            }

            return newObservations;
        }


        /// <summary>
        /// Returns the intervals closed by rawFaultObservation, or an empty list when dpId was
        /// never seen. The state stays in the map afterwards.
        /// </summary>
        public List<DataObservation> Stop(Guid dpId, DataObservation rawFaultObservation)
        {
            var observations = new List<DataObservation>();
            lock (_dataPointStateMap)
            if (_dataPointStateMap.ContainsKey(dpId))
            {
                var dpState = _dataPointStateMap[dpId];
                foreach (var samplingState in dpState.SamplingStates)
                {
                    if (samplingState.IsWithin(rawFaultObservation))
                    {
                        samplingState.AddObservation(rawFaultObservation);
                    }
                    else
                    {
                        // close the observation
                        var closedObservation = samplingState.CloseObservation(dpId);
                        if (closedObservation != null)
                            observations.Add(closedObservation);
                        // initialize the new observation 
                        samplingState.Reset(rawFaultObservation);
                    }

                    // close the observation in a fault state (because it is shut down now)
                    var observation = samplingState.CloseObservation(dpId);
                    if (observation != null)
                        observations.Add(observation);
                }
            }
            return observations;
        }

        /// <summary>
        /// Returns closed downsampled observations in input order, and when isAddRaw is true each
        /// raw observation follows its own closed intervals. The lock is taken per item, so other
        /// calls can interleave between items of rawQueue.
        /// </summary>
        public List<DataObservation> DownsampleObservations(List<DataObservation> rawQueue, bool isAddRaw)
        {
            var downsampledObservations = new List<DataObservation>();
            foreach (var rawObservation in rawQueue)
            {
                lock (_dataPointStateMap)
                {
                    if (_dataPointStateMap.ContainsKey(rawObservation.DataPointId))
                    {
                        // we already know this DataPoint

                        var dpState = _dataPointStateMap[rawObservation.DataPointId];
                        foreach (var samplingState in dpState.SamplingStates)
                        {
                            if (samplingState.IsWithin(rawObservation))
                            {
                                samplingState.AddObservation(rawObservation);
                            }
                            else
                            {
                                // close the observation and add it
                                var observation = samplingState.CloseObservation(rawObservation.DataPointId);
                                // initialize a new observation
                                samplingState.Reset(rawObservation);

                                if (observation != null)
                                    downsampledObservations.Add(observation);
                            }
                        }
                    }
                    else
                    {
                        // init new data point state
                        _dataPointStateMap.Add(rawObservation.DataPointId, new DataPointState(rawObservation));
                    }
                }
                if (isAddRaw)
                    downsampledObservations.Add(rawObservation);
            }
            return downsampledObservations;
        }



    }
}
