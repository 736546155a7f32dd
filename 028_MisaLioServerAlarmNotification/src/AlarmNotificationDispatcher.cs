/*
 * The core of the alarm notification service. Start loads the licence and AlarmNotification.xml from
 * the working folder and starts a thread that, once a second, reads the alarm events of the
 * subscribed alarm groups since the last event id from the alarm server (IAlarmServer, endpoint
 * "defaultAlarmServer" of the application configuration), sends the tasks that are due and reads
 * the SMS replies. Events raised before the service connected are not notified.
 * Each Active event, and each Faulted event of a rule with notifyFaulted, that a rule selects (by
 * alarm group and alarm id; an empty id selects all) becomes one task per contact of the rule's
 * contact groups whose schedule is on, and per channel (e-mail, SMS). A task is due when its
 * timeout has passed since its timestamp: the rule's notificationInitialTimeout at first, its
 * notificationInterval after a failed send, until its attempts are used up. An Ack event of the
 * alarm drops its pending tasks. Several tasks due at once for one contact and channel go out as one
 * MultipleNotificationTask. An SMS reply from a contact's phone that holds the ack code of an active
 * event acknowledges that alarm through IAlarmServer.Ack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;

using MisaLio.Common.Dto.Alarm;
using MisaLio.Server.Alarm;
using MisaLio.Server.Diagnostics;
using MisaLio.Server.Licensing;

namespace MisaLio.Server.AlarmNotification
{
    /// <summary>
    /// Run calls OnEvents, SendDueTasks and ReadReplies in that order on its thread once per pass.
    /// OnEvents, SendDueTasks and OnReplies are public and take their time or input as parameters,
    /// so they can also be driven directly with chosen values.
    /// </summary>
    public class AlarmNotificationDispatcher
    {
        public const string ConfigurationFileName = "AlarmNotification.xml";
        public const string AlarmServerEndpointName = "defaultAlarmServer";
        /// <summary>
        /// Milliseconds that Run waits on stopEvent between passes. Setting stopEvent ends the wait
        /// at once.
        /// </summary>
        private const int PollInterval = 1000;

        /// <summary>
        /// Set by Connect to a channel made from channelFactory. Run, Connect and OnReplies call
        /// the alarm server through it.
        /// </summary>
        public IAlarmServer AlarmServer;
        /// <summary>
        /// Holds pending single and merged tasks. Within this class a task leaves only through
        /// Remove, on an Ack event in OnEvents or after a send in SendDueTasks.
        /// </summary>
        public readonly List<NotificationTaskBase> Tasks = new List<NotificationTaskBase>();

        private AlarmNotificationConfiguration configuration;
        private ChannelFactory<IAlarmServer> channelFactory;
        /// <summary>
        /// Filled by id on each Connect and never cleared. Load passes this dictionary and
        /// priorityLevels to both senders.
        /// </summary>
        private readonly Dictionary<Guid, AlarmDefinitionItem> alarmDefinitions = new Dictionary<Guid, AlarmDefinitionItem>();
        private readonly Dictionary<int, PriorityLevelItem> priorityLevels = new Dictionary<int, PriorityLevelItem>();
        /// <summary>
        /// Holds each task's retry interval, taken from its rule's notificationInterval. A
        /// MultipleNotificationTask gets no entry, so after a failed send it keeps the timeout it
        /// already has.
        /// </summary>
        private readonly Dictionary<NotificationTaskBase, TimeSpan> retryIntervals = new Dictionary<NotificationTaskBase, TimeSpan>();
        /// <summary>
        /// Maps each ack code issued for an Active event to that event. Entries leave only when an
        /// Ack event of the same alarm arrives.
        /// </summary>
        private readonly Dictionary<int, AlarmEvent> ackCodes = new Dictionary<int, AlarmEvent>();
        private readonly ModemConnection modemConnection = new ModemConnection();
        private NotificationSenderBase smtpSender;
        private NotificationSenderBase smsSender;
        private bool connected;
        private long lastEventId;
        /// <summary>
        /// The last ack code issued. The first Active event gets 1001, the next 1002, and so on for
        /// the life of the object.
        /// </summary>
        private int lastAckCode = 1000;
        private Thread thread;
        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);

        public void Start()
        {
            // Load runs before the thread starts, so configuration and both senders exist before
            // Run first reads them.
            Load(AlarmNotificationConfiguration.LoadFromFile(ConfigurationFileName));
            // Reset so that a Start after Stop runs the loop again instead of leaving it at once.
            stopEvent.Reset();
            thread = new Thread(Run) { IsBackground = true, Name = "AlarmNotificationDispatcher" };
            thread.Start();
        }

        public void Stop()
        {
            // Set before Join so Join can return: Run's WaitOne returns at once when the event is
            // set, though a pass already under way finishes first.
            stopEvent.Set();
            if (thread != null)
                thread.Join();
            thread = null;
            // Taken under the same lock that ReadReplies holds around the modem.
            lock (modemConnection)
                modemConnection.Close();
            smtpSender?.Dispose();
            smsSender?.Dispose();
            channelFactory?.Abort();
        }

        /// <summary>
        /// Takes the configuration and the licence, and makes the e-mail and SMS senders.
        /// </summary>
        public void Load(AlarmNotificationConfiguration alarmNotificationConfiguration)
        {
            // The licence is read first because both senders take it.
            // FeatureFlags.AlarmNotification is static, so the latest Load sets it for the whole
            // process.
            LicenseInfo license = LoadLicense();
            FeatureFlags.AlarmNotification = license.AlarmNotification;
            configuration = alarmNotificationConfiguration;
            smtpSender = new SmtpNotificationSender(alarmDefinitions, priorityLevels, license);
            smsSender = new ModemSmsNotifier(alarmDefinitions, priorityLevels, modemConnection, license);
            // Rules and Contacts must be non-null here, because their Length is read.
            TraceUtil.Info("Alarm notification configuration: {0} rules, {1} contacts, alarm groups {2}",
                configuration.Rules.Length, configuration.Contacts.Length, configuration.AlarmGroupSubscriptionIds);
        }

        private static LicenseInfo LoadLicense()
        {
            try
            {
                LicenseInfo info = LicenseManager.LoadLicense(LicenseManager.LicenseFilePath, LicenseManager.PublicKeyXml);
                TraceUtil.Info("AlarmNotification license: {0}", info);
                // A trial licence is accepted without an expiry check. Any other licence is
                // accepted only while DateTime.UtcNow is not past GetExpiryDate().
                if (info.IsTrial || DateTime.UtcNow <= info.GetExpiryDate())
                    return info;
                TraceUtil.Error("License has expired on {0}.", info.ExpiryDate);
            }
            catch (Exception ex)
            {
                TraceUtil.Error("AlarmNotification license retrieval failed. Reason: {0} Notifications are sent as unlicensed.", ex.Message);
            }
            // Reached after an expired licence or any exception while loading. Load then works
            // with the licence from CreateDefaultLicense.
            return LicenseManager.CreateDefaultLicense();
        }

        private void Run()
        {
            // WaitOne returns false after the poll interval and true once stopEvent is set. Each
            // pass therefore starts a second after the previous one ends, not on a fixed
            // one-second beat.
            while (!stopEvent.WaitOne(PollInterval))
            {
                try
                {
                    // On the first pass, and after any failure in this block, the channel and
                    // definitions are built again before updates are read.
                    if (!connected)
                        Connect();
                    var events = new AlarmEventList();
                    // lastEventId is passed by ref so the server can move it on. Connect keeps it
                    // when it is non-zero, so after a reconnect reading goes on from the same id.
                    events.Deserialize(AlarmServer.GetUpdates(configuration.AlarmGroupSubscriptionIds, ref lastEventId));
                    OnEvents(events, DateTime.UtcNow);
                }
                catch (Exception ex)
                {
                    // Any failure here, whether connecting or reading, forces a full Connect on
                    // the next pass.
                    connected = false;
                    TraceUtil.Error("Cannot read alarm updates: {0}", ex.Message);
                }
                // A separate try lets sending and SMS reading still run while the alarm server
                // cannot be reached, so tasks already queued still go out.
                try
                {
                    SendDueTasks(DateTime.UtcNow);
                    ReadReplies();
                }
                catch (Exception ex)
                {
                    TraceUtil.Error("Alarm notification failed: {0}", ex.ToString());
                }
            }
        }

        private void Connect()
        {
            // Drops the factory of an earlier connection before a new one is made from the named
            // endpoint.
            channelFactory?.Abort();
            channelFactory = new ChannelFactory<IAlarmServer>(AlarmServerEndpointName);
            AlarmServer = channelFactory.CreateChannel();
            var groups = new GroupDefinitionItemList();
            groups.Deserialize(AlarmServer.GetAlarmDefinitions(configuration.AlarmGroupSubscriptionIds));
            // Definitions are merged into the map by id. Entries the server no longer returns stay
            // in the map.
            foreach (GroupDefinitionItem group in groups)
                foreach (AlarmDefinitionItem definition in group.AlarmDefinitions)
                    alarmDefinitions[definition.Id] = definition;
            var priorities = new PriorityLevelItemList();
            priorities.Deserialize(AlarmServer.GetPriorityConfiguration());
            foreach (PriorityLevelItem priority in priorities)
                priorityLevels[priority.Value] = priority;
            // On the first connection only, one GetUpdates call is made and its result discarded.
            // This takes the lastEventId it returns by ref, so older events are never turned into
            // tasks.
            if (lastEventId == 0)
                AlarmServer.GetUpdates(configuration.AlarmGroupSubscriptionIds, ref lastEventId);
            // Set only after every call above has succeeded. An exception leaves it false, and Run
            // tries again on the next pass.
            connected = true;
            TraceUtil.Info("Connected to the alarm server: {0} alarms, {1} priority levels, last event {2}",
                alarmDefinitions.Count, priorityLevels.Count, lastEventId);
        }

        /// <summary>
        /// Turns the events into tasks for the contacts that the rules and their schedules select at utcNow.
        /// </summary>
        public void OnEvents(IEnumerable<AlarmEvent> events, DateTime utcNow)
        {
            foreach (AlarmEvent e in events)
            {
                // An Ack drops every pending single task whose details carry this alarm id,
                // whatever event made it, and every ack code held for the alarm.
                if (e.EventType == AlarmEventType.Ack)
                {
                    // ToList copies the matches first, because Remove changes Tasks while it would
                    // otherwise be enumerated.
                    foreach (var task in Tasks.OfType<SingleNotificationTaskBase>().Where(t => t.AlarmNotificationDetails.AlarmId == e.AlarmId).ToList())
                        Remove(task);
                    foreach (int code in ackCodes.Where(p => p.Value.AlarmId == e.AlarmId).Select(p => p.Key).ToList())
                        ackCodes.Remove(code);
                    continue;
                }
                // Event types other than Ack, Active and Faulted neither make nor drop tasks.
                if (e.EventType != AlarmEventType.Active && e.EventType != AlarmEventType.Faulted)
                    continue;
                // Faulted tasks carry -1 because no code is issued for them. An Active event gets
                // its code before any rule is checked, so a reply with that code can acknowledge
                // the alarm even if no rule selects it.
                int ackCode = -1;
                if (e.EventType == AlarmEventType.Active)
                    ackCodes[ackCode = ++lastAckCode] = e;

                foreach (Rule rule in configuration.Rules)
                {
                    // Guid.Empty in AlarmGroupId or AlarmId matches anything. For example, a set
                    // group with an empty id selects every alarm of that group.
                    if ((rule.AlarmGroupId != Guid.Empty && rule.AlarmGroupId != e.GroupId) ||
                        (rule.AlarmId != Guid.Empty && rule.AlarmId != e.AlarmId) ||
                        (e.EventType == AlarmEventType.Faulted && !rule.NotifyFaulted))
                        continue;
                    foreach (ContactNotification notification in rule.ContactNotifications)
                        foreach (ContactGroupItem item in notification.ContactGroup.ContactGroupItems)
                            foreach (NotificationType type in notification.GetNotificationTypes())
                            {
                                Contact contact = item.Contact;
                                // A contact outside its schedule at utcNow gets no task for this
                                // event, even if the schedule turns on later. A contact reached
                                // twice, through two rules or two contact groups, gets one task
                                // per channel and event id.
                                if (!contact.Schedule.IsInSchedule(utcNow) || Tasks.OfType<SingleNotificationTaskBase>().Any(t =>
                                        t.Contact == contact && t.NotificationType == type && t.AlarmNotificationDetails.AlarmEventId == e.AlarmEventId))
                                    continue;
                                // The first send waits NotificationInitialTimeout seconds from
                                // utcNow. A value of 0 makes the task due at the next
                                // SendDueTasks.
                                TimeSpan timeout = TimeSpan.FromSeconds(rule.NotificationInitialTimeout);
                                NotificationTaskBase task = e.EventType == AlarmEventType.Active
                                    ? new SingleActiveNotificationTask(e.AlarmId, e.AlarmEventId, e.Priority, e.Timestamp, e.Message, ackCode,
                                        contact, type, utcNow, timeout, notification.Attempts)
                                    : (NotificationTaskBase)new SingleFaultNotificationTask(e.AlarmId, e.AlarmEventId, e.Timestamp,
                                        contact, type, utcNow, timeout, notification.Attempts);
                                Tasks.Add(task);
                                // Stored here so SendDueTasks can find this rule's interval for
                                // the task after a failed send.
                                retryIntervals[task] = TimeSpan.FromSeconds(rule.NotificationInterval);
                                TraceUtil.Info("Rule {0}: {1}", rule.Description, task);
                            }
                }
            }
        }

        /// <summary>
        /// Sends the tasks that are due at utcNow, one message per contact and channel.
        /// </summary>
        public void SendDueTasks(DateTime utcNow)
        {
            // A task is due when its timestamp plus timeout is at or before utcNow. For example, a
            // timestamp of 10:00:00 with a 30 s timeout is due from 10:00:30.
            var due = Tasks.Where(t => t.NotificationTimestamp + t.NotificationTimeout <= utcNow).ToList();
            foreach (var group in due.GroupBy(t => Tuple.Create(t.Contact, t.NotificationType)))
            {
                NotificationTaskBase task = group.First();
                var details = group.OfType<SingleNotificationTaskBase>().Select(t => t.AlarmNotificationDetails).ToList();
                // Two or more single tasks for one contact and channel are replaced by one
                // MultipleNotificationTask holding all their details. From then on they are sent,
                // retried and dropped together.
                if (details.Count > 1)
                {
                    var multiple = new MultipleNotificationTask(task.Contact, task.NotificationType, details.Count);
                    details.ForEach(multiple.AddAlarmNotificationDetails);
                    foreach (var single in group.OfType<SingleNotificationTaskBase>())
                        Remove(single);
                    Tasks.Add(task = multiple);
                }
                NotificationSenderBase sender = task.NotificationType == NotificationType.Email ? smtpSender : smsSender;
                // A successful send removes the task; only a failed send spends an attempt. With
                // Attempts 3, failures leave 2, then 1, then 0, and the task is dropped after the
                // third failed send.
                if (sender.SendTask(task) || --task.AttemptsLeft <= 0)
                {
                    Remove(task);
                    continue;
                }
                // The next try is timed from this failed send, not from the task's first
                // timestamp.
                task.NotificationTimestamp = utcNow;
                TimeSpan interval;
                if (retryIntervals.TryGetValue(task, out interval))
                    task.NotificationTimeout = interval;
            }
        }

        /// <summary>
        /// Keeps Tasks and retryIntervals in step. Every removal in this class goes through here.
        /// </summary>
        private void Remove(NotificationTaskBase task)
        {
            Tasks.Remove(task);
            retryIntervals.Remove(task);
        }

        private void ReadReplies()
        {
            List<RawMessage> replies;
            lock (modemConnection)
            {
                // While the modem is not open, no replies are read on this pass.
                if (!modemConnection.VerifyModemConnectionOpen())
                    return;
                try
                {
                    replies = modemConnection.ReadMessages();
                    // Messages are deleted right after they are read, so each reply is handled
                    // once. A failure in either call closes the modem.
                    modemConnection.DeleteMessages();
                }
                catch (Exception ex)
                {
                    TraceUtil.Error("Cannot read SMS replies: {0}", ex.Message);
                    modemConnection.Close();
                    return;
                }
            }
            // Called outside the lock, so the alarm server call in OnReplies does not hold the
            // modem.
            OnReplies(replies);
        }

        /// <summary>
        /// Acknowledges the alarms whose ack codes the contacts' SMS replies hold.
        /// </summary>
        public void OnReplies(IEnumerable<RawMessage> replies)
        {
            foreach (RawMessage reply in replies)
            {
                NotificationLog.WriteReceive(reply.Sender, reply.Message);
                // Keeps only the digits and puts a plus in front, so "+12 345-678" becomes
                // "+12345678". A contact matches only if its Phone is stored in exactly that form.
                string phone = "+" + Regex.Replace(reply.Sender ?? string.Empty, @"[^\d]", string.Empty);
                Contact contact = configuration.Contacts.FirstOrDefault(c => c.Phone == phone);
                // The first run of digits is taken as the code: "ok 1004" gives 1004, and "1,004"
                // gives 1. A run too long for int fails TryParse, and the reply is only logged.
                Match code = Regex.Match(reply.Message ?? string.Empty, @"\d+");
                int ackCode;
                AlarmEvent e;
                // Any contact in the configuration may acknowledge any alarm holding an issued
                // code, whether or not a task was sent to that contact.
                if (contact == null || !code.Success || !int.TryParse(code.Value, out ackCode) || !ackCodes.TryGetValue(ackCode, out e))
                {
                    TraceUtil.Warning("SMS reply from {0} acknowledges no alarm: {1}", reply.Sender, reply.Message);
                    continue;
                }
                var signals = new AckSignalList();
                // Both the primary and secondary acked event ids are the Active event that issued
                // the code.
                signals.Add(new AckSignal
                {
                    GroupId = e.GroupId,
                    AlarmId = e.AlarmId,
                    ThresholdIndex = e.ThresholdIndex,
                    PrimaryAckedAlarmEventId = e.AlarmEventId,
                    SecondaryAckedAlarmEventId = e.AlarmEventId
                });
                // Uses the AlarmServer channel made by an earlier Connect. The code stays in
                // ackCodes until the Ack event comes back through GetUpdates.
                AlarmServer.Ack(signals.Serialize(), reply.Message, contact.Name);
                NotificationLog.WriteAck(contact.Name, reply.Message, e.AlarmId, e.ThresholdIndex);
            }
        }
    }

    /// <summary>
    /// Features that the licence turns on.
    /// </summary>
    public static class FeatureFlags
    {
        /// <summary>
        /// Set by Load from the licence.
        /// </summary>
        public static bool AlarmNotification;
    }

    public enum NotificationLogAction
    {
        SendEmail,
        SendSms
    }
}
