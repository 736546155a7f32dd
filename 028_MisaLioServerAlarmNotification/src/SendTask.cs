/*
 * Turns alarm notification tasks into outgoing email and drives a serial-port modem for SMS.
 * AppSettingReader fills caller-supplied defaults from application settings and keeps the default
 * when a key is absent or does not parse. NotificationSenderBase loads shared text settings once
 * and expands {placeholder} templates that are themselves stored in app settings.
 * SmtpNotificationSender builds the subject and body for each task type, applies the licence
 * prefix and the length caps, and sends through an SmtpClient that exists only when a host is
 * configured. ModemConnection must be opened through VerifyModemConnectionOpen before SendMessage
 * or ReadMessages; each command clears the buffers, writes a line, and waits on an event set by
 * the port's DataReceived handler until the reply ends in OK, ERROR or the text prompt.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO.Ports;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MisaLio.Common.Dto.Alarm;
using MisaLio.Server.Licensing;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.AlarmNotification
{
	internal class SettingsHolder
	{
		public int IntValue;
		public string FirstString;
		public string SecondString;
	}

	#region Settings helper class

	/// <summary>
	/// Each reader takes the caller's current value by ref as its default and overwrites it only
	/// when the setting exists and parses, so callers must initialise the variable before reading.
	/// </summary>
	internal class AppSettingReader
	{
		/// <summary>
		/// Goes through ReadString, so an absent key keeps the default without any warning.
		/// </summary>
		public static void ReadInt(string key, ref int setting)
		{
			string settingsString = string.Empty;
			ReadString(key, ref settingsString);

			if (String.IsNullOrEmpty(settingsString))
				return;

			int parsed;
			if (!int.TryParse(settingsString, out parsed))
				return;

			// Negative numbers are clamped rather than rejected: "-5" stores 0, while "abc" or an
			// empty value leaves the default untouched.
			setting = parsed < 0 ? 0 : parsed;
		}
		/// <summary>
		/// Accepts only what bool.TryParse accepts, such as "true" or "False"; any other text keeps
		/// the default.
		/// </summary>
		public static void ReadBool(string key, ref bool setting)
		{
			string settingsString = string.Empty;
			ReadString(key, ref settingsString);

			if (String.IsNullOrEmpty(settingsString))
				return;

			bool parsed;
			if (bool.TryParse(settingsString, out parsed))
				setting = parsed;
		}

		public static void ReadString(String key, ref string setting)
		{
			try
			{
				// A missing key gives null here and leaves the setting unchanged; only an
				// exception while reading configuration produces the warning.
				var value = ConfigurationManager.AppSettings[key];
				if (value != null)
					setting = value;
			}
			catch (System.Exception)
		   {
					TraceUtil.Warning(string.Format(
						Resources.ERROR_NF_CONFIG_SETTING_NOT_FOUND, key));
			}
		}
	}
	#endregion

	/// <summary>
	/// Holds the definitions and licence passed in, plus text settings read once at construction
	/// that subclasses use through BuildMessageText.
	/// </summary>
	internal abstract class NotificationSenderBase : IDisposable
	{
		/// <summary>
		/// Resource defaults that the constructor may replace from app settings; UnknownText stands
		/// in for every missing or invalid placeholder value.
		/// </summary>
		protected string UnknownText = Resources.NOT_SPECIFIED;
		protected string HiddenAckText = Resources.NOT_ACKNOWLEDGED;
		protected string PlaceholderValue = String.Empty;
		protected string FromAddress = String.Empty;
		protected string BccAddress = String.Empty;
		/// <summary>
		/// Filled from the SETTING_HTML_FORMATTED_ALARM_EMAIL key in the constructor; when false,
		/// {ackcode} always shows HiddenAckText.
		/// </summary>
		protected bool ShowAckCode;

		protected Dictionary<Guid, AlarmDefinitionItem> AlarmDefinitions;
		protected Dictionary<int, PriorityLevelItem> PriorityLevels;
		protected LicenseInfo License;

		public NotificationSenderBase(Dictionary<Guid, AlarmDefinitionItem> alarmDefinitions, Dictionary<int, PriorityLevelItem> priorityLevelDefinitions, LicenseInfo licenseInfo)
		{
			License = licenseInfo;
			AlarmDefinitions = alarmDefinitions;
			PriorityLevels = priorityLevelDefinitions;
			// UnknownText is read from the server machine name setting, so a configured value
			// there replaces the NOT_SPECIFIED text in every fallback.
			AppSettingReader.ReadString(Resources.SETTING_SERVER_MACHINE_NAME, ref UnknownText);
			AppSettingReader.ReadString(Resources.SETTING_ACKCODE_NULLVALUE, ref HiddenAckText);
			AppSettingReader.ReadString(Resources.SETTING_SERVICENAME, ref PlaceholderValue);
			AppSettingReader.ReadString(Resources.SETTING_PROCONOS_NOTIFICATION_EMAIL, ref FromAddress);
			AppSettingReader.ReadString(Resources.SETTING_PROCONOS_NOTIFICATION_EMAIL_BCC, ref BccAddress);
			AppSettingReader.ReadBool(Resources.SETTING_HTML_FORMATTED_ALARM_EMAIL, ref ShowAckCode);
		}

		/// <summary>
		/// Falls back to UnknownText when no dictionary was supplied or the id is not defined, so
		/// the lookup never throws for unknown ids.
		/// </summary>
		protected string GetAlarmDescription(Guid alarmId)
		{
			if (AlarmDefinitions != null && AlarmDefinitions.ContainsKey(alarmId))
			{
				return AlarmDefinitions[alarmId].Description;
			}
			return UnknownText;
		}

		/// <summary>
		/// Same fallback as GetAlarmDescription, keyed by numeric priority.
		/// </summary>
		protected string GetPriorityName(int priority)
		{
			if (PriorityLevels != null && PriorityLevels.ContainsKey(priority))
			{
				return PriorityLevels[priority].Name;
			}
			return UnknownText;
		}

		/// <summary>
		/// The value argument is an app setting key whose value is the template; if it is missing,
		/// the resource error text followed by the key is returned instead, so the misconfiguration
		/// appears inside the sent message rather than aborting it.
		/// </summary>
		protected string BuildMessageText(String value, int alarmCount, NotificationTaskBase ntask, AlarmNotificationDetails details)
		{
			String appSetting;
			try
			{ 
				// The throw expression sends an absent key (null) down the same catch path as a
				// configuration read error.
				appSetting = ConfigurationManager.AppSettings[value] ?? throw new KeyNotFoundException(value);
			}
			catch (Exception)
			{
				return Resources.ERROR_NF_APPSETTING_NOT_FOUND + value;
			}

			// Replacements are plain, case-sensitive string replacements, so a placeholder written
			// as {ServerName} is left as is.
			String retValue = appSetting.Replace("{servername}", PlaceholderValue);

			// Global placeholders are filled even when details and ntask are null, as for the
			// multiple-alarm subject and header.
			retValue = retValue.Replace("{alarmcount}", alarmCount.ToString());

			retValue = retValue.Replace("{timezone}", TimeZoneInfo.Local.DisplayName);

			// With null details, the per-alarm placeholders stay literally in the text.
			if (details != null)
			{
				var priorityDescription = GetPriorityName(details.Priority);
				var alarmIdDescription = GetAlarmDescription(details.AlarmId);

				// Sentinel values map to UnknownText: a negative priority, Guid.Empty, a negative
				// ack code, an empty message and DateTime.MinValue.
				retValue = retValue.Replace("{priority}", (details.Priority < 0) ? UnknownText : details.Priority.ToString());
				retValue = retValue.Replace("{priorityname}", priorityDescription);
				retValue = retValue.Replace("{alarmid}", (details.AlarmId == Guid.Empty) ? UnknownText : details.AlarmId.ToString());
				retValue = retValue.Replace("{alarmname}", alarmIdDescription);
				retValue = retValue.Replace("{ackcode}", ShowAckCode ? ((details.AckCode < 0) ? UnknownText : details.AckCode.ToString()) : HiddenAckText);
				retValue = retValue.Replace("{alarmtype}", details.AlarmEventType.ToString());
				retValue = retValue.Replace("{message}", String.IsNullOrEmpty(details.Message) ? UnknownText : details.Message);
				// Converted to local time and formatted with ToLongTimeString, so only the time of
				// day appears, not the date.
				retValue = retValue.Replace("{timestamp}", (details.AlarmTimestamp == DateTime.MinValue) ? UnknownText : details.AlarmTimestamp.ToLocalTime().ToLongTimeString());
			}

			if (ntask != null)
			{
				retValue = retValue.Replace("{contactname}", ntask.Contact.Name);
				retValue = retValue.Replace("{notificationtime}", ntask.NotificationTimestamp.ToLocalTime().ToLongTimeString());
				// The "#00" format pads to at least two digits: 3 becomes "03", 12 stays "12".
				retValue = retValue.Replace("{attempts}", ntask.AttemptsLeft.ToString("#00"));
			}
			// Runs after every substitution, so &lt; and &gt; in both the template and the
			// substituted values become literal < and >.
			retValue = retValue.Replace("&lt;", "<").Replace("&gt;", ">");

			return retValue;
		}

		public virtual void Dispose()
		{
		}

		/// <summary>
		/// Returns a success flag that SmtpNotificationSender also sets to true when no SMTP client
		/// is configured.
		/// </summary>
		public abstract bool SendTask(NotificationTaskBase ntask);
	}

	#region EmailClient class

	/// <summary>
	/// Sends one email per task; the HTML flag decides both the coloured priority wrappers and
	/// IsBodyHtml.
	/// </summary>
	internal class SmtpNotificationSender : NotificationSenderBase
	{
		/// <summary>
		/// Static, so the "not configured" warning is written once per process across all sender
		/// instances.
		/// </summary>
		private static bool _emailSupportMessageShown;
		private SmtpClient _smtpClient;
		/// <summary>
		/// Read from the email alarm notification setting; when true, active-alarm and
		/// multiple-alarm bodies get the priority-coloured div wrappers and the mail is sent as
		/// HTML.
		/// </summary>
		private bool _projectNotifyNotification = true;
		/// <summary>
		/// Character caps applied after the licence prefix is added; ReadInt clamps negative
		/// settings to 0.
		/// </summary>
		protected int maxBodyLength = 10000;
		protected int maxSubjectLength = 200;


		public SmtpNotificationSender(Dictionary<Guid, AlarmDefinitionItem> alarmDefinitions, Dictionary<int, PriorityLevelItem> priorityLevelDefinitions, LicenseInfo licenseInfo)
			: base(alarmDefinitions, priorityLevelDefinitions, licenseInfo)
		{
			AppSettingReader.ReadBool( Resources.SETTING_EMAIL_ALARMNOTIFICATION, ref _projectNotifyNotification);
			AppSettingReader.ReadInt( Resources.SETTING_DALTEVO_MAXSUBJECT, ref maxSubjectLength);
			AppSettingReader.ReadInt( Resources.SETTING_DALTEVO_MAXBODY, ref maxBodyLength);

			// Create the smtp client, if no host is configured, do not use the smtp client
			var smtpHost = string.Empty;
			var smtpAccountName = string.Empty;
			var smtpAccountPassword = string.Empty;
			var smtpPort = 25;
			var smtpTimeout = 10;

			AppSettingReader.ReadString(Resources.SETTING_EMAIL_SMTP_HOST, ref smtpHost);
			AppSettingReader.ReadString(Resources.SETTING_EMAIL_SMTP_ACCOUNTNAME, ref smtpAccountName);
			AppSettingReader.ReadString(Resources.SETTING_EMAIL_SMTP_ACCOUNTPASSWORD, ref smtpAccountPassword);
			AppSettingReader.ReadInt(Resources.SETTING_EMAIL_SMTP_PORT, ref smtpPort);
			AppSettingReader.ReadInt(Resources.SETTING_EMAIL_SMTP_TIMEOUT, ref smtpTimeout);
			// With no host, _smtpClient stays null and SendTask later returns without sending.
			if (String.IsNullOrEmpty(smtpHost))
			{
				// Only show this configuration issue once
				if (!_emailSupportMessageShown)
				{
					TraceUtil.Warning(Resources.ERROR_NF_EMAIL_NOT_CONFIGURED);
					_emailSupportMessageShown = true;
				}
			}
			else
			{
				// ReadInt has already clamped negatives to 0, so this catches both; the early
				// return leaves _smtpClient null.
				if (smtpPort <= 0)
				{
					TraceUtil.Warning(Resources.ERROR_NF_SMTP_PORT_INCORRECTLY_CONFIGURED, smtpPort.ToString());
					return;
				}

				_smtpClient = new SmtpClient();
				_smtpClient.Host = smtpHost;
				_smtpClient.Port = smtpPort;
				_smtpClient.Timeout = smtpTimeout*1000; // Value is in seconds, convert to miliseconds for the dotnet framework
				// Credentials are always assigned, with empty strings when no account is
				// configured; the SmtpException handler relies on this cast target.
				_smtpClient.Credentials = new NetworkCredential(smtpAccountName, smtpAccountPassword);
			}
		}

		/// <summary>
		/// Splits a packed int into its high, middle and low bytes and passes them to the format
		/// resource in that order; 0x00FF8040 gives blue 0xFF, rg 0x80, red 0x40.
		/// </summary>
		private string RgbHex(int color)
		{
			var blue = (byte) (color >> 16);
			var rg = (byte) (color >> 8);
			var red = (byte) (color & 255);

			return string.Format(Resources.EMAIL_RGB_HEXADECIMAL, blue, rg, red);
		}

		/// <summary>
		/// Unknown priorities or a missing dictionary yield the no-colour resource instead of a
		/// colour style.
		/// </summary>
		protected string GetPriorityColorStyle(int priority)
		{
			if (PriorityLevels != null && PriorityLevels.ContainsKey(priority))
			{
				var item = PriorityLevels[priority];
				return String.Format(Resources.EMAIL_PRIORITY_HTML_BACK_AND_FORE_COLOR, RgbHex(item.Background), RgbHex(item.Foreground));
			}

			return Resources.HTML_NOCOLOR;
		}

		public override bool SendTask(NotificationTaskBase nTask)
		{
			TraceUtil.Verbose(Resources.COMMENT_TRACE_TASKSTART, nTask.Contact.Name);

			// Reports true when SMTP is not configured, so the task counts as handled; nothing is
			// written to NotificationLog in that case.
			if (_smtpClient == null) { 
				TraceUtil.Warning(Resources.COMMENT_TRACE_NOTASK, nTask);
				return true;
			}

			// Declared outside the try so NotificationLog can record the outcome and whatever
			// subject was built, even after a failure.
			var bSucceeded = false;
			
			//email subject
			var subject = String.Empty;
		   
			try
			{
				var mailmsg = new MailMessage();
				// An empty or malformed FromAddress makes MailAddress throw; the general catch
				// logs it and the task fails.
				mailmsg.From = new MailAddress(FromAddress);
				mailmsg.To.Add(new MailAddress(nTask.Contact.Email, nTask.Contact.Name));
				if (!string.IsNullOrEmpty(BccAddress))
				{
					mailmsg.Bcc.Add(new MailAddress(BccAddress));
				}
				// The type tests run in this order; a task matching none of them throws and is
				// logged as a failure.
				if (nTask is SingleActiveNotificationTask)
				{
					var tsak = nTask as SingleActiveNotificationTask;
					subject = BuildMessageText(Resources.EMAIL_ALARM_REPORT_SINGLE_SUBJECT, 1, tsak, tsak.AlarmNotificationDetails);

					// Active alarms get the priority-coloured wrapper when HTML is on; fault tasks
					// below never get it.
					mailmsg.Body = BuildMessageText(Resources.EMAIL_ALARM_REPORT_SINGLE_HEAD, 1, tsak, tsak.AlarmNotificationDetails)
										+ (_projectNotifyNotification ? (Resources.HTML_DIV_PRIORITY_PREFIX1 + GetPriorityColorStyle(tsak.AlarmNotificationDetails.Priority) + Resources.HTML_DIV_PRIORITY_PREFIX2) : string.Empty)
										+ BuildMessageText(Resources.EMAIL_ALARM_REPORT_SINGLE_BODY, 1, tsak, tsak.AlarmNotificationDetails)
										+ (_projectNotifyNotification ? Resources.HTML_DIV_FRAME_POSTFIX : string.Empty);
				}
				else if (nTask is SingleFaultNotificationTask)
				{
					var tfak = nTask as SingleFaultNotificationTask;
					subject = BuildMessageText(Resources.EMAIL_ALARM_REPORT_SINGLE_SUBJECT, 1, tfak, tfak.AlarmNotificationDetails);

					mailmsg.Body = BuildMessageText(Resources.EMAIL_ALARM_REPORT_SINGLE_HEAD, 1, tfak, tfak.AlarmNotificationDetails)
										+ BuildMessageText(Resources.EMAIL_ALARM_REPORT_SINGLE_BODY, 1, tfak, tfak.AlarmNotificationDetails);
				}
				else if(nTask is MultipleNotificationTask)
				{
					var ttsk = nTask as MultipleNotificationTask;
					// Subject and header receive the total AlarmCount and no details; then one
					// body block per detail is appended, each also receiving AlarmCount.
					subject = BuildMessageText(Resources.EMAIL_ALARM_REPORT_MULTIPLE_SUBJECT, ttsk.AlarmCount, ttsk, null);
					mailmsg.Body = BuildMessageText(Resources.EMAIL_ALARM_REPORT_SINGLE_HEAD, ttsk.AlarmCount, ttsk, null);
					// A null collection sends only the header.
					if (ttsk.AlarmNotificationsDetailsCollection != null)
					{
						foreach (var alarmNotificationDetails in ttsk.AlarmNotificationsDetailsCollection)
						{
							mailmsg.Body += (_projectNotifyNotification ? (Resources.HTML_DIV_PRIORITY_PREFIX1 + GetPriorityColorStyle(alarmNotificationDetails.Priority) + Resources.HTML_DIV_PRIORITY_PREFIX2) : string.Empty)
												+ BuildMessageText(Resources.EMAIL_ALARM_REPORT_SINGLE_BODY, ttsk.AlarmCount, ttsk, alarmNotificationDetails)
												+ (_projectNotifyNotification ? Resources.HTML_DIV_FRAME_POSTFIX : string.Empty);
						}
					}
				}
				else
					throw new InvalidOperationException(Resources.EMAIL_ALARM_REPORT_UKNOWN);

				mailmsg.Subject = subject;
				// Unlicensed mail is still sent, but with licence text put in front of the subject
				// and body; that text counts toward the caps below.
				if (!License.AlarmNotification)
				{
					subject = Resources.NOT_LICENSED_SUBJECT + mailmsg.Subject;
					mailmsg.Subject = subject;
					mailmsg.Body = Resources.NOT_LICENSED_BODY + (_projectNotifyNotification ? Resources.HTML_DIVMISC_SNIPPET : Resources.BASIC_MISC_SNIPPET) + mailmsg.Body;
				}

				// Truncation counts characters and happens after the whole message is assembled.
				if (mailmsg.Subject.Length > maxSubjectLength)
					mailmsg.Subject = mailmsg.Subject.Substring(0, maxSubjectLength);

				if (mailmsg.Body.Length > maxBodyLength)
					mailmsg.Body = mailmsg.Body.Substring(0, maxBodyLength);

				// Uses the same flag that adds the div wrappers, so wrapped bodies go out as HTML
				// and the others as plain text.
				mailmsg.IsBodyHtml = _projectNotifyNotification;

				TraceUtil.Verbose(Resources.COMMENT_TRACE_SENDINGEMAIL, nTask.Contact.Name);
				// Synchronous send that blocks up to the configured client timeout.
				_smtpClient.Send(mailmsg);
				bSucceeded = true;
			}
			catch (SmtpException smtpException)
			{
				// Logs host, port and account user name; the cast succeeds because the constructor
				// always assigns a NetworkCredential.
				TraceUtil.Error(
					Resources.COMMENT_TRACE_SMTPEXCEPTIONCLIENT, _smtpClient.Host, _smtpClient.Port, 
					(_smtpClient.Credentials as NetworkCredential).UserName, nTask, smtpException.Message);
				bSucceeded = false;
			}
			catch (Exception exception)
			{
				TraceUtil.Error(Resources.ERROR_NF_SMTP_NOTIFY_FAILED, nTask, exception.ToString());
				bSucceeded = false;
			}

			// Every attempt that reached a configured client is logged with its outcome; the ack
			// code is logged only for active-alarm tasks, otherwise 0.
			NotificationLog.WriteSendMail(
				bSucceeded, nTask.Contact.Name,
				nTask.Contact.Email,
				(nTask is SingleActiveNotificationTask) ? (nTask as SingleActiveNotificationTask).AlarmNotificationDetails.AckCode : 0,
				subject);

			return bSucceeded;
		}

		public override void Dispose()
		{
			if (_smtpClient != null)
			{
				_smtpClient.Dispose();
			}
			base.Dispose();
		}
	}
	#endregion

	#region RawMessage Class
	/// <summary>
	/// This class represents the format of an SMS text message.
	/// </summary>
	public class RawMessage
	{
		private int _index;
		private String _status;
		private String _sender;
		private String _alphabet;
		private String _sent;
		private String _message;

		/// <summary>
		/// Index of message.
		/// </summary>
		public int Index
		{get{return _index;}
			set{_index = value;}}

		/// <summary>
		/// Status.REC UNREAD, REC READ, STO UNSENT, STO SENT, ALL.
		/// </summary>
		public String Status
		{get{return _status;}
			set{_status = value;}}

		/// <summary>
		/// Phone # of sender.
		/// </summary>
		public String Sender
		{get{return _sender;}
			set{_sender = value;}}

		/// <summary>
		/// Decoding alphabet.
		/// </summary>
		public String Alphabet
		{get{return _alphabet;}
			set{_alphabet = value;}}

		/// <summary>
		/// Sent timestamp of message.
		/// </summary>
		public String Sent
		{get{return _sent;}
			set{_sent = value;}}

		/// <summary>
		/// Text body of message.
		/// </summary>
		public String Message
		{get{return _message;}
			set{_message = value;}}

	}
	#endregion

	#region ModemConnection Class

	/// <summary>
	///		This class encapsulates the common modem functions and performs the
	///		SerialPort communication.
	/// </summary>
	public class ModemConnection
	{
		/// <summary>
		/// Replies are classified only by how the accumulated text ends: the final OK or ERROR
		/// result, or the prompt for message text.
		/// </summary>
		private const String ERROR_RECEIVED = "\r\nERROR\r\n";
		private const String MORE_DATA_RECEIVED = "> ";
		private const String OK_RECEIVED = "\r\nOK\r\n";

		/// <summary>
		/// Set by port_DataReceived on the serial port's event thread and waited on by
		/// ReadReturnData, which then reads whatever has arrived.
		/// </summary>
		private AutoResetEvent _receivedEvent = new AutoResetEvent(false);

		private SerialPort _serialPort = new SerialPort();

		/// <summary>
		/// Milliseconds: _timeout is used for the restart and the basic setup commands, _timeout2
		/// for the init string, list, delete and the send steps.
		/// </summary>
		private int _timeout = 1000;
		private int _timeout2 = 10000;
		/// <summary>
		/// Resource defaults, replaced from app settings at the end of OpenModemConnection.
		/// </summary>
		private String _listCommand = Resources.MD_LIST_MESSAGE_COMMAND;
		private String _deleteAllCommand = Resources.MD_DELETE_ALL_MSG_COMMAND;
		/// <summary>
		/// Format string with the phone number as {0}; SendMessage writes it to ask for the text
		/// prompt.
		/// </summary>
		private String _listReturnString = Resources.MD_LIST_RETURN_STRING;
		private String _parseMessageString = Resources.MD_PARSE_MESSAGES;
		/// <summary>
		/// True only after OpenModemConnection finishes every step; Close clears it. SendMessage
		/// and ReadMessages refuse to run unless it is set.
		/// </summary>
		private bool _modemOpenVerified;
		private bool _modemConnectWarningShown;

		public ModemConnection()
		{}

		private void OpenModemConnection(
						String portName, int baudRate, 
						int dataBits, String stopBits, String parity,
						int readTimeout, int writeTimeout, string initString,
						String echoOffCmd, String rspOffCmd, 
						String smsOnCmd, String cmglFormatCmd)
		{
			// Refuses to reopen while the flag says the modem is open; Close must run first.
			var inEmulationMode = _modemOpenVerified;
			if (inEmulationMode)
				throw new ArgumentException(Resources.ARG_CANNOT_OPEN_PORT);

			_serialPort.PortName = portName;
			_serialPort.BaudRate = baudRate;
			_serialPort.DataBits = dataBits;

			// Matches the enum names exactly and case-sensitively, for example "One" or "Two";
			// anything else throws before the port is opened.
			if (stopBits.Equals(StopBits.One.ToString()))
				_serialPort.StopBits = StopBits.One;
			else if (stopBits.Equals(StopBits.OnePointFive.ToString()))
				_serialPort.StopBits = StopBits.OnePointFive;
			else if (stopBits.Equals(StopBits.Two.ToString()))
				_serialPort.StopBits = StopBits.Two;
			else if (stopBits.Equals(StopBits.None.ToString()))
				_serialPort.StopBits = StopBits.None;
			else
				throw new ArgumentException(String.Format(Resources.ARG_CANNOT_OPEN_STOPBITS, 
															stopBits, StopBits.One.ToString(),
															StopBits.OnePointFive.ToString(),
															StopBits.Two.ToString(),
															StopBits.None.ToString()));

			if (parity.Equals(Parity.Even.ToString()))
				_serialPort.Parity = Parity.Even;
			else if (parity.Equals(Parity.Mark.ToString()))
				_serialPort.Parity = Parity.Mark;
			else if (parity.Equals(Parity.None.ToString()))
				_serialPort.Parity = Parity.None;
			else if (parity.Equals(Parity.Odd.ToString()))
				_serialPort.Parity = Parity.Odd;
			else if (parity.Equals(Parity.Space.ToString()))
				_serialPort.Parity = Parity.Space;
			else
				throw new ArgumentException(String.Format(Resources.ARG_CANNOT_OPEN_PARITY, 
															parity,StopBits.One.ToString(),
															Parity.Even.ToString(),
															Parity.Mark.ToString(),
															Parity.None.ToString(),
															Parity.Odd.ToString(),
															Parity.Space.ToString()));

			_serialPort.ReadTimeout = readTimeout;
			_serialPort.WriteTimeout = writeTimeout;
			// The charset name comes from resources; GetEncoding throws for an unknown name, still
			// before Open.
			_serialPort.Encoding = Encoding.GetEncoding(Resources.GSM_CHARSET);

			// Attached on every open and detached in Close, so a reopen after Close keeps a single
			// subscription.
			_serialPort.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);
			_serialPort.Open();

			_serialPort.DtrEnable = true;
			_serialPort.RtsEnable = true;

			// Restart the modem radio.
			RadioRestart();

			// Set initialization string if supplied.
			if (!string.IsNullOrEmpty(initString))
				SendCommand(initString, _timeout2, Resources.SMS_INIT_ERROR_SETTING + initString);

			// Set SMS initial settings.
			SendCommand(echoOffCmd, _timeout, Resources.SMS_ECHO_OFF_SETTING + echoOffCmd);
			// Each setup command must end in OK or SendCommand throws; VerifyModemConnectionOpen
			// then closes the port and reports false.
			SendCommand(rspOffCmd, _timeout, Resources.SMS_RESPONSE_OFF_SETTING + rspOffCmd);
			SendCommand(smsOnCmd, _timeout, Resources.SMS_ENABLE_SMS_MODE_SETTING + smsOnCmd);
			SendCommand(cmglFormatCmd, _timeout, Resources.SMS_LIST_FORMAT_SETTING + cmglFormatCmd);

			// The command strings are read only once the setup sequence has succeeded.
			AppSettingReader.ReadString(Resources.SETTING_LIST_COMMAND, ref _listCommand);
			AppSettingReader.ReadString(Resources.SETTING_DELETE_ALL_MSG_COMMAND, ref _deleteAllCommand);
			AppSettingReader.ReadString(Resources.SETTING_PARSE_MESSAGES, ref _parseMessageString);
			AppSettingReader.ReadString(Resources.SETTING_LIST_RETURN_STRING, ref _listReturnString);

			// Set last, so any throw above leaves the connection marked as not open.
			_modemOpenVerified = true;
		}

		/// <summary>
		///		Deletes all existing sms messages from message store.
		/// </summary>
		public void DeleteMessages()
		{
			// Checks no open flag itself; SendCommand wraps a failed write or read, and a reply
			// without a final OK also throws.
			SendCommand(_deleteAllCommand, _timeout2,
				Resources.SMS_DELETE_MESSAGES_SETTING + _deleteAllCommand);
		}

		/// <summary>
		///		Reads all sms messages from the message store.
		/// </summary>
		/// <returns>Array of RawMessage objects that have been parsed.</returns>
		public List<RawMessage> ReadMessages()
		{

			var inEmulationMode = _modemOpenVerified;
			if (!inEmulationMode)
				throw new ArgumentException(Resources.SMS_MODEMOPENVERIFIED);

			var returnString = SendCommand(_listCommand, _timeout2,
			  Resources.SMS_READ_MESSAGES_SETTING + _listCommand);

			var arrMessages = new List<RawMessage>();
			// The pattern comes from settings and must capture, in order, index, status, sender,
			// alphabet, sent time and text; group 1 must hold an integer or int.Parse throws.
			var reg = new Regex(_parseMessageString);
			var m = reg.Match(returnString);
			while (m.Success)
			{

				var Msg = new RawMessage();
				Msg.Index = int.Parse(m.Groups[1].Value);
				Msg.Status = m.Groups[2].Value;
				Msg.Sender = m.Groups[3].Value;
				Msg.Alphabet = m.Groups[4].Value;
				Msg.Sent = m.Groups[5].Value;
				Msg.Message = m.Groups[6].Value;
				arrMessages.Add(Msg);
				m = m.NextMatch();
			}

			return arrMessages;

		}

		/// <summary>
		/// Clears both serial buffers and the event so that the next wait reacts only to data
		/// arriving after the following write.
		/// </summary>
		private void DiscardDataBuffers()
		{
			_serialPort.DiscardOutBuffer();
			_serialPort.DiscardInBuffer();

			_receivedEvent.Reset();
		}

		/// <summary>
		///		This method sends a text message.
		/// </summary>
		/// <param name="phoneNumber">Phone number to send text message.</param>
		/// <param name="messageText">Text of message to send.</param>
		public void SendMessage(String phoneNumber, String messageText)
		{
			var inEmulationMode = _modemOpenVerified;
			if (!inEmulationMode)
                throw new ArgumentException(Resources.SMS_MODEMOPENVERIFIED);

			// Keep control characters and quotes out of the modem command.
			var safeNumber = Regex.Replace(phoneNumber ?? string.Empty, "[\\r\\n\"\\x1A]", string.Empty);

			// Discard any previously _buffered data.
			DiscardDataBuffers();

			// Send Command to SMS modem to prepare it for receiving a message.
			_serialPort.Write(String.Format(_listReturnString, safeNumber) + Resources.EOL);

			// Passing true stops at the prompt instead of waiting for OK, since the modem expects
			// the text before giving a final result.
			String returnString = ReadReturnData(_timeout2, true);
			if (returnString.EndsWith(MORE_DATA_RECEIVED))
			{
				DiscardDataBuffers();

				// modem is ready, send test data and CTRL+Z to indicate EOF.
				_serialPort.Write(messageText + ((char)26));

				// Get confirmation of successful message send.
				returnString = ReadReturnData(_timeout2, false);
				if (!returnString.EndsWith(OK_RECEIVED))
					throw new ApplicationException(Resources.SMS_SEND_ERROR + returnString);
			}
			else
				throw new ApplicationException(Resources.SMS_SMS_MODEM_ERROR + returnString);

		}

		/// <summary>
		/// Only character arrivals wake the reader; end-of-file events are ignored.
		/// </summary>
		private void port_DataReceived(Object s, SerialDataReceivedEventArgs e)
		{
			if (e.EventType == SerialData.Chars)
				_receivedEvent.Set();
		}


		/// <summary>
		/// Appends each available chunk until the text ends in ERROR or OK, or in the prompt when
		/// breakAfterFirstMessage is true; the timeout applies to each wait rather than the total,
		/// and a wait with no data throws with the text gathered so far.
		/// </summary>
		private String ReadReturnData(int timeout, bool breakAfterFirstMessage)
		{
			var retVal = string.Empty;

			while (true)
			{
				if (_receivedEvent.WaitOne(timeout, false))
				{
					var strRtn = _serialPort.ReadExisting();
					retVal += strRtn;
				}
				else
				{
					throw new ApplicationException(string.Format(
						Resources.SMS_TIMEOUT, timeout, retVal));
				}

				if (retVal.EndsWith(ERROR_RECEIVED))
					break;

				if (retVal.EndsWith(OK_RECEIVED))
					break;

				if (retVal.EndsWith(MORE_DATA_RECEIVED))
				{
					if (breakAfterFirstMessage)
						break;
				}

			}

			return retVal;
		}

		/// <summary>
		/// Accepts OK to the restart command; if the modem answers with the prompt instead, it logs
		/// a retry, sends the streaming-off command and requires OK to that. A reply without OK
		/// throws and names the last command sent.
		/// </summary>
		private void RadioRestart()
		{
			var strRtn = string.Empty;
			var command = Resources.SMS_RESTART_COMMAND;

			try
			{
				DiscardDataBuffers();
				_serialPort.Write(command + Resources.EOL);
				strRtn = ReadReturnData(_timeout, true);
			}
			catch (Exception ex)
			{
				throw new ApplicationException(string.Format(
					Resources.SMS_RESTART_RADIO_ERROR, ex.ToString()));
			}
			if (strRtn.EndsWith(MORE_DATA_RECEIVED))
			{
				TraceUtil.Warning(Resources.COMMENT_SMS_RADIO_RETRY);
				DiscardDataBuffers();

				command = Resources.SMS_TURN_OFF_STREAMING;
				_serialPort.Write(command + Resources.EOL);
				strRtn = ReadReturnData(_timeout2, false);
			}
			if (strRtn.Length == 0 || !strRtn.EndsWith(OK_RECEIVED))
				throw new ApplicationException(string.Format(
					Resources.SMS_SET_SMS_MODEM_ERROR, command, strRtn));

		}

		/// <summary>
		/// Send the specified command to the com port.
		/// </summary>
		/// <param name="command"></param>
		/// <param name="timeout"></param>
		/// <param name="errLabel"></param>
		/// <returns></returns>
		private String SendCommand(String command, int timeout, String errLabel)
		{
			var returnString = string.Empty;

			try
			{
				DiscardDataBuffers();
				_serialPort.Write(command + Resources.EOL);
				returnString = ReadReturnData(timeout, false);
			}
			catch (Exception ex)
			{
				// The label and the inner exception text are embedded so the message shows which
				// step failed.
				throw new ApplicationException(string.Format(Resources.SMS_COMMAND_ERROR, errLabel, ex.ToString()));
			}

			if (returnString.Length == 0 || !returnString.EndsWith(OK_RECEIVED))
				throw new ApplicationException(string.Format(Resources.SMS_RECEIVED_ERROR, command, returnString));

			return returnString;
		}

		/// <summary>
		/// Calling this method will force the object to close the com port
		/// without verification, typically when an error has occured.
		/// </summary>
		public void Close()
		{
			// Each step swallows its own exceptions, so the handler is still detached and the flag
			// still cleared when closing the port fails.
			try
			{
				_serialPort.Close();
			}
			catch (Exception ){}

			try
			{
				_serialPort.DataReceived -= port_DataReceived;
			}
			catch (Exception ){}

			_modemOpenVerified = false;
		}

		/// <summary>
		/// Returns true at once when already open; otherwise it reads the port settings with
		/// defaults of 19200 baud, 8 data bits, One stop bit, no parity and 300 ms timeouts. A
		/// missing port name returns false and warns only once per instance; any open failure
		/// closes the port, logs and returns false, so a later call tries again.
		/// </summary>
		public bool VerifyModemConnectionOpen()
		{
			if (_modemOpenVerified)
				return true;

			string portName = string.Empty;
			AppSettingReader.ReadString(Resources.SETTING_MODEM_COM, ref portName);
			if (string.IsNullOrEmpty(portName))
			{
				// Only show this configuration issue once
				if (!_modemConnectWarningShown)
				{
					TraceUtil.Warning(Resources.NO_COM);
					_modemConnectWarningShown = true;
				}
				return false;
			}

			int baudRate = 19200;
			AppSettingReader.ReadInt(Resources.SETTING_MODEM_BAUD, ref baudRate);

			int dataBits = 8;
			AppSettingReader.ReadInt(Resources.SETTING_MODEM_DATABITS, ref dataBits);

			String stopBits = StopBits.One.ToString();
			AppSettingReader.ReadString(Resources.SETTING_STOPBITS, ref stopBits);

			String parity = Parity.None.ToString();
			AppSettingReader.ReadString(Resources.SETTING_PARITY, ref parity);

			int readTimeout = 300;
			AppSettingReader.ReadInt(Resources.SETTING_MODEM_READ_TIMEOUT,ref readTimeout);

			int writeTimeout = 300;
			AppSettingReader.ReadInt(Resources.SETTING_MODEM_WRITE_TIMEOUT,ref writeTimeout);

			string initString = string.Empty;
			AppSettingReader.ReadString(Resources.SETTING_MODEM_INIT_STRING,ref initString);

			String echoOffCmd = Resources.SMS_STREAMING_OFF;
				AppSettingReader.ReadString(Resources.SETTING_ECHO_OFF_CMD, ref echoOffCmd);

			String rspOffCmd = Resources.SMS_RES_CMD;
			AppSettingReader.ReadString(Resources.SETTING_RSP_OFF_CMD,ref rspOffCmd);

			String smsOnCmd = Resources.SMS_ENABLE_CMD;
			AppSettingReader.ReadString(Resources.SETTING_SMS_ON_CMD,ref smsOnCmd);

			String cmglFormatCmd = Resources.SMS_FORMAT_CMD;
			AppSettingReader.ReadString(Resources.SETTING_CMGL_FORMAT_CMD,ref cmglFormatCmd);

			try
			{
				OpenModemConnection(portName, baudRate, dataBits, stopBits, parity, readTimeout, writeTimeout, initString, echoOffCmd, rspOffCmd, smsOnCmd, cmglFormatCmd);
			}
			catch (Exception ex)
			{
				Close(); // clean up

				TraceUtil.Error(Resources.SMS_OPEN_MODEM_CONNECTION + ex.Message);
				return false;
			}

			return true;
		}
	}
	#endregion
}
