/*
 * Carries the license fields that LicenseManager serializes with XmlSerializer, signs and reads
 * back, keeping both dates as text in year-month-day hour:minute:second form.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace MisaLio.Server.Licensing
{
	/// <summary>
	/// Holds the informaiton regarding the license
	/// </summary>
	public class LicenseInfo
	{
		public string ProductName;
		public Guid LicenseId;
		public string LicenseeName;
		public string LicenseeContact;
		public string IssueDate;
		public string ExpiryDate;

		public int LiveDataPoints;
		public int HistoricalDataPoints;
		public int Alarms;
		public int WebClients;

		public bool AlarmNotification;

		public bool IsTrial;

		public DateTime GetExpiryDate()
		{
			try
			{
				// Parses the text as UTC; without AdjustToUniversal the result comes back as local
				// time, and a missing or malformed value yields DateTime.MinValue instead of
				// throwing.
				return DateTime.ParseExact(ExpiryDate, "yyyy-MM-dd HH:mm:ss", null, DateTimeStyles.AssumeUniversal);
			}
			catch (Exception)
			{
				return DateTime.MinValue;
			}
		}

		/// <summary>
		/// Includes all twelve fields, so a change to the field set needs a matching change here.
		/// </summary>
		public override string ToString()
		{
			return string.Format(
				"Product: {0}, Id: {1}, Name: {2}, Contact: {3}, Issue: {4}, Expiry: {5}, LiveDataPoints: {6}, HistoricalDataPoints: {7}, Alarms: {8}, WebClients: {9}, AlarmNotification: {10}, IsTrial: {11}",
				ProductName,
				LicenseId,
				LicenseeName,
				LicenseeContact,
				IssueDate,
				ExpiryDate,
				LiveDataPoints,
				HistoricalDataPoints,
				Alarms,
				WebClients,
				AlarmNotification,
				IsTrial);
		}
	}
}
