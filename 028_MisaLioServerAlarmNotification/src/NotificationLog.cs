/*
 * Writes alarm-notification activity to three append-only text logs: messages sent to contacts,
 * messages received from contacts, and acknowledgements. The public Write methods each build one
 * comma-separated record per call. Each record starts with a UTC timestamp, and commas and line
 * breaks in free text are turned into spaces so a record keeps its column count on one line. Every
 * call resolves its file path with getLogFileName, opens the file for appending and closes it
 * again. Any I/O exception is traced and swallowed, so a failed log write never reaches the
 * caller.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;

using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.AlarmNotification
{
    public class NotificationLog
    {
        /// <summary>
        /// Bare file names; getLogFileName decides which folder they are placed in.
        /// </summary>
        private const string LOG_SEND_TO_CONTACT = "AlarmNotificationSendLog.txt";
        private const string LOG_RECEIVED_FROM_CONTACT = "AlarmNotificationReceiveLog.txt";
        private const string LOG_ACKNOWLEDGED = "AlarmNotificationAckLog.txt";

        public static void WriteSendMail(bool isSent, string contactName, string email, int ackCode, string message)
        {
            Write(NotificationLogAction.SendEmail, isSent, contactName, email, ackCode, message);
        }
        public static void WriteSendSms(bool isSent, string contactName, string phoneNumber, int ackCode, string message)
        {
            Write(NotificationLogAction.SendSms, isSent, contactName, phoneNumber, ackCode, message);
        }
        /// <summary>
        /// Returns the full path for a log file, preferring the shared
        /// CommonApplicationData\C5\Data folder. It only checks that the folder exists, not that it
        /// is writable.
        /// </summary>
        private static string getLogFileName(string fileName)
        {
            // get the shared app data directory
            string appDataFolder = Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.CommonApplicationData), "C5\\Data\\");
            // When the shared folder is missing, the file goes next to the executing assembly
            // instead and an error is traced.
            if (Directory.Exists(appDataFolder))
            {
                // if folder for normal mode exists, use it
                return Path.Combine(appDataFolder, fileName);
            }
            else
            {
                // get the folder we're running from, and use that folder
                TraceUtil.Error("Shared files folder does not exist.", new object[] { });
                Assembly a = Assembly.GetExecutingAssembly();
                // Swaps the module file name in the assembly path for the log name, for example
                // C:\Svc\Notify.exe becomes C:\Svc\AlarmNotificationSendLog.txt.
                return a.Location.Replace(a.ManifestModule.Name, fileName);
            }
        }

        /// <summary>
        /// Shared by the e-mail and SMS wrappers, and always writes to the send log. The action
        /// column is the enum name and the sent column is YES or NO.
        /// </summary>
        private static void Write(NotificationLogAction action, bool isSent, string contactName,
                                  string emailOrPhone, int ackCode, string message)
        {
            TraceUtil.Info("Notification {1} message {2}sent to {3}, address {4}, ackcode: {5}", 
                LOG_SEND_TO_CONTACT,
                action == NotificationLogAction.SendEmail ? "e-mail" : "SMS",
                isSent == true ? "" : "NOT ",
                contactName, emailOrPhone, ackCode, message);

            // append to log file
            try
            {
                string logFileName = getLogFileName(LOG_SEND_TO_CONTACT);
                // Append mode creates the file if it does not exist; the using block closes it
                // after the single line is written.
                StreamWriter sw = new StreamWriter(logFileName, true);
                using (sw)
                {
                    // Columns are timestamp, action, sent, contact, address, ack code and message.
                    // Null or empty text becomes an empty column. A message such as "Tank 3,
                    // high\r\n" is written as "Tank 3  high  ".
                    sw.WriteLine("{0},{1},{2},{3},{4},{5},{6}", DateTime.UtcNow.ToString("u"),
                        action.ToString(), isSent == true ? "YES" : "NO",
                        string.IsNullOrEmpty(contactName) ? string.Empty : contactName.Replace(',', ' '),
                        string.IsNullOrEmpty(emailOrPhone) == true ? string.Empty : emailOrPhone.Replace(',', ' '),
                        ackCode.ToString(),
                        string.IsNullOrEmpty(message) == true ? string.Empty : message.Replace(',', ' ').Replace('\r', ' ').Replace('\n', ' '));
                }
            }
            catch (Exception ex)
            {
                TraceUtil.Error("NotificationLog: Could not create log file: " + ex.Message);
            }
        }
        /// <summary>
        /// Records an incoming message with only the sender's phone number and the text, not a
        /// contact name.
        /// </summary>
        public static void WriteReceive(string senderPhone, string message)
        {
            TraceUtil.Info("Notification message received fm contact. Sent from: {1}, Message: {2}",
                LOG_RECEIVED_FROM_CONTACT, senderPhone, message);

            // append to log file
            try
            {
                string logFileName = getLogFileName(LOG_RECEIVED_FROM_CONTACT);
                StreamWriter sw = new StreamWriter(logFileName, true);
                using (sw)
                {
                    sw.WriteLine("{0},{1},{2}", DateTime.UtcNow.ToString("u"),
                        string.IsNullOrEmpty(senderPhone) == true ? string.Empty : senderPhone.Replace(',', ' '),
                        string.IsNullOrEmpty(message) == true ? string.Empty : message.Replace(',', ' ').Replace('\r', ' ').Replace('\n', ' '));
                }
            }
            catch (Exception ex)
            {
                TraceUtil.Error("NotificationLog: Could not create log file: " + ex.Message);
            }
        }

        /// <summary>
        /// Columns are timestamp, contact, alarm id, threshold index and message. The message is
        /// placed last, unlike the order of the parameters.
        /// </summary>
        public static void WriteAck(string contactName, string message, Guid alarmId, int thresholdIndex)
        {
            TraceUtil.Info("Notification message received from contact. Contact: {1}, Message: {2}, AlarmID: {3}, ThresholdIndex: {4}",
                LOG_ACKNOWLEDGED, contactName, message, alarmId, thresholdIndex);

            // append to log file
            try
            {
                string logFileName = getLogFileName(LOG_ACKNOWLEDGED);
                StreamWriter sw = new StreamWriter(logFileName, true);
                using (sw)
                {
                    // The Guid and the int cannot contain commas, so only the two text fields are
                    // cleaned.
                    sw.WriteLine("{0},{1},{2},{3},{4}", DateTime.UtcNow.ToString("u"),
                        string.IsNullOrEmpty(contactName) == true ? string.Empty : contactName.Replace(',', ' '),
                        alarmId.ToString(), thresholdIndex,
                        string.IsNullOrEmpty(message) == true ? string.Empty : message.Replace(',', ' ').Replace('\r', ' ').Replace('\n', ' '));
                }
            }
            catch (Exception ex)
            {
                TraceUtil.Error("Alarm Notification LOG: Could not create log file: " + ex.Message);
            }
        }
    }
}
