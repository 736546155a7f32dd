/*
 * Plain data record of license terms, serialized to and from XML by the license manager, with
 * dates kept as strings in LicenseManager.DateTimeFormat. GetExpiryDate turns the expiry string
 * into a DateTime for the gate's expiry check.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml.Serialization;

namespace MisaLio.Server.Licensing
{
    public class LicenseInfo
    {
        public string ProductName;
        public Guid LicenseId;
        public string LicenseeName;
        public string LicenseeContact;
        /// <summary>
        /// Stored as text in LicenseManager.DateTimeFormat; IssueLicense writes it from the current
        /// UTC time.
        /// </summary>
        public string IssueDate;
        public string ExpiryDate;
        public int LiveDataPoints;
        public int HistoricalDataPoints;
        public int Alarms;
        /// <summary>
        /// Number of distinct remote IP addresses the gate lets hold a slot at once.
        /// </summary>
        public int WebClients;
        public bool AlarmNotification;
        public bool IsTrial;

        public DateTime GetExpiryDate()
        {
            // Any parse failure, including a null or wrongly formatted ExpiryDate, is swallowed
            // and yields DateTime.MinValue, which the gate treats as already expired.
            try
            {
                return DateTime.ParseExact(ExpiryDate, LicenseManager.DateTimeFormat, null, System.Globalization.DateTimeStyles.AssumeUniversal);
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        public override string ToString()
        {
            return String.Format(
                "ProductName={0}, LicenseId={1}, LicenseeName={2}, LicenseeContact={3}, IssueDate={4}, " +
                "ExpiryDate={5}, LiveDataPoints={6}, HistoricalDataPoints={7}, Alarms={8}, WebClients={9}, " +
                "AlarmNotification={10}, IsTrial={11}",
                ProductName, LicenseId, LicenseeName, LicenseeContact, IssueDate,
                ExpiryDate, LiveDataPoints, HistoricalDataPoints, Alarms, WebClients,
                AlarmNotification, IsTrial);
        }
    }
}
