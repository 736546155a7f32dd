/*
 * Defines the data objects that describe one pending notification to one contact. The shared base
 * holds the contact, the channel, and the timing and retry fields. A single task wraps the details
 * of exactly one alarm, built by its constructor as either an active or a fault event. A multiple
 * task reports several alarms at once: it gathers details in a list that is created lazily, and
 * carries an alarm count supplied by its creator. These classes only hold data; none of them
 * changes the timing or attempt fields after construction.
 */
using System;
using System.Collections.Generic;

using MisaLio.Common.Dto.Alarm;

namespace MisaLio.Server.AlarmNotification
{
    /// <summary>
    /// Every field is public and set by the derived constructors. Contact must be non-null, because
    /// every ToString override reads Contact.Name.
    /// </summary>
    public abstract class NotificationTaskBase
    {
        public Contact Contact;
        public NotificationType NotificationType;

        /// <summary>
        /// When a task was created or last sent, how long to wait, and how many sends remain;
        /// nothing in these classes updates them.
        /// </summary>
        public DateTime NotificationTimestamp;
        public TimeSpan NotificationTimeout;
        public int AttemptsLeft;
    }

    public class AlarmNotificationDetails
    {
        public AlarmEventType AlarmEventType;
        public Guid AlarmId;
        public long AlarmEventId;
        /// <summary>
        /// The -1 defaults are always overwritten by the constructor. -1 therefore means "not
        /// applicable" only when a caller passes it, as the fault task does.
        /// </summary>
        public int Priority = -1;
        public DateTime AlarmTimestamp;
        public string Message = string.Empty;
        public int AckCode = -1;

        public AlarmNotificationDetails(AlarmEventType alarmEventType, Guid alarmId, long alarmEventId, int priority,
            DateTime alarmTimestamp, string message, int ackCode)
        {
            AlarmEventType = alarmEventType;
            AlarmId = alarmId;
            AlarmEventId = alarmEventId;
            Priority = priority;
            AlarmTimestamp = alarmTimestamp;
            Message = message;
            AckCode = ackCode;
        }
    }
    public abstract class SingleNotificationTaskBase : NotificationTaskBase
    {
        public AlarmNotificationDetails AlarmNotificationDetails;
    }

    public class SingleActiveNotificationTask : SingleNotificationTaskBase
    {
        public SingleActiveNotificationTask(Guid alarmId, long alarmEventId, int priority,
            DateTime alarmTimestamp, string message, int ackCode,
            Contact contact, NotificationType notificationType,
            DateTime notificationTimestamp, TimeSpan notificationTimeout, int attemptsLeft)
        {
            // Fixes the event type to Active; the caller supplies the priority, the message and
            // the ack code.
            AlarmNotificationDetails = new AlarmNotificationDetails(AlarmEventType.Active,
                alarmId, alarmEventId, priority, alarmTimestamp, message, ackCode);
            Contact = contact;
            NotificationType = notificationType;
            NotificationTimestamp = notificationTimestamp;
            NotificationTimeout = notificationTimeout;
            AttemptsLeft = attemptsLeft;
        }

        public override string ToString()
        {
            return string.Format("Single Notification Task for AlarmID {0} Alarm Timestamp {1} Notification Timestamp {2} Sent to {3}. AckCode: {4}. Message: {5}",
                AlarmNotificationDetails.AlarmId,
                AlarmNotificationDetails.AlarmTimestamp,
                NotificationTimestamp,
                Contact.Name,
                AlarmNotificationDetails.AckCode,
                AlarmNotificationDetails.Message);
        }
    }
    public class SingleFaultNotificationTask : SingleNotificationTaskBase
    {
        public SingleFaultNotificationTask(Guid alarmId, long alarmEventId, DateTime alarmTimestamp,
            Contact contact, NotificationType notificationType,
            DateTime notificationTimestamp, TimeSpan notificationTimeout, int attemptsLeft)
        {
            // A fault carries no priority, message or ack code, so it stores -1, an empty string
            // and -1.
            AlarmNotificationDetails = new AlarmNotificationDetails(AlarmEventType.Faulted,
                alarmId, alarmEventId, -1, alarmTimestamp, string.Empty, -1);
            Contact = contact;
            NotificationType = notificationType;
            NotificationTimestamp = notificationTimestamp;
            NotificationTimeout = notificationTimeout;
            AttemptsLeft = attemptsLeft;
        }
        public override string ToString()
        {
            return string.Format("Single Notification Task for AlarmID {0} Alarm Timestamp {1} Notification Timestamp {2} Sent to {3}",
                AlarmNotificationDetails.AlarmId,
                AlarmNotificationDetails.AlarmTimestamp,
                NotificationTimestamp,
                Contact.Name);
        }
    }

    /// <summary>
    /// Bundles several alarms into one notification for a contact.
    /// </summary>
    public class MultipleNotificationTask : NotificationTaskBase
    {
        /// <summary>
        /// Stays null until the first call to AddAlarmNotificationDetails, so readers must check it
        /// for null.
        /// </summary>
        public List<AlarmNotificationDetails> AlarmNotificationsDetailsCollection = null;
        /// <summary>
        /// Set by the caller and never synced with the list, so it can differ from the list's
        /// Count.
        /// </summary>
        public int AlarmCount = 0;
        public MultipleNotificationTask(Contact contact, NotificationType notificationType, int alarmCount)
        {
            Contact = contact;
            NotificationType = notificationType;
            AlarmCount = alarmCount;

            // Every new batch starts with the current UTC time, a zero timeout and three attempts,
            // whatever the caller intends.
            NotificationTimestamp = DateTime.UtcNow;
            NotificationTimeout = new TimeSpan(0);
            AttemptsLeft = 3;     
        }

        public void AddAlarmNotificationDetails(AlarmNotificationDetails anDetails)
        {
            if (AlarmNotificationsDetailsCollection == null)
            {
                AlarmNotificationsDetailsCollection = new List<AlarmNotificationDetails>();
            }
            AlarmNotificationsDetailsCollection.Add(anDetails);
        }

        public override string ToString()
        {
            return string.Format("Multiple Notification Task for AlarmCount {0} Notification Timestamp {1} Sent to {2}",
                AlarmCount,
                NotificationTimestamp,
                Contact.Name);
        }
    }
}
