/*
 * Covers the alarm client side. An end-to-end run sends the demo SOAP proxy through the alarm web
 * service to an alarm server process fed by a live data fixture, and three in-process checks test
 * the client state holder, filter serialization and area hierarchy building. The end-to-end test
 * polls GetUpdates with the returned checkpoints until the wanted event appears, acknowledges it,
 * then polls again for the ack event. The server process, its folder and its table are removed in
 * finally, and the web app and live data fixture are disposed.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using MisaLio.Client.Alarm;
using MisaLio.Client.AlarmSoapWebServiceDemo.AlarmSoapWebService;
using MisaLio.Common.Dto.Alarm;
using Xunit;
using State = MisaLio.Client.Alarm.AlarmStateHolder.AlarmState;

namespace MisaLio.Tests
{
    public class AlarmViewerTests
    {
        static readonly Guid Tanks = new Guid("2410463A-00DF-4fa6-B18C-64B6E9AB6FBA"), TankLevel = new Guid("7E68F3B8-5977-4c54-983A-2872975035CA");

        // 005's page against the alarm SOAP service (031) served by the IIS stand-in, on a running alarm server (030)
        // with the shipped Alarms.xml and a table of its own, on a running live data server whose tank level is high.
        [Fact]
        public void DemoProxyGetsTheTankAlarmAndAcknowledgesItThroughTheAlarmSoapService()
        {
            using (var live = new LiveDataServerFixture())
            {
                // 90 is above the shipped limit of 80, so the tank level alarm becomes active.
                live.Sql("UPDATE {0} SET value = 90 WHERE tag = '01'");
                // The event table name is derived from the fixture's own table, so each run writes
                // to a table of its own that is dropped at the end.
                var table = live.Table.Replace("live_data", "alarm_events");
                var folder = Path.Combine(Path.GetTempPath(), table);
                var address = "http://127.0.0.1:" + LiveDataTests.FreePort() + "/AlarmServer";
                var server = LiveDataServerFixture.StartService("030_MisaLioServer", "MisaLio.Server.Alarm.exe", folder, address,
                    "alarm_events", table, "http://127.0.0.1:8701/LiveDataServer", live.Address, "http://127.0.0.1:8702/AlarmServer", address);
                try
                {
                    using (var app = new ClientDataTests.WebApp("031_MisaLioServerAlarmSoapWebService", "AlarmService.asmx", "http://127.0.0.1:8702/AlarmServer", address))
                    {
                        var client = new ServiceSoapClient(new BasicHttpBinding(), new EndpointAddress(app.Url));
                        byte[] checkPoints = null;
                        // Polls up to 120 times at 250 ms, about 30 seconds. checkPoints carries
                        // over between polls, so each poll asks only for events after the last one
                        // seen.
                        Func<AlarmEventType, AlarmEvent> next = type =>
                        {
                            for (int i = 0; i < 120; i++, Thread.Sleep(250))
                            {
                                var updates = ClientDataTests.Call<GetUpdatesCompletedEventArgs>(h => client.GetUpdatesCompleted += h, () => client.GetUpdatesAsync(Tanks.ToString(), checkPoints));
                                // Every poll must report Ok, because this server has no partition
                                // that is down.
                                Assert.Equal((int)AlarmMuxResponseStatus.Ok, updates.Result);
                                checkPoints = updates.checkPointsBytes;
                                var events = new AlarmEventList();
                                events.Deserialize(updates.responseEventBytes);
                                var found = events.FirstOrDefault(e => e.AlarmId == TankLevel && e.ThresholdIndex == 0 && e.EventType == type);
                                if (found != null)
                                    return found;
                            }
                            throw new TimeoutException("no " + type + " event");
                        };
                        var active = next(AlarmEventType.Active);
                        Assert.Equal("Tank level high: 90 (limit 80)", active.Message);

                        // The ack names the active event's id as the one being acknowledged.
                        var acks = new AckSignalList { new AckSignal { AlarmId = TankLevel, GroupId = Tanks, PrimaryAckedAlarmEventId = active.AlarmEventId } };
                        var acked = ClientDataTests.Call<AckCompletedEventArgs>(h => client.AckCompleted += h,
                            () => client.AckAsync(acks.Serialize(), "Acknowledged by AlarmSoapWebServiceDemo", "AlarmSoapWebServiceDemo user"));
                        Assert.Equal((int)AlarmMuxResponseStatus.Ok, acked.Result);
                        Assert.Equal("AlarmSoapWebServiceDemo user", next(AlarmEventType.Ack).AckedBy);
                    }
                }
                finally
                {
                    // The server is killed and given up to five seconds to exit before its folder
                    // is deleted.
                    server.Kill();
                    server.WaitForExit(5000);
                    Directory.Delete(folder, true);
                    live.Sql("DROP TABLE IF EXISTS " + table);
                }
            }
        }

        [Fact]
        public void StateMachineAdvancesOnlyFromTheWaitingStateAndRetreatsOnlyToIt()
        {
            // From WaitingForPriorityLevels, an advance to DefinitionsReceived is ignored while
            // one to ApplyPriorityLevels is taken.
            var holder = new AlarmStateHolder { CurrentState = State.WaitingForPriorityLevels };
            holder.AdvanceState(State.DefinitionsReceived);
            Assert.Equal(State.WaitingForPriorityLevels, holder.CurrentState);
            holder.AdvanceState(State.ApplyPriorityLevels);
            Assert.Equal(State.ApplyPriorityLevels, holder.CurrentState);

            // From WaitingForUpdates, a retreat to RequestDefinitions is ignored while one to
            // RequestUpdates is taken; the next advance then leaves RequestUpdates.
            holder.CurrentState = State.WaitingForUpdates;
            holder.RetreatState(State.RequestDefinitions);
            Assert.Equal(State.WaitingForUpdates, holder.CurrentState);
            holder.RetreatState(State.RequestUpdates);
            Assert.Equal(State.RequestUpdates, holder.CurrentState);
            holder.AdvanceState(State.RequestPriorityLevels);
            Assert.Equal(State.RequestPriorityLevels, holder.CurrentState);
        }

        [Fact]
        public void SavedFiltersComeBackWithTheirPriorities()
        {
            var levels = new PriorityLevelItemList { new PriorityLevelItem("low", 10, 0, 0), new PriorityLevelItem("high", 20, 0, 0) };
            var filter = new AlarmFilter("mine", levels) { IsAcked = false, IsPriority1 = false };
            var copy = new AlarmFilterList();
            // A serialize and deserialize round trip, so the asserts check what a saved filter
            // restores.
            copy.Deserialize(new AlarmFilterList { filter }.Serialize());

            Assert.Equal("mine", copy[0].Title);
            Assert.False(copy[0].IsAcked);
            Assert.True(copy[0].IsUnacked);
            // After the round trip, priorities 10 and 30 pass the filter and 20 does not, and
            // unacked alarms pass while acked ones do not.
            Assert.True(copy[0].IsPriority(10));
            Assert.False(copy[0].IsPriority(20));
            Assert.True(copy[0].IsPriority(30));
        }

        [Fact]
        public void TopologySharesAGroupThatTwoAreasHold()
        {
            var group = new GroupDefinitionItem { GroupId = Guid.NewGuid(), Description = "Boiler" };
            var site = new AreaDefinitionItem { Id = Guid.NewGuid(), Name = "Site" };
            var hall = new AreaDefinitionItem { Id = Guid.NewGuid(), Name = "Hall" };
            site.AlarmGroups.Add(group);
            hall.AlarmGroups.Add(group);
            site.Areas.Add(hall);

            // The dictionary is shared across the whole tree, so a group that two areas hold
            // becomes a single item.
            var item = new AlarmHierarchyItem(site, new System.Collections.Generic.Dictionary<Guid, AlarmHierarchyItem>());

            Assert.False(item.IsAlarmGroup);
            Assert.True(item.Items[0].IsAlarmGroup);
            Assert.Equal("Boiler", item.Items[0].Title);
            // Group items come before sub-areas, so Items[0] is the group and Items[1] is the
            // hall, whose first child is that same item.
            Assert.Same(item.Items[0], item.Items[1].Items[0]);
        }
    }
}
