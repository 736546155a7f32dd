/*
 * Checks that TrendDataBuffer keeps one historical and one live answer and merges them into a
 * single series, history first, only once both have arrived and their sampling rates agree.
 */
using System;
using System.Collections.Generic;
using MisaLio.Client.Trend;
using MisaLio.Common.Dto.History;
using Xunit;

namespace MisaLio.Tests
{
    public class TrendTests
    {
        private static TrendDataEventArgs Result(TrendingDataSource source, SamplingRate rate, params DataObservation[] observations)
        {
            return new TrendDataEventArgs { TrendingDataSource = source, TargetSamplingRate = rate, DataObservations = new List<DataObservation>(observations) };
        }

        [Fact]
        public void BufferMergesHistoryAndLiveOfOneRateOnlyOnceBothAnswered()
        {
            var buffer = new TrendDataBuffer();
            var old = new DataObservation { Value = 1, SamplingRate = SamplingRate.TenSec };
            var recent = new DataObservation { Value = 2, SamplingRate = SamplingRate.TenSec };

            // The historical dispatcher answers with Historical, the buffer files it as History.
            buffer.StoreResults(Result(TrendingDataSource.Historical, SamplingRate.TenSec, old));
            // With only history stored the buffer is incomplete, and merging gives nothing.
            Assert.False(buffer.HaveAllResults);
            Assert.Empty(buffer.GetMergedResults());
            buffer.StoreResults(Result(TrendingDataSource.Live, SamplingRate.TenSec, recent));
            // History comes before live in the merged series.
            Assert.Equal(new[] { old, recent }, buffer.GetMergedResults());

            buffer.StoreResults(Result(TrendingDataSource.Live, SamplingRate.OneMin, recent));
            // A live answer at OneMin no longer matches the TenSec history, so the live part is
            // left out.
            Assert.Equal(new[] { old }, buffer.GetMergedResults());

            // Without history the live rate is not checked.
            buffer.StoreResults(Result(TrendingDataSource.Historical, SamplingRate.TenSec));
            // Empty history gives just the live observations, whatever their rate.
            Assert.Equal(new[] { recent }, buffer.GetMergedResults());

            buffer.Reset();
            Assert.False(buffer.HaveAllResults);
            // A source value outside the known ones, here 7, makes StoreResults throw.
            Assert.Throws<InvalidOperationException>(() => buffer.StoreResults(Result((TrendingDataSource)7, SamplingRate.Raw)));
        }
    }
}
