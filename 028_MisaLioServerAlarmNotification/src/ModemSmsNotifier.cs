/*
 * Sends notification tasks as SMS through a shared modem connection. SendTask chooses a text
 * template from the type of task and adds a simulation prefix when the alarm-notification feature
 * is off. It then cuts the text to the maximum length and sends it while holding the connection's
 * lock. Every task of a known type is then logged with whether it was actually sent.
 */
using System;
using System.Collections.Generic;

using MisaLio.Server.Diagnostics;
using MisaLio.Server.Licensing;

namespace MisaLio.Server.AlarmNotification
{
    class ModemSmsNotifier : NotificationSenderBase
    {
        /// <summary>
        /// Shared with other users of the connection, so every use must hold its lock.
        /// </summary>
        protected ModemConnection modemConnection = null;

        protected int maxMessageLength = 160;

        public ModemSmsNotifier(Dictionary<Guid, MisaLio.Common.Dto.Alarm.AlarmDefinitionItem> alarmDefinitionsCache,
            Dictionary<int, MisaLio.Common.Dto.Alarm.PriorityLevelItem> priorityLevelsCache,
            ModemConnection modemConnection,
            LicenseInfo licenseInfo)
            : base(alarmDefinitionsCache, priorityLevelsCache, licenseInfo)
        {
            // The 160 default is passed by reference so that the SMSMaximumMessageLength setting
            // can replace it.
            AppSettingReader.ReadInt("SMSMaximumMessageLength", ref maxMessageLength);
            this.modemConnection = modemConnection;            
        }

        /// <summary>
        /// Returns true even when the modem was closed or the send failed, because the task was
        /// still logged as not sent. It returns false only if an exception escapes, including for
        /// an unknown task type.
        /// </summary>
        public override bool SendTask(NotificationTaskBase nTask)
        {
            try
            {
                string smsBody = string.Empty;
                if (nTask is SingleActiveNotificationTask)
                {
                    SingleActiveNotificationTask sat = nTask as SingleActiveNotificationTask;
                    smsBody = BuildMessageText("SMSActiveNG", 1, sat, sat.AlarmNotificationDetails);
                }
                else if (nTask is SingleFaultNotificationTask)
                {
                    SingleFaultNotificationTask sft = nTask as SingleFaultNotificationTask;
                    smsBody = BuildMessageText("SMSActiveNG", 1, sft, sft.AlarmNotificationDetails);
                }
                else if (nTask is MultipleNotificationTask)
                {
                    MultipleNotificationTask mnTask = nTask as MultipleNotificationTask;
                    // A batch passes its alarm count and no single details, so the template can
                    // only report the number of alarms.
                    smsBody = BuildMessageText("SMSMultipleNG", mnTask.AlarmCount, mnTask, null);
                }
                else
                {
                    throw new InvalidOperationException("MisaLio Alarm Notification Service - SMS Provider - Internal Error - SendTask");
                }

                if (FeatureFlags.AlarmNotification == false)
                {
                    smsBody = "Simulation(No Live Server): " + smsBody;
                }

                // Truncation happens after the 28-character simulation prefix is added, so the
                // prefix takes up room: a 150-character body becomes 178 characters and is cut to
                // 160.
                if (smsBody.Length > maxMessageLength)
                {
                    smsBody = smsBody.Substring(0, maxMessageLength);
                }

                TraceUtil.Verbose("SMS Contact ({0})", nTask.Contact.Name);
                bool wasMessageSent = false;
                // The modem connection instance can only be used by one thread at a time.
                // Before sending the SMS message, lock the modem connection instance and make sure
                // that the modem connection is still open.
                lock (modemConnection)
                {
                    if (modemConnection.VerifyModemConnectionOpen() == true)
                    {
                        try
                        {
                            modemConnection.SendMessage(nTask.Contact.Phone, smsBody);
                            wasMessageSent = true;
                        }
                        catch (Exception ex)
                        {
                            TraceUtil.Error("SMS message exception: " + ex.Message);
                            // After a failed send the connection is closed and the task is logged
                            // as not sent.
                            modemConnection.Close();
                        }
                    }
                    else
                    {
                        TraceUtil.Warning("Modem connection is not open. Unable to send SMS message: {0}", nTask);
                    }
                }
                // Only active tasks have an ack code; fault and batch tasks are logged with 0.
                NotificationLog.WriteSendSms(wasMessageSent, nTask.Contact.Name, nTask.Contact.Phone,
                    (nTask is SingleActiveNotificationTask) ? (nTask as SingleActiveNotificationTask).AlarmNotificationDetails.AckCode : 0, smsBody);
                return true;
            }
            catch (Exception ex)
            {
                TraceUtil.Error("Sending SMS to {0} failed: {1}", nTask.Contact.Name, ex.ToString());
                return false;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
