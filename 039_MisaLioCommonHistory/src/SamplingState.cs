/*
 * Accumulates one fixed-length interval of raw samples for a single rate and turns it into a
 * time-weighted average with minimum, maximum and last value. Reset aligns a new interval and
 * seeds it from the previous interval's last sample. AddObservation integrates value over time
 * while the status is Ok. CloseObservation adds the remaining tail up to the interval end and
 * divides by the time covered. Callers check IsWithin before each sample and call
 * CloseObservation, then Reset, when a sample falls outside.
 */
using System;
using MisaLio.Common.Dto.History;

namespace MisaLio.Common.History
{
    public class SamplingState
    {
        private const long TICKS_PER_SEC = 10000000L;

        public SamplingRate SamplingRate;

        public DateTime StartTimestamp;
        public ObservationStatusCode StartRawStatus;
        public double StartRawValue;

        public DateTime LastRawTimestamp;
        public ObservationStatusCode LastRawStatus;
        public double LastRawValue;
        /// <summary>
        /// Sum of value times the seconds each value was held. AverageTime counts the seconds that
        /// had a known value and is the divisor.
        /// </summary>
        public double AverageIntegral;
        public double AverageTime;

        public double Min;
        public double Max;

        // indicates whether the minimum and maximum in this observation interval 
        // are known reliable and don't depend on previous observation interval values
        private bool _beginningKnown;

        internal SamplingState(SamplingRate samplingRate)
        {
            SamplingRate = samplingRate;
        }

        public void Reset(DataObservation nextRawObservation)
        {
            // Floors the timestamp to a multiple of the rate's integer value in seconds. For a
            // value of 60, 12:34:56.7 becomes 12:34:00.
            StartTimestamp = new DateTime((nextRawObservation.Timestamp.Ticks / TICKS_PER_SEC / (int)SamplingRate) * ((int)SamplingRate) * TICKS_PER_SEC);
            var lastTimestamp = nextRawObservation.Timestamp;

            // add epsilon to make sure that the next observation timestamp will not intersect with new interval;
            // this is important for 1-sec sampling since last observation falls into the interval before it was closed
            if (nextRawObservation.Timestamp == StartTimestamp) 
            {
                lastTimestamp = StartTimestamp.AddSeconds(0.01);
            }

            // The previous interval's last sample is taken to hold from the start of this
            // interval, so it must be read before the fields below are overwritten.
            StartRawStatus = LastRawStatus;
            if (StartRawStatus == ObservationStatusCode.Ok)
            {
                StartRawValue = LastRawValue;
            }
            else
            {
                StartRawValue = 0;
            }
            LastRawStatus = nextRawObservation.Status;
            LastRawTimestamp = lastTimestamp;
            LastRawValue = nextRawObservation.Value;

            Min = double.MaxValue;
            Max = double.MinValue;

            // Example with a 10-second interval: an Ok previous value of 5 and a first sample at
            // offset 2 give AverageIntegral 10 and AverageTime 10. If the previous status had not
            // been Ok, they would be 0 and 8, which leaves those 2 seconds out of the average.
            var startRawOffsetSec = new TimeSpan(lastTimestamp.Ticks - StartTimestamp.Ticks).TotalSeconds;
            if (StartRawStatus == ObservationStatusCode.Ok)
            {
                Min = Max = StartRawValue;
                AverageIntegral = startRawOffsetSec * StartRawValue;
                AverageTime = (int)SamplingRate;
            }
            else
            {
                AverageIntegral = 0;
                AverageTime = (int)SamplingRate - startRawOffsetSec;
            }

            if (nextRawObservation.Status == ObservationStatusCode.Ok)
            {
                if (LastRawValue < Min)
                    Min = LastRawValue;
                if (Max < LastRawValue)
                    Max = LastRawValue;
            }
        }

        /// <summary>
        /// The interval is half-open, so a sample exactly at the start plus the interval length
        /// belongs to the next interval.
        /// </summary>
        public bool IsWithin(DataObservation nextRawObservation)
        {
            return nextRawObservation.Timestamp < StartTimestamp.AddSeconds((int)SamplingRate);
        }

        public void AddObservation(DataObservation nextRawObservation)
        {
            // Samples that are not later than the last accepted one are ignored, which keeps every
            // integrated duration non-negative.
            if (nextRawObservation.Timestamp <= LastRawTimestamp)
                return;

            if (LastRawStatus == ObservationStatusCode.Ok)
            {
                AverageIntegral += new TimeSpan(nextRawObservation.Timestamp.Ticks - LastRawTimestamp.Ticks).TotalSeconds * LastRawValue;

                if (nextRawObservation.Status == ObservationStatusCode.Ok)
                {
                    LastRawValue = nextRawObservation.Value;

                    if (LastRawValue < Min)
                        Min = LastRawValue;
                    if (Max < LastRawValue)
                        Max = LastRawValue;
                }
                else // non Ok status
                {
                    // The Ok value is counted up to the fault's timestamp, and time after that is
                    // left out until an Ok sample returns.
                    LastRawStatus = ObservationStatusCode.Fault;
                }

                LastRawTimestamp = nextRawObservation.Timestamp;
            }
            else
            {
                if (nextRawObservation.Status == ObservationStatusCode.Ok)
                {
                    // The gap since the fault had no known value, so it comes off the divisor
                    // instead of going into the integral.
                    AverageTime -= new TimeSpan(nextRawObservation.Timestamp.Ticks - LastRawTimestamp.Ticks).TotalSeconds;
                    LastRawValue = nextRawObservation.Value;
                    LastRawStatus = ObservationStatusCode.Ok;

                    if (LastRawValue < Min)
                        Min = LastRawValue;
                    if (Max < LastRawValue)
                        Max = LastRawValue;

                    LastRawTimestamp = nextRawObservation.Timestamp;
                }
            }
        }

        public DataObservation CloseObservation(Guid dataPointId)
        {
            var observation = new DataObservation()
                                  {
                                      SamplingRate = SamplingRate,
                                      DataPointId = dataPointId,
                                      Timestamp = StartTimestamp,
                                      Status = LastRawStatus,
                                  };

            if (LastRawStatus == ObservationStatusCode.Ok)
            {
                observation.LastValue = LastRawValue;
                // Adds the last value, held from LastRawTimestamp to the interval end. Continuing
                // the example, a sample of 7 at offset 2 and 9 at offset 6 give 10 + 28, the tail
                // adds 36, and 74 / 10 gives 7.4.
                observation.Value =
                    (AverageIntegral + 
                     new TimeSpan(
                        StartTimestamp.AddSeconds((int)SamplingRate).Ticks - LastRawTimestamp.Ticks).TotalSeconds * LastRawValue)
                    / AverageTime;
            }
            else
            {
                observation.MinValue = observation.MaxValue = observation.LastValue = observation.Value = 0;
            }

            // Returns null when no Ok value was seen. Either way the first close only sets
            // _beginningKnown, so the earliest interval after creation is never emitted, and each
            // later one with an Ok value is.
            if (Min != double.MaxValue && Max != double.MinValue)
            {
                observation.MinValue = Min;
                observation.MaxValue = Max;

                if (_beginningKnown)
                {
                    return observation;
                }
                else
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
        }
    }
}
