/*
 * Runs the notification dispatcher end to end inside a separate AppDomain, whose configuration is
 * a copy of the service's shipped config with SMTP pointed at an in-process mail sink and the SMS
 * batch template key renamed. The test writes the rule file, starts the sink on a background
 * thread, creates the domain and runs Scenario there with DoCallBack. Scenario and the test
 * exchange only strings through the domain's SetData and GetData, because objects stay in their
 * own domain. Afterwards the test checks the mails the sink kept and the lines appended to the
 * send and ack logs, counting only lines written since it started. The extern alias takes the
 * dispatcher types from the notification assembly under notify::.
 */
extern alias notify;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MisaLio.Common.Dto.Alarm;
using notify::MisaLio.Server.Alarm;
using notify::MisaLio.Server.AlarmNotification;
using Xunit;

namespace MisaLio.Tests
{
    // The notification service's dispatcher and senders, run in an AppDomain whose configuration is the
    // service's shipped App.config, with mail sent to a mail sink in the test.
    public class AlarmNotificationTests
    {
        // Fixed: each AppDomain initializes its own static fields.
        static readonly Guid Heating = new Guid("11111111-0000-0000-0000-000000000001"), Cooling = new Guid("11111111-0000-0000-0000-000000000002"),
            Boiler = new Guid("22222222-0000-0000-0000-000000000001"), Pump = new Guid("22222222-0000-0000-0000-000000000002");
        // A Monday, 10:00 UTC: 11:00 in Berlin, inside "Day" (08-17) and outside "Night" (20-23).
        static readonly DateTime Now = new DateTime(2024, 1, 1, 10, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// {0} and {1} are filled with the Day and Night daySchedule elements, {2} with Heating and
        /// {3} with Cooling. Both groups are subscribed, but only Heating has a rule. Team emails
        /// both contacts and Phones sends SMS to the Day contact. At the test's instant only the
        /// Day contact is on schedule, so the expected tasks name that contact alone. The scenario
        /// shows that the initial timeout of 60 is in seconds: nothing is sent at +59 and
        /// everything is sent at +60.
        /// </summary>
        const string Configuration = @"<alarmNotificationConfiguration xmlns='http://MisaLio/AlarmNotification.xsd'>
  <schedules>
    <schedule name='Day' timeZoneId='Europe/Berlin'><daySchedules>{0}</daySchedules></schedule>
    <schedule name='Night' timeZoneId='Europe/Berlin'><daySchedules>{1}</daySchedules></schedule>
  </schedules>
  <contacts>
    <contact name='Dora' email='dora@example.com' phone='+1 555 0101' scheduleName='Day' />
    <contact name='Nick' email='nick@example.com' scheduleName='Night' />
  </contacts>
  <contactGroups><contactGroup name='Team'><contactGroupItems>
    <contactGroupItem contactName='Dora' /><contactGroupItem contactName='Nick' />
  </contactGroupItems></contactGroup>
  <contactGroup name='Phones'><contactGroupItems><contactGroupItem contactName='Dora' /></contactGroupItems></contactGroup></contactGroups>
  <alarmGroupSubscriptions><alarmGroupSubscription alarmGroupId='{2}' /><alarmGroupSubscription alarmGroupId='{3}' /></alarmGroupSubscriptions>
  <rules>
    <rule alarmGroupId='{2}' description='heating' notificationInitialTimeout='60' notificationInterval='300'><contactNotifications>
      <contactNotification contactGroupName='Team' sendEmail='true' />
      <contactNotification contactGroupName='Phones' sendSms='true' />
    </contactNotifications></rule>
  </rules>
</alarmNotificationConfiguration>";

        /// <summary>
        /// Stands in for the alarm server. Only Ack is implemented: it records one "alarmId eventId
        /// ackedBy message" line per signal and returns the signal count. Every other member
        /// throws, so a dispatcher call to any of them would end the scenario with an exception.
        /// </summary>
        class AlarmServer : IAlarmServer
        {
            public readonly List<string> Acks = new List<string>();
            public int Ack(byte[] ackSignalBytes, string message, string ackedBy)
            {
                var signals = new AckSignalList();
                signals.Deserialize(ackSignalBytes);
                Acks.AddRange(signals.Select(s => s.AlarmId + " " + s.PrimaryAckedAlarmEventId + " " + ackedBy + " " + message));
                return signals.Count;
            }
            public byte[] GetPriorityConfiguration() => throw new NotImplementedException();
            public IAsyncResult BeginGetPriorityConfiguration(AsyncCallback callback, object asyncState) => throw new NotImplementedException();
            public byte[] EndGetPriorityConfiguration(IAsyncResult result) => throw new NotImplementedException();
            public byte[] GetAlarmDefinitions(string alarmGroups) => throw new NotImplementedException();
            public IAsyncResult BeginGetAlarmDefinitions(string alarmGroups, AsyncCallback callback, object asyncState) => throw new NotImplementedException();
            public byte[] EndGetAlarmDefinitions(IAsyncResult result) => throw new NotImplementedException();
            public byte[] GetUpdates(string alarmGroups, ref long lastEventId) => throw new NotImplementedException();
            public IAsyncResult BeginGetUpdates(string alarmGroups, ref long lastEventId, AsyncCallback callback, object asyncState) => throw new NotImplementedException();
            public byte[] EndGetUpdates(ref long lastEventId, IAsyncResult result) => throw new NotImplementedException();
            public IAsyncResult BeginAck(byte[] ackSignalBytes, string message, string ackedBy, AsyncCallback callback, object asyncState) => throw new NotImplementedException();
            public int EndAck(IAsyncResult result) => throw new NotImplementedException();
        }

        /// <summary>
        /// All events share the fixed instant, message and priority 1, so only type, group, alarm
        /// and id vary between them.
        /// </summary>
        static AlarmEvent Event(AlarmEventType type, Guid group, Guid alarm, long id) =>
            new AlarmEvent { EventType = type, GroupId = group, AlarmId = alarm, AlarmEventId = id, Timestamp = Now, Message = "too hot", Priority = 1 };

        /// <summary>
        /// Pending tasks are rendered as "name type" joined by ';', a string that can cross the
        /// AppDomain boundary; no tasks gives "".
        /// </summary>
        static string Tasks(AlarmNotificationDispatcher dispatcher) =>
            string.Join(";", dispatcher.Tasks.Select(t => t.Contact.Name + " " + t.NotificationType));

        // Runs in the service's AppDomain: rules and schedules pick the tasks, due tasks are sent, replies ack.
        static void Scenario()
        {
            // This runs in the notification domain, so the configuration path comes from that
            // domain's data slots and every result is written back to them.
            var domain = AppDomain.CurrentDomain;
            var dispatcher = new AlarmNotificationDispatcher();
            dispatcher.Load(AlarmNotificationConfiguration.LoadFromFile((string)domain.GetData("configuration")));
            var server = new AlarmServer();
            dispatcher.AlarmServer = server;

            // Of these three events only the first matches a rule and a notified type, which
            // yields one email task and one SMS task.
            dispatcher.OnEvents(new[]
            {
                Event(AlarmEventType.Active, Heating, Boiler, 11),
                Event(AlarmEventType.Active, Cooling, Pump, 12), // no rule for Cooling
                Event(AlarmEventType.Faulted, Heating, Boiler, 13), // the rule does not notify faults
            }, Now);
            domain.SetData("selected", Tasks(dispatcher));

            // 59 seconds is below the 60-second initial timeout, so both tasks stay pending; at 60
            // both are sent and removed, which leaves "sent" empty.
            dispatcher.SendDueTasks(Now.AddSeconds(59));
            domain.SetData("beforeTimeout", Tasks(dispatcher));
            dispatcher.SendDueTasks(Now.AddSeconds(60));
            domain.SetData("sent", Tasks(dispatcher));

            // Two active Heating alarms are followed by an ack of the Pump one; the test expects
            // the email and SMS tasks to still be pending after the ack.
            dispatcher.OnEvents(new[] { Event(AlarmEventType.Active, Heating, Pump, 14), Event(AlarmEventType.Active, Heating, Boiler, 15) }, Now);
            dispatcher.OnEvents(new[] { Event(AlarmEventType.Ack, Heating, Pump, 16) }, Now);
            domain.SetData("afterAck", Tasks(dispatcher));
            dispatcher.OnEvents(new[] { Event(AlarmEventType.Active, Heating, Pump, 17) }, Now);
            // This round is sent at once because the new events share the same instant and +60
            // meets the timeout; it produces the mail that counts 2 alarms.
            dispatcher.SendDueTasks(Now.AddSeconds(60));

            // Replies are matched by sender number: the first is the Day contact's phone without
            // spaces, and the second matches no contact, so it yields no ack, as the single ack
            // line asserted shows.
            dispatcher.OnReplies(new List<RawMessage>
            {
                new RawMessage { Sender = "+15550101", Message = "1005 ok" },
                new RawMessage { Sender = "+15550199", Message = "1004" }, // not a contact
            });
            domain.SetData("acks", string.Join(";", server.Acks));
        }

        // Takes mail as an SMTP server does, and keeps each message's text.
        // Takes mail as an SMTP server does, and keeps each message's text, until the listener stops.
        static void MailSink(TcpListener listener, List<string> mails)
        {
            // After the listener is stopped, AcceptTcpClient throws, and the catch ends the
            // background thread quietly.
            try
            {
                // Connections are served one at a time, each until QUIT or until the client closes
                // it.
                while (true)
                    using (var client = listener.AcceptTcpClient())
                    using (var reader = new StreamReader(client.GetStream()))
                    using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        // SMTP clients wait for the 220 greeting before sending a command.
                        writer.WriteLine("220 sink");
                        for (string line; (line = reader.ReadLine()) != null && !line.StartsWith("QUIT");)
                        {
                            // After 354 every line up to a lone "." is message text, headers
                            // included, which is why the test can search it for "Subject:".
                            if (line.StartsWith("DATA"))
                            {
                                writer.WriteLine("354 go on");
                                var text = "";
                                for (string l; (l = reader.ReadLine()) != ".";)
                                    text += l + "\n";
                                // The list is shared with the test thread, which reads it after
                                // the listener stops.
                                lock (mails)
                                    mails.Add(text);
                            }
                            // Every other command, and the end of each DATA block, gets 250.
                            writer.WriteLine("250 ok");
                        }
                        writer.WriteLine("221 bye");
                    }
            }
            catch (Exception)
            {
            }
        }

