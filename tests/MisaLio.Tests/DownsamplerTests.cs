/*
 * Checks DownsamplerEngine, which turns raw observations into one-second, ten-second and
 * one-minute rows. Through Refresh, it also reports points that are no longer listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaLio.Common.Dto.History;
using MisaLio.Common.History;
using Xunit;

namespace MisaLio.Tests
{
    public class DownsamplerTests
    {
        [Fact]
        public void AveragesOverOneSecondTenSecondsAndOneMinute()
        {
            var id = Guid.NewGuid();
            var start = new DateTime(2026, 1, 1, 0, 0, 0);
            var raw = new List<DataObservation>();
            // value 10 for the first 90 s, then 20; a sample every 500 ms for 130 s
            for (int i = 0; i <= 260; i++)
                raw.Add(new DataObservation { DataPointId = id, SamplingRate = SamplingRate.Raw, Status = ObservationStatusCode.Good,
                    Timestamp = start.AddMilliseconds(500 * i), Value = i < 180 ? 10 : 20 });

            // The result holds only downsampled rows, none at the raw rate.
            var result = new DownsamplerEngine().DownsampleObservations(raw, false);

            Assert.DoesNotContain(result, o => o.SamplingRate == SamplingRate.Raw);
            var seconds = result.Where(o => o.SamplingRate == SamplingRate.OneSec).ToList();
            Assert.Equal(10, seconds.Single(o => o.Timestamp == start.AddSeconds(5)).Value, 6);
            Assert.Equal(20, seconds.Single(o => o.Timestamp == start.AddSeconds(100)).Value, 6);

            var tens = result.Where(o => o.SamplingRate == SamplingRate.TenSec).ToList();
            // The interval from 90 s has a min of 10, so the last 10 before the change counts in
            // it; that is why its average of 19.99 sits just below 20.
            var change = tens.Single(o => o.Timestamp == start.AddSeconds(90));
            Assert.Equal(19.99, change.Value, 6);
            Assert.Equal(10, change.MinValue);
            Assert.Equal(20, change.MaxValue);
            Assert.Equal(20, change.LastValue);
            Assert.Equal(10, tens.Single(o => o.Timestamp == start.AddSeconds(50)).Value, 6);

            // the first interval of each rate starts mid-way and is not reported
            Assert.DoesNotContain(tens, o => o.Timestamp == start);
            // Only the interval from 60 s is reported. It has 10 from 60 to 90 s and 20 from 90 to
            // 120 s, which averages 15; the interval from 120 s ends after the data.
            var minute = result.Where(o => o.SamplingRate == SamplingRate.OneMin).Single();
            Assert.Equal(start.AddMinutes(1), minute.Timestamp);
            Assert.Equal((30 * 10 + 30 * 20) / 60.0, minute.Value, 2);
        }

        [Fact]
        public void IntervalRecoversAfterABadSample()
        {
            var id = Guid.NewGuid();
            var start = new DateTime(2026, 1, 1, 0, 0, 0);
            var raw = new List<DataObservation>();
            // value 10 every 500 ms for 40 s; the samples at 21.0 s and 21.5 s are Bad
            for (int i = 0; i <= 80; i++)
                raw.Add(new DataObservation { DataPointId = id, SamplingRate = SamplingRate.Raw, Timestamp = start.AddMilliseconds(500 * i), Value = 10,
                    Status = i == 42 || i == 43 ? ObservationStatusCode.Bad : ObservationStatusCode.Good });

            // Samples 42 and 43 are at 21.0 s and 21.5 s, inside the interval from 20 s. That
            // interval must still come out Good with an average of 10.
            var interval = new DownsamplerEngine().DownsampleObservations(raw, false).Single(o => o.SamplingRate == SamplingRate.TenSec && o.Timestamp == start.AddSeconds(20));
            Assert.Equal(ObservationStatusCode.Good, interval.Status);
            Assert.Equal(10, interval.Value, 6);
        }

        [Fact]
        public void RemovedPointGetsAFaultObservation()
        {
            var engine = new DownsamplerEngine();
            var id = Guid.NewGuid();
            // One Good sample makes the point known to the engine.
            engine.DownsampleObservations(new List<DataObservation> { new DataObservation { DataPointId = id, Status = ObservationStatusCode.Good, Timestamp = DateTime.UtcNow } }, true);
            // Refresh with no current ids gives exactly one Bad observation for the point, and a
            // second Refresh gives none, so the fault is reported only once.
            var faults = engine.Refresh(new Guid[0]);
            Assert.Equal(ObservationStatusCode.Bad, faults.Single().Status);
            Assert.Empty(engine.Refresh(new Guid[0]));
        }
    }
}
