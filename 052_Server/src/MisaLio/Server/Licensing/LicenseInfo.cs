/*
 * Holds a license's terms as public fields that XmlSerializer writes to and reads from license
 * files. It also turns the stored expiry text into a date. GetExpiryDate parses ExpiryDate in the
 * same layout the license tools write, and falls back to DateTime.MinValue when the text cannot be
 * read.
 */
using System;
using System.Xml.Serialization;

namespace MisaLio.Server.Licensing
{
    public class LicenseInfo
    {
        #region Public, Serialized Fields

        public string ProductName;

        public Guid LicenseId;

        public string LicenseeName;

        public string LicenseeContact;

        /// <summary>
        /// Kept as text in the yyyy-MM-dd HH:mm:ss layout, the way IssueLicense writes it.
        /// </summary>
        public string IssueDate;

        public string ExpiryDate;

        public int LiveDataPoints;

        public int HistoricalDataPoints;

        public int Alarms;

        public int WebClients;

        public bool AlarmNotification;

        public bool IsTrial;

        #endregion

        #region Public Methods

        public DateTime GetExpiryDate()
        {
            try
            {
                // The text is read as UTC. Without AdjustToUniversal the returned value is
                // converted to local time.
                return DateTime.ParseExact(ExpiryDate, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.AssumeUniversal);
            }

            catch (Exception)
            {
                // A null, empty or differently laid out string ends up here, so the earliest
                // possible date stands for an unreadable expiry.
                return DateTime.MinValue;
            }
        }

        #endregion

        #region Overrides

        public override string ToString()
        {
            // Gives one "Name = value" line per field, each ending with a newline.
            return  $"Product Name = {ProductName}{Environment.NewLine}" +
                    $"License Id = {LicenseId}{Environment.NewLine}" +
                    $"Licensee Name = {LicenseeName}{Environment.NewLine}" +
                    $"Licensee Contact = {LicenseeContact}{Environment.NewLine}" +
                    $"Issue Date = {IssueDate}{Environment.NewLine}" +
                    $"Expiry Date = {ExpiryDate}{Environment.NewLine}" +
                    $"Live Data Points = {LiveDataPoints}{Environment.NewLine}" +
                    $"Historical Data Points = {HistoricalDataPoints}{Environment.NewLine}" +
                    $"Alarms = {Alarms}{Environment.NewLine}" +
                    $"WebClients = {WebClients}{Environment.NewLine}" +
                    $"AlarmNotification = {AlarmNotification}{Environment.NewLine}" +
                    $"IsTrial = {IsTrial}{Environment.NewLine}";
        }

        #endregion
    }
}