        [Fact]
        public void RulesAndSchedulesSelectTasksThatAreSentLoggedAndAcknowledged()
        {
            // A unique folder keeps the rule file and config copy of parallel or repeated runs
            // apart.
            var folder = Path.Combine(Path.GetTempPath(), "notification-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var received = new List<string>();
            // Marked as a background thread so that a sink blocked in Accept cannot keep the test
            // process alive.
            new Thread(() => MailSink(listener, received)) { IsBackground = true }.Start();
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            string day = "", night = "";
            // Seven entries per schedule, one for each day of the week, each with the same hours.
            for (int i = 0; i < 7; i++)
            {
                day += "<daySchedule from='8:0:0' to='17:0:0' />";
                night += "<daySchedule from='20:0:0' to='23:0:0' />";
            }
            File.WriteAllText(Path.Combine(folder, "AlarmNotification.xml"), string.Format(Configuration, day, night, Heating, Cooling));
            // The shipped configuration, with mail to the sink and the SMS batch template missing.
            var config = File.ReadAllText(Path.Combine(bin, "MisaLio.Server.AlarmNotification.exe.config"))
                .Replace("<add key=\"SMSMultipleNG\"", "<add key=\"unused\"")
                .Replace("\"EmailSmtpPort\" value=\"8025\"", "\"EmailSmtpPort\" value=\"" + ((IPEndPoint)listener.LocalEndpoint).Port + "\"");
            File.WriteAllText(Path.Combine(folder, "service.config"), config);

            // The service logs under the common application data folder when it exists, otherwise
            // next to the binaries; this mirrors that choice to find the logs.
            var logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "C5\\Data\\");
            var sendLog = Path.Combine(Directory.Exists(logFolder) ? logFolder : bin, "AlarmNotificationSendLog.txt");
            var ackLog = Path.Combine(Directory.Exists(logFolder) ? logFolder : bin, "AlarmNotificationAckLog.txt");
            // Lines already in the logs are counted so the asserts skip output from earlier runs.
            var logged = File.Exists(sendLog) ? File.ReadAllLines(sendLog).Length : 0;
            var ackLogged = File.Exists(ackLog) ? File.ReadAllLines(ackLog).Length : 0;

            // ApplicationBase makes the new domain load the same binaries; ConfigurationFile gives
            // it the edited service config instead of the test's own.
            var domain = AppDomain.CreateDomain("notification", null, new AppDomainSetup { ApplicationBase = bin, ConfigurationFile = Path.Combine(folder, "service.config") });
            try
            {
                domain.SetData("configuration", Path.Combine(folder, "AlarmNotification.xml"));
                // A static method with no captured state is passed, so DoCallBack has no closure
                // to marshal into the other domain.
                domain.DoCallBack(Scenario);

                Assert.Equal("Dora Email;Dora Sms", domain.GetData("selected"));
                Assert.Equal("Dora Email;Dora Sms", domain.GetData("beforeTimeout"));
                Assert.Equal("", domain.GetData("sent"));
                Assert.Equal("Dora Email;Dora Sms", domain.GetData("afterAck"));
                Assert.Equal(Pump + " 17 Dora 1005 ok", domain.GetData("acks"));
            }
            finally
            {
                // The domain is unloaded before the listener stops, so mail sent during the
                // scenario has already reached the sink.
                AppDomain.Unload(domain);
                listener.Stop();
            }

            // OrderBy on a bool puts false first: the single-alarm mail comes at index 0 and the
            // "2 alarms" mail at index 1.
            var mails = received.OrderBy(m => m.Contains("2 alarms")).ToList();
            Assert.Equal(2, mails.Count);
            // Unlicensed: the subject and body say so. Templates from App.config; ack codes count from 1001.
            Assert.Contains("Subject: [Unlicensed] MisaLio: " + AlarmEventType.Active + " alarm Not specified, priority Not specified", mails[0]);
            Assert.Contains("dora@example.com", mails[0]);
            Assert.Contains("Subject: [Unlicensed] MisaLio: 2 alarms", mails[1]);

            // Each log line is cut after its first comma, so the asserts check the fields from the
            // send method onward.
            var sends = File.ReadAllLines(sendLog).Skip(logged).Select(l => l.Substring(l.IndexOf(',') + 1)).ToList();
            // Four sends: an email and an SMS for the first round, then an email and an SMS for
            // the batched round.
            Assert.Equal(4, sends.Count);
            Assert.StartsWith("SendEmail,YES,Dora,dora@example.com,1001,[Unlicensed] MisaLio: " + AlarmEventType.Active + " alarm", sends[0]);
            Assert.StartsWith("SendSms,NO,Dora,+15550101,1001,Simulation(No Live Server): MisaLio: " + AlarmEventType.Active + " Not specified", sends[1]);
            Assert.Contains("Reply 1001 to acknowledge.", sends[1]);
            Assert.StartsWith("SendEmail,YES,Dora,dora@example.com,0,[Unlicensed] MisaLio: 2 alarms", sends[2]);
            // The batched SMS carries ack code 0 and the message reporting the missing template.
            Assert.Equal("SendSms,NO,Dora,+15550101,0,Simulation(No Live Server): Missing application setting: SMSMultipleNG", sends[3]);
            var acks = File.ReadAllLines(ackLog).Skip(ackLogged).ToList();
            Assert.Single(acks);
            Assert.EndsWith(",Dora," + Pump + ",0,1005 ok", acks[0]);
            Directory.Delete(folder, true);
        }
    }
}
