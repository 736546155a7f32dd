/*
 * Tests the alarm server's parts in process against the shipped 030_MisaLioServer folder: the
 * evaluator against the shipped Alarms.xml, batched database writes against the shipped App.config
 * target, and the licence limit on loaded alarms. The AlarmDispatcher is never started. Set and
 * Call reach its private fields and methods by reflection, so each test seeds only the state that
 * the method under test reads. The database test needs the configured PostgreSQL server. The
 * licence test overwrites the server's fixed Alarms.xml and restores it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using MisaLio.Common;
using MisaLio.Common.Dto.Alarm;
using MisaLio.Expression;
using MisaLio.Server.Alarm;
using MisaLio.Server.Licensing;
using Npgsql;
using Xunit;

namespace MisaLio.Tests
{
    public class AlarmServerTests
    {
        /// <summary>
        /// Five levels up from the test binaries, then into the server project folder, where the
        /// shipped Alarms.xml and App.config are read.
        /// </summary>
        static readonly string ServerFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "030_MisaLioServer");
        static readonly Guid TanksGroup = new Guid("2410463A-00DF-4fa6-B18C-64B6E9AB6FBA"), TankLevelAlarm = new Guid("7E68F3B8-5977-4c54-983A-2872975035CA");

        /// <summary>
        /// Reaches only private instance fields; a renamed field makes GetField return null and the
        /// call throw NullReferenceException.
        /// </summary>
        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>
        /// Exceptions thrown by the invoked method arrive wrapped in TargetInvocationException.
        /// </summary>
        static void Call(object target, string method, params object[] args)
        {
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        // The shipped tank level alarm: threshold 0 from TankHighLimit (80) up, deadband 1; threshold 1 up to 0.5.
        [Fact]
        public void EvaluatorRaisesHoldsInDeadbandClearsAndFaultsAndServesUpdatesSinceAnId()
        {
            var config = AlarmConfiguration.LoadFromFile(Path.Combine(ServerFolder, "Alarms.xml"));
            var level = new AlarmSubscription { variableName = "Tag01", itemIds = new List<Guid>() };
            // The limit variable is the first deployment variable of the current deployment state,
            // taken straight from the configuration.
            var variables = new Dictionary<string, IVariable> { { "Tag01", level }, { "TankHighLimit", new DeploymentVariable(config.CurrentDeploymentState.DeploymentVariables[0]) } };
            var symbols = new Dictionary<string, TypeCode> { { "Tag01", TypeCode.Double }, { "TankHighLimit", TypeCode.Double } };
            var definition = config.AlarmDefinitionGroups.Single(g => g.Id == TanksGroup).AlarmDefinitions[0];
            definition.GroupId = TanksGroup;
            var alarm = new AlarmEvaluator(definition, config.MaxMessageLength);
            alarm.RegisterDependencies(symbols, variables);
            alarm.EvaluateBounds(symbols, variables);
            // RegisterDependencies adds the alarm's id to the subscription it reads, which is how
            // a value change is routed to this evaluator.
            Assert.Contains(TankLevelAlarm, level.itemIds);

            var events = new List<AlarmEvent>();
            // Returns only the events this one evaluation added, by skipping the count taken
            // before it.
            Func<double, IEnumerable<AlarmEvent>> evaluate = value =>
            {
                int before = events.Count;
                level.variableValue = new TypedValue(value);
                alarm.EvaluateValue(variables, DateTime.UtcNow, events);
                return events.Skip(before).ToList();
            };
            // Assert.All also passes on an empty sequence, so 50 may produce Inactive events or
            // none.
            Assert.All(evaluate(50), e => Assert.Equal(AlarmEventType.Inactive, e.EventType));
            var raised = Assert.Single(evaluate(85));
            Assert.Equal(AlarmEventType.Active, raised.EventType);
            Assert.Equal(0, raised.ThresholdIndex);
            Assert.Equal("Tank level high: 85 (limit 80)", raised.Message);
            // With limit 80 and deadband 1, the alarm clears only below 79: 79.5 stays active and
            // gives no event, and 78 clears threshold 0.
            Assert.Empty(evaluate(79.5));
            var cleared = Assert.Single(evaluate(78));
            Assert.Equal(AlarmEventType.Inactive, cleared.EventType);
            Assert.Equal(0, cleared.ThresholdIndex);
            // RaiseClearedEvent appends a Faulted event as the newest.
            alarm.RaiseClearedEvent(DateTime.UtcNow, events);
            Assert.Equal(AlarmEventType.Faulted, events.Last().EventType);

            // More events than the ring of 2 thresholds x 4 slots holds; the dispatcher serves the group's events in
            // scope after the client's last id, oldest first.
            for (int i = 0; i < 3; i++)
            {
                evaluate(85);
                evaluate(78);
            }
            var dispatcher = new AlarmDispatcher();
            Set(dispatcher, "alarmGroups", new Dictionary<Guid, AlarmIndex> { { TanksGroup, new AlarmIndex { name = "Tanks", ByItemId = new Dictionary<Guid, AlarmEvaluator> { { TankLevelAlarm, alarm } } } } });
            // One below the raised event's id, so the updates begin with that event.
            long lastEventId = raised.AlarmEventId - 1;
            var updates = new AlarmEventList();
            // The group list is semicolon-separated with a trailing separator, as clients send it.
            updates.Deserialize(dispatcher.GetUpdates(TanksGroup + ";", ref lastEventId));
            var ids = updates.Select(e => e.AlarmEventId).ToList();
            Assert.Equal(ids.OrderBy(id => id), ids);
            Assert.Equal(events.Last().AlarmEventId, ids.Last());
            // lastEventId comes back set to the newest id served, ready for the next call.
            Assert.Equal(events.Last().AlarmEventId, lastEventId);
        }

        // The shipped PostgreSQL target; batches hold one event so that the last one overflows its batch.
        [Fact]
        public void EventsAreWrittenToTheDatabaseInBatches()
        {
            var configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(ServerFolder, "App.config") }, ConfigurationUserLevel.None);
            // Single requires exactly one database target in the shipped configuration.
            var target = (DbTargetConfigurationElement)((IDbTargetConfigurationSection)configuration.GetSectionGroup("DbTargetConfiguration").Sections[0]).DbTargets.Cast<DbTargetConfigurationElement>().Single();
            target.MaxQueryLength = 400;
            var alarmId = Guid.NewGuid();
            var dispatcher = new AlarmDispatcher();
            using (var connection = new NpgsqlConnection(target.ConnectionString))
            {
                connection.Open();
                // These fields stand in for what the dispatcher's start-up would set, so
                // InitializeDatabase and WriteEvents can run without it.
                Set(dispatcher, "dbTargetConfigurationElement", target);
                Set(dispatcher, "dbConnection", connection);
                Set(dispatcher, "alarmConversionEnabled", true);
                Set(dispatcher, "isWriteCommandWithLong", true);
                Call(dispatcher, "InitializeDatabase");
                // Ids below the server's own, so that a server running beside the test keeps its ids.
                var events = new[] { AlarmEventType.Active, AlarmEventType.Ack, AlarmEventType.Inactive }.Select((type, i) => new AlarmEvent { AlarmId = alarmId, GroupId = TanksGroup, EventType = type,
                    AlarmEventId = -(alarmId.GetHashCode() & 0xFFFFFF) * 4L - i, Timestamp = DateTime.UtcNow, Message = "it's high at fe80::1", AckedBy = type == AlarmEventType.Ack ? "tester" : string.Empty }).ToArray();
                var command = connection.CreateCommand();
                // The same parameter serves both the check query and the DELETE in finally.
                command.Parameters.AddWithValue("id", alarmId);
                try
                {
                    Call(dispatcher, "WriteEvents", new object[] { events });
                    // Ids fall as i rises, so descending order lists the events in array order.
                    // Event types appear as stored integers, and the apostrophe and "::" in the
                    // message check that the text is stored unaltered.
                    command.CommandText = "SELECT string_agg(event_type || ':' || acked_by || ':' || message, ',' ORDER BY alarm_event_id DESC) FROM alarm_events WHERE alarm_id = @id";
                    Assert.Equal("1::it's high at fe80::1,2:tester:it's high at fe80::1,0::it's high at fe80::1", command.ExecuteScalar());
                    // A batch that fails (its event is stored already) is dropped alone; the next one is written.
                    var next = new AlarmEvent { AlarmId = alarmId, GroupId = TanksGroup, EventType = AlarmEventType.Active, AlarmEventId = events.Last().AlarmEventId - 1, Timestamp = DateTime.UtcNow, Message = "again" };
                    // events[0] is already stored, so its one-event batch fails; "next" has the
                    // lowest id, so it appears last in the result.
                    Call(dispatcher, "WriteEvents", new object[] { new[] { events[0], next } });
                    Assert.Equal("1::it's high at fe80::1,2:tester:it's high at fe80::1,0::it's high at fe80::1,1::again", command.ExecuteScalar());
                }
                finally
                {
                    // Rows are removed in finally, keyed by this run's fresh alarm id, so other
                    // rows in the table stay.
                    command.CommandText = "DELETE FROM alarm_events WHERE alarm_id = @id";
                    command.ExecuteNonQuery();
                }
            }
        }

        // The server reads Alarms.xml from its fixed folder; the test puts ten alarms there and puts back what was there.
        [Fact]
        public void UnlicensedServerDisablesTheTenthAlarm()
        {
            XNamespace ns = "http://MisaLio/Alarms.xsd";
            var alarms = XDocument.Load(Path.Combine(ServerFolder, "Alarms.xml"));
            var tankLevel = alarms.Descendants(ns + "alarm").First();
            // Copies of the first alarm with fresh ids fill the file up to ten; a file with ten or
            // more is left as it is.
            for (int i = alarms.Descendants(ns + "alarm").Count(); i < 10; i++)
            {
                var copy = new XElement(tankLevel);
                copy.SetAttributeValue("id", Guid.NewGuid());
                tankLevel.Parent.Add(copy);
            }
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MisaLio.Server.Alarm");
            var file = Path.Combine(folder, "Alarms.xml");
            // The existing file, if any, is kept as bytes so the finally block can restore it
            // exactly or delete a file the test created.
            var saved = File.Exists(file) ? File.ReadAllBytes(file) : null;
            Directory.CreateDirectory(folder);
            alarms.Save(file);
            try
            {
                var dispatcher = new AlarmDispatcher();
                // The default licence, used here as the unlicensed case; the collections below are
                // ones LoadAlarmConfig fills.
                Set(dispatcher, "licenseInfo", LicenseManager.CreateDefaultLicense());
                Set(dispatcher, "alarmGroups", new Dictionary<Guid, AlarmIndex>());
                Set(dispatcher, "liveDataItems", new Dictionary<Guid, AlarmSubscription>());
                Set(dispatcher, "unwrittenAlarmEvents", new List<AlarmEvent>());
                Call(dispatcher, "LoadAlarmConfig");
                var groups = new GroupDefinitionItemList();
                // All groups in the file are requested, so the sum counts every alarm that was
                // loaded.
                groups.Deserialize(dispatcher.GetAlarmDefinitions(string.Join(";", alarms.Descendants(ns + "alarmGroup").Select(g => g.Attribute("id").Value))));
                Assert.Equal(9, groups.Sum(g => g.AlarmDefinitions.Count));
            }
            finally
            {
                if (saved == null)
                    File.Delete(file);
                else
                    File.WriteAllBytes(file, saved);
            }
        }
    }
}
