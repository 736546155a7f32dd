/*
 * Holds one accumulator per downsampling rate for a single data point, six in a fixed order, and
 * seeds all of them from the same first raw observation. GetSamplingState looks one up by rate.
 */
using System;
using MisaLio.Common.Dto.History;

namespace MisaLio.Common.History
{
    public class DataPointState
    {
        /// <summary>
        /// GetSamplingState relies on the order of this array for its indexes, so adding or moving
        /// a rate means changing both.
        /// </summary>
        public SamplingState[] SamplingStates = new SamplingState[]
                                                        {
                                                            new SamplingState(SamplingRate.Second),
                                                            new SamplingState(SamplingRate.TenSeconds),
                                                            new SamplingState(SamplingRate.Minute),
                                                            new SamplingState(SamplingRate.TenMinutes),
                                                            new SamplingState(SamplingRate.Hour),
                                                            new SamplingState(SamplingRate.Day),
                                                        };

        public DataPointState(DataObservation observation)
        {
            foreach (var samplingState in SamplingStates)
            {
                // Each accumulator aligns its interval start to its own rate, so the same
                // observation gives a different start timestamp for each rate.
                samplingState.Reset(observation);
            }
        }

        public SamplingState GetSamplingState(SamplingRate samplingRate)
        {
            switch (samplingRate)
            {
                    case SamplingRate.Second:
                        return SamplingStates[0];
                    case SamplingRate.TenSeconds:
                        return SamplingStates[1];
                    case SamplingRate.Minute:
                        return SamplingStates[2];
                    case SamplingRate.TenMinutes:
                        return SamplingStates[3];
                    case SamplingRate.Hour:
                        return SamplingStates[4];
                    case SamplingRate.Day:
                        return SamplingStates[5];
                // Any rate without an accumulator, such as Raw, is rejected rather than mapped to
                // an index.
                default:
                    throw new ArgumentOutOfRangeException(string.Format("GetSamplingState: invalid samplingRate {0}", samplingRate));
            }
        }
    }
}
