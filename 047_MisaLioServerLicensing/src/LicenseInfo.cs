/*
 * Holds one license's fields as public members that XmlSerializer writes and reads as child
 * elements. Dates are kept as text in the yyyy-MM-dd HH:mm:ss layout. The class can parse the
 * expiry text back into a DateTime or dump every field for display.
 */
using System;

namespace MisaLio.Server.Licensing
{
    public class LicenseInfo
    {

        public string ProductName;

        public Guid LicenseId;

        public string LicenseeName;

        public string LicenseeContact;

        /// <summary>
        /// Stored as text in the same layout as ExpiryDate, but only ExpiryDate has a parser here.
        /// </summary>
        public string IssueDate;

        public string ExpiryDate;

        public int LiveDataPoints;

        public int HistoricalDataPoints;

        public int Alarms;

        public int WebClients;
        public bool AlarmNotification;
        public bool IsTrial;

        /// <summary>
        /// Parses ExpiryDate in the exact layout as UTC. Any failure, including a null field,
        /// returns DateTime.MinValue instead of throwing. For example, a value with no time part
        /// returns MinValue.
        /// </summary>
        public DateTime GetExpiryDate()
        {
            try
            {
                return DateTime.ParseExact(this.ExpiryDate, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.AssumeUniversal);
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        public override string ToString()
        {
            return string.Format(
                "ProductName: {0}\nLicenseId: {1}\nLicenseeName: {2}\nLicenseeContact: {3}\nIssueDate: {4}\nExpiryDate: {5}\nLiveDataPoints: {6}\nHistoricalDataPoints: {7}\nAlarms: {8}\nWebClients: {9}\nAlarmNotification: {10}\nIsTrial: {11}",
                ProductName, LicenseId, LicenseeName, LicenseeContact, IssueDate, ExpiryDate, LiveDataPoints, HistoricalDataPoints, Alarms, WebClients, AlarmNotification, IsTrial);
        }
    }
}
