/*
 * Round-trips the common data transfer lists through their Serialize and Deserialize methods and
 * checks which fields come back. Each test fills a list, serializes it to a byte array,
 * deserializes those bytes into a fresh empty instance and compares chosen fields. The assertions
 * therefore describe what the wire format keeps, what it drops and what it fills in by default.
 */
using System;
using System.Collections.Generic;
using MisaLio.Common;
using MisaLio.Common.Dto.Alarm;
using MisaLio.Common.Dto.History;
using MisaLio.Common.Dto.LiveData;
using Xunit;

namespace MisaLio.Tests
{
    public class DtoTests
    {
        [Fact]
        public void AlarmEventsKeepTheFieldsOfTheirType()
        {
            // The second event is an Ack of event 7, the first one. It is given Priority 9 and
            // Value 1 only so the test can show that these fields are not kept for that event
            // type.
            var list = new AlarmEventList
            {
                new AlarmEvent { GroupId = Guid.NewGuid(), AlarmId = Guid.NewGuid(), Timestamp = new DateTime(2026, 1, 2, 3, 4, 5), AlarmEventId = 7,
                    EventType = AlarmEventType.Active, ThresholdIndex = 1, Message = "high", Priority = 3, Value = 42.5 },
                new AlarmEvent { AlarmId = Guid.NewGuid(), AlarmEventId = 8, EventType = AlarmEventType.Ack, ThresholdIndex = 1,
                    Message = "seen", AckedBy = "op", AckedAlarmEventId = 7, Priority = 9, Value = 1 },
            };
            var copy = new AlarmEventList();
            // Deserialize fills the instance it is called on, so the copy starts empty and the
            // count below shows that both events arrived once each.
            copy.Deserialize(list.Serialize());

            Assert.Equal(2, copy.Count);
            Assert.Equal(list[0].GroupId, copy[0].GroupId);
            Assert.Equal(list[0].Timestamp, copy[0].Timestamp);
            Assert.Equal(42.5, copy[0].Value);
            Assert.Equal(3, copy[0].Priority);
            Assert.Equal("op", copy[1].AckedBy);
            Assert.Equal(7, copy[1].AckedAlarmEventId);
            // The Ack event's Priority 9 and Value 1 come back as 0 and 0.0, while the Active
            // event keeps Priority 3 and Value 42.5. Per this test an Ack carries only its
            // acknowledgement fields.
            Assert.Equal(0, copy[1].Priority);
            Assert.Equal(0.0, copy[1].Value);
        }

        [Fact]
        public void LiveDataItemsAndCheckPointsRoundTrip()
        {
            var request = new LiveDataRequestItem { Id = Guid.NewGuid(), DataSourceName = "SqlDemo", TemplateName = "row",
                TemplateParameters = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("id", "1") } };
            var requestCopy = new LiveDataRequestItem();
            // TemplateParameters is a list of pairs and Assert.Equal compares it element by
            // element, so both the order and the content of the parameters must survive.
            requestCopy.Deserialize(request.Serialize());
            Assert.Equal(request.TemplateParameters, requestCopy.TemplateParameters);
            Assert.Equal("row", requestCopy.TemplateName);

            // The three responses cover a double value with no error text, an Int32 value with an
            // error text, and a Bad item with neither value nor text.
            var responses = new LiveDataResponseItemList
            {
                new LiveDataResponseItem { DataSourceName = "SqlDemo", Id = Guid.NewGuid(), ItemStatus = ItemStatusCode.Good, Timestamp = DateTime.UtcNow, Value = new TypedValue(2.5) },
                new LiveDataResponseItem { DataSourceName = "SqlDemo", Id = Guid.NewGuid(), ItemStatus = ItemStatusCode.Warning, Timestamp = DateTime.UtcNow, Value = new TypedValue(3), DataSourceErrorDescription = "stale" },
                new LiveDataResponseItem { DataSourceName = "SqlDemo", Id = Guid.NewGuid(), ItemStatus = ItemStatusCode.Bad, Timestamp = DateTime.UtcNow },
            };
            var responseCopy = new LiveDataResponseItemList();
            responseCopy.Deserialize(responses.Serialize());
            Assert.Equal("SqlDemo", responseCopy[2].DataSourceName);
            Assert.Equal(2.5, responseCopy[0].Value.DoubleValue);
            // A Good item sent without an error description comes back with a null description.
            Assert.Null(responseCopy[0].DataSourceErrorDescription);
            Assert.Equal(3, responseCopy[1].Value.Int32Value);
            Assert.Equal("stale", responseCopy[1].DataSourceErrorDescription);
            Assert.Null(responseCopy[2].Value);
            // The Bad item was sent without a value or a description. It comes back with a null
            // Value and the description Unknown error, so the round trip supplies that text when
            // none was sent.
            Assert.Equal("Unknown error", responseCopy[2].DataSourceErrorDescription);

            var points = new LiveDataCheckPointList
            {
                new LiveDataCheckPoint { PartitionName = "p1", PrimaryLastQueriedCookie = 5, SecondaryLastQueriedCookie = 6, PartitionResponseStatus = 2,
                    DataSourceNames = new Dictionary<string, bool> { { "SqlDemo", true } } },
                new LiveDataCheckPoint { PartitionName = "p2" },
            };
            // p2 has only a name, and its DataSourceNames stays null after the round trip rather
            // than becoming a dictionary.
            var pointsCopy = new LiveDataCheckPointList();
            pointsCopy.Deserialize(points.Serialize());
            // FindByPartitionName looks points up by PartitionName, so these checks do not depend
            // on list order.
            Assert.Equal(6, pointsCopy.FindByPartitionName("p1").SecondaryLastQueriedCookie);
            Assert.True(pointsCopy.FindByPartitionName("p1").DataSourceNames.ContainsKey("SqlDemo"));
            Assert.Null(pointsCopy.FindByPartitionName("p2").DataSourceNames);
        }

        [Fact]
        public void ObservationsRoundTripGroupedByPointAndRate()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            var t = new DateTime(2026, 5, 1, 12, 0, 0);
            // Point a has two Raw observations one second apart, with point b's TenSec observation
            // between them, so the points are interleaved.
            var list = new DataObservationList
            {
                new DataObservation { DataPointId = a, SamplingRate = SamplingRate.Raw, Timestamp = t, Status = ObservationStatusCode.Good, Value = 1, MinValue = 1, MaxValue = 1, LastValue = 1 },
                new DataObservation { DataPointId = b, SamplingRate = SamplingRate.TenSec, Timestamp = t, Status = ObservationStatusCode.Good, Value = 2, MinValue = 1, MaxValue = 3, LastValue = 3 },
                new DataObservation { DataPointId = a, SamplingRate = SamplingRate.Raw, Timestamp = t.AddSeconds(1), Status = ObservationStatusCode.Bad },
            };
            var copy = new DataObservationList();
            copy.Deserialize(list.Serialize());

            Assert.Equal(3, copy.Count);
            // Lookups go by DataPointId instead of index, so the test does not rely on the round
            // trip keeping list order. FindLast returning the Bad observation still requires a's
            // two observations to keep their relative order.
            var tenSec = copy.Find(o => o.DataPointId == b);
            Assert.Equal(SamplingRate.TenSec, tenSec.SamplingRate);
            Assert.Equal(3, tenSec.MaxValue);
            Assert.Equal(ObservationStatusCode.Bad, copy.FindLast(o => o.DataPointId == a).Status);
        }
    }
}
