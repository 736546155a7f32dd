/*
 * Reads an alarm notification setup from an XML file, then checks it and links its parts together.
 * LoadFromFile deserializes the file and replaces missing lists with empty ones. It then resolves
 * the parts in a fixed order: subscriptions, schedules, contacts (which need schedules), contact
 * groups (which need contacts) and rules (whose notifications need groups with resolved contacts).
 * Duplicate names are found without regard to case, but references between parts match names
 * exactly, case included. Any bad or missing value stops the load with an ArgumentException. At
 * run time a resolved Schedule answers whether a UTC moment falls inside that day's window in its
 * time zone.
 */
namespace MisaLio.Server.AlarmNotification {
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.IO;
    using System.Text.RegularExpressions;

    /// <summary>
    /// One subscribed alarm group, read from XML as text and turned into AlarmGroupId by
    /// ResolveAlarmGroupId.
    /// </summary>
    public class AlarmGroupSubscription {
        [XmlAttribute("alarmGroupId")]
        public string AlarmGroupIdString;

        [XmlAttribute("description")]
        public string Description;

        [NonSerialized]
        public Guid AlarmGroupId;

        /// <summary>
        /// Any failure of the Guid constructor, including a null or malformed string, is rethrown
        /// as ArgumentException carrying the raw text. This keeps every load error the same
        /// exception type.
        /// </summary>
        public void ResolveAlarmGroupId() {
            try {
                this.AlarmGroupId = new Guid(this.AlarmGroupIdString);
            } catch (Exception) {
                throw new ArgumentException(string.Format(
                    "Cannot resolve alarmGroupId: {0}", this.AlarmGroupIdString));
            }
        }
    }

    /// <summary>
    /// The element name and namespace here must match the file's root element, or Deserialize
    /// fails.
    /// </summary>
    [XmlRoot(
        ElementName = "alarmNotificationConfiguration",
        Namespace = "http://MisaLio/AlarmNotification.xsd",
        IsNullable = false)]
    public class AlarmNotificationConfiguration {
        #region Xml Serializing
        [XmlArray(ElementName = "schedules")]
        [XmlArrayItem(typeof(Schedule), ElementName = "schedule")]
        public Schedule[] Schedules;

        [XmlArray(ElementName = "contacts")]
        [XmlArrayItem(typeof(Contact), ElementName = "contact")]
        public Contact[] Contacts;

        [XmlArray(ElementName = "contactGroups")]
        [XmlArrayItem(typeof(ContactGroup), ElementName = "contactGroup")]
        public ContactGroup[] ContactGroups;

        [XmlArray(ElementName = "alarmGroupSubscriptions")]
        [XmlArrayItem(typeof(AlarmGroupSubscription), ElementName = "alarmGroupSubscription")]
        public AlarmGroupSubscription[] AlarmGroupSubscriptions;

        /// <summary>
        /// Filled only by LoadFromFile: each subscription's id followed by a semicolon, e.g. two
        /// subscriptions give "id1;id2;". It stays empty when there are none.
        /// </summary>
        private string _alarmGroupSubscriptionIds;

        public string AlarmGroupSubscriptionIds {
            get {
                return this._alarmGroupSubscriptionIds;
            }
        }

        [XmlArray(ElementName = "rules")]
        [XmlArrayItem(typeof(Rule), ElementName = "rule")]
        public Rule[] Rules;
        #endregion

        /// <summary>
        /// Parses the file and validates it in dependency order, so each later step can rely on the
        /// fields an earlier step filled in. The first problem found throws and no configuration is
        /// returned.
        /// </summary>
        public static AlarmNotificationConfiguration LoadFromFile(string filePath) {
            AlarmNotificationConfiguration config;
            using (StreamReader sr = new StreamReader(filePath)) {
                XmlSerializer xml = new XmlSerializer(typeof(AlarmNotificationConfiguration));
                config = (AlarmNotificationConfiguration)xml.Deserialize(sr);

                // A list element absent from the XML leaves its array null. Empty arrays let the
                // loops below, and any later caller, iterate without null checks.
                if (config.AlarmGroupSubscriptions == null)
                    config.AlarmGroupSubscriptions = new AlarmGroupSubscription[0];
                if (config.Schedules == null)
                    config.Schedules = new Schedule[0];
                if (config.Contacts == null)
                    config.Contacts = new Contact[0];
                if (config.ContactGroups == null)
                    config.ContactGroups = new ContactGroup[0];
                if (config.Rules == null)
                    config.Rules = new Rule[0];

                // resolve AlarmGroupIds;
                config._alarmGroupSubscriptionIds = string.Empty;
                // Used only as a set, to reject the same alarm group subscribed twice.
                Dictionary<Guid, bool> alarmGroupDictionary = new Dictionary<Guid, bool>();
                foreach (AlarmGroupSubscription a in config.AlarmGroupSubscriptions) {
                    a.ResolveAlarmGroupId();
                    // The id is appended before the duplicate check, but a duplicate throws, so
                    // the partial string never leaves this method.
                    config._alarmGroupSubscriptionIds += a.AlarmGroupId.ToString() + ";";
                    if (alarmGroupDictionary.ContainsKey(a.AlarmGroupId))
                        throw new ArgumentException(
                            "Subscription alarm group duplicate " + a.AlarmGroupId.ToString());
                    alarmGroupDictionary.Add(a.AlarmGroupId, true);
                }

                // resolve schedules
                Dictionary<string, bool> scheduleDictionary = new Dictionary<string, bool>();
                foreach (Schedule ss in config.Schedules) {
                    // Resolve runs first and rejects an empty name, so ToUpper below never sees
                    // null. It also fills the time zone and day windows that contacts will use.
                    ss.Resolve();
                    // Upper-casing makes "Work" and "WORK" count as duplicates. Contact lookups
                    // still need the exact spelling.
                    string s = ss.Name.ToUpper();
                    if (scheduleDictionary.ContainsKey(s))
                        throw new ArgumentException("Schedule duplicate " + ss.Name);
                    scheduleDictionary.Add(s, true);
                }

                // resolve contacts
                Dictionary<string, bool> contactDictionary = new Dictionary<string, bool>();
                foreach (Contact c in config.Contacts) {
                    // Schedules must already be checked for this to find one. A contact with no or
                    // unknown scheduleName throws here.
                    c.ResolveShedule(config.Schedules);
                    if (!string.IsNullOrEmpty(c.Email)) {
                        // The address must both contain a match for this pattern and be accepted
                        // by MailAddress. Failing either one rejects it.
                        Regex r = new Regex("\\w+([-+.]\\w+)*@\\w+([-.]\\w+)*\\.\\w+([-.]\\w+)*");
                        bool valid = r.IsMatch(c.Email);
                        try { new System.Net.Mail.MailAddress(c.Email); } catch (FormatException) { valid = false; }
                        if (!valid)
                            throw new ArgumentException(
                                "Invalid email address " + c.Email);
                    }

                    if (!string.IsNullOrEmpty(c.Phone)) {
                        Regex r = new Regex(@"[^\d]");
                        // Every non-digit is dropped and "+" is put in front, e.g. "(01) 234-56"
                        // becomes "+0123456". A value with no digits becomes just "+", which is
                        // not empty.
                        c.Phone = "+" + r.Replace(c.Phone, string.Empty);
                    }
                    
                    string s = c.Name.ToUpper();
                    if (contactDictionary.ContainsKey(s))
                        throw new ArgumentException("Contact duplicate " + c.Name);
                    contactDictionary.Add(s, true);
                }

                // resolve contactGroups
                foreach (ContactGroup cg in config.ContactGroups) {
                    if (cg.ContactGroupItems == null)
                        cg.ContactGroupItems = new ContactGroupItem[0];
                    Dictionary<string, bool> cgDictionary = new Dictionary<string, bool>();
                    foreach (ContactGroupItem cgi in cg.ContactGroupItems) {
                        cgi.ResolveContact(config.Contacts);
                        string s = cgi.ContactName.ToUpper();
                        if (cgDictionary.ContainsKey(s))
                            throw new ArgumentException(
                                string.Format(
                                    "Contact group {0} item duplicate {1}", 
                                    cg.Name, 
                                    cgi.ContactName));
                        cgDictionary.Add(s, true);
                    }
                }

                // verify rules
                foreach (Rule r in config.Rules) {
                    r.ResolveIds();
                    if (r.ContactNotifications == null)
                        r.ContactNotifications = new ContactNotification[0];
                    // The same contact group may appear only once per rule, compared without
                    // regard to case.
                    Dictionary<string, bool> nDictionary = new Dictionary<string, bool>();
                    foreach (ContactNotification n in r.ContactNotifications) {
                        n.ResolveContactGroup(config.ContactGroups);
                        string s = n.ContactGroupName.ToUpper();
                        if (nDictionary.ContainsKey(s))
                            throw new ArgumentException(
                                string.Format(
                                    "Rule {0}, contact notification duplicate {1}", 
                                    r.Description, 
                                    n.ContactGroupName));
                        nDictionary.Add(s, true);
                    }
                }
            }
            return config;
        }
    }

    /// <summary>
    /// A notification target. Its schedule is found by exact name through ResolveShedule.
    /// </summary>
    public class Contact {
        [XmlAttribute("name")]
        public string Name;

        [XmlAttribute("phone")]
        public string Phone;

        [XmlAttribute("email")]
        public string Email;

        [XmlAttribute("scheduleName")]
        public string ScheduleName;

        [NonSerialized]
        public Schedule Schedule;

        /// <summary>
        /// Takes the first schedule whose name matches exactly. A null ScheduleName matches nothing
        /// and throws.
        /// </summary>
        public void ResolveShedule(IEnumerable<Schedule> schedules) {
            foreach (Schedule s in schedules) {
                if (s.Name.Equals(this.ScheduleName, StringComparison.Ordinal)) {
                    this.Schedule = s;
                    return;
                }
            }

            throw new ArgumentException(
                string.Format("Cannot resolve schedule {0}", this.ScheduleName));
        }
    }

    /// <summary>
    /// ContactGroupItems is null when the element is missing, until LoadFromFile replaces it with
    /// an empty array.
    /// </summary>
    public class ContactGroup {
        [XmlAttribute("name")]
        public string Name;

        [XmlArray(ElementName = "contactGroupItems")]
        [XmlArrayItem(typeof(ContactGroupItem), ElementName = "contactGroupItem")]
        public ContactGroupItem[] ContactGroupItems;
    }

    public class ContactGroupItem {
        [XmlAttribute("contactName")]
        public string ContactName;

        [NonSerialized]
        public Contact Contact;

        /// <summary>
        /// Exact, case-sensitive name match against the loaded contacts. No match throws.
        /// </summary>
        public void ResolveContact(IEnumerable<Contact> contacts) {
            foreach (Contact c in contacts) {
                if (c.Name.Equals(this.ContactName, StringComparison.Ordinal)) {
                    this.Contact = c;
                    return;
                }
            }

            throw new ArgumentException(
                string.Format("Cannot resolve contact {0}", this.ContactName));
        }
    }

    /// <summary>
    /// Says which channels a rule uses for one contact group. Attempts keeps its initial value 1
    /// when the attribute is absent.
    /// </summary>
    public class ContactNotification {
        [XmlAttribute("contactGroupName")]
        public string ContactGroupName;

        [XmlAttribute("sendSms")]
        public bool SendSms;

        [XmlAttribute("sendEmail")]
        public bool SendEmail;

        [XmlAttribute("attempts")]
        public int Attempts = 1;

        [NonSerialized]
        public ContactGroup ContactGroup;

        /// <summary>
        /// The list is always ordered Sms before Email, e.g. both flags give [Sms, Email] and
        /// neither gives an empty list.
        /// </summary>
        public IEnumerable<NotificationType> GetNotificationTypes() {
            List<NotificationType> types = new List<NotificationType>();
            if (this.SendSms)
                types.Add(NotificationType.Sms);
            if (this.SendEmail)
                types.Add(NotificationType.Email);
            return types;
        }

        /// <summary>
        /// Joins the types with commas, e.g. "Sms,Email", "Email", or "" when no flag is set.
        /// </summary>
        public string GetNotificationTypesString() {
            string s = string.Empty;
            foreach (NotificationType n in this.GetNotificationTypes()) {
                if (s.Length > 0)
                    s += ",";
                s += n.ToString();
            }
            return s;
        }

        /// <summary>
        /// After finding the group by exact name, requires at least one channel. It then checks
        /// every member's contact against each chosen channel. It reads i.Contact, so the group's
        /// items must already be resolved. A group with no items passes.
        /// </summary>
        public void ResolveContactGroup(IEnumerable<ContactGroup> contactGroups) {
            foreach (ContactGroup g in contactGroups) {
                if (g.Name.Equals(this.ContactGroupName, StringComparison.Ordinal)) {
                    this.ContactGroup = g;

                    if (!this.SendEmail && !this.SendSms)
                        throw new ArgumentException(
                            string.Format(
                                "Contact group {0} must specify at least one type of notification: email or sms",
                                this.ContactGroupName));

                    foreach (ContactGroupItem i in this.ContactGroup.ContactGroupItems) {
                        if (
                            this.SendEmail && 
                            string.IsNullOrEmpty(i.Contact.Email))
                            throw new ArgumentException(
                                string.Format(
                                    "Contact group {0}, contact {1} must have valid email",
                                    this.ContactGroupName,
                                    i.ContactName));
                        if (
                            this.SendSms &&
                            string.IsNullOrEmpty(i.Contact.Phone))
                            throw new ArgumentException(
                                string.Format(
                                    "Contact group {0}, contact {1} must have valid phone number to send sms",
                                    this.ContactGroupName,
                                    i.ContactName));
                    }

                    return;
                }
            }
            throw new ArgumentException(
                string.Format("Cannot resolve contact group {0}", this.ContactGroupName));
        }
    }

    /// <summary>
    /// Links an alarm group and/or a single alarm to contact groups, with timing values and a
    /// faulted flag read as given.
    /// </summary>
    public class Rule {
        [XmlAttribute("alarmGroupId")]
        public string AlarmGroupIdString;

        [XmlAttribute("alarmId")]
        public string AlarmIdString;

        [XmlAttribute("description")]
        public string Description;

        [XmlAttribute("notificationInitialTimeout")]
        public int NotificationInitialTimeout;

        [XmlAttribute("notificationInterval")]
        public int NotificationInterval;

        [XmlAttribute("notifyFaulted")]
        public bool NotifyFaulted;

        [XmlArray(ElementName = "contactNotifications")]
        [XmlArrayItem(typeof(ContactNotification), ElementName = "contactNotification")]
        public ContactNotification[] ContactNotifications;

        [NonSerialized]
        public Guid AlarmGroupId;

        [NonSerialized]
        public Guid AlarmId;

        /// <summary>
        /// A missing or empty id becomes Guid.Empty instead of an error. Only text that is present
        /// but not a valid Guid throws.
        /// </summary>
        public void ResolveIds() {
            if (!string.IsNullOrEmpty(this.AlarmGroupIdString)) {
                try {
                    this.AlarmGroupId = new Guid(this.AlarmGroupIdString);
                } catch (Exception) {
                    throw new ArgumentException(string.Format(
                        "Cannot resolve alarmGroupId: {0}", this.AlarmGroupIdString));
                }
            } else {
                this.AlarmGroupId = Guid.Empty;
            }

            if (!string.IsNullOrEmpty(this.AlarmIdString)) {
                try {
                    this.AlarmId = new Guid(this.AlarmIdString);
                } catch (Exception) {
                    throw new ArgumentException(string.Format(
                        "Cannot resolve alarmId: {0}", this.AlarmIdString));
                }
            } else {
                this.AlarmId = Guid.Empty;
            }
        }
    }

    /// <summary>
    /// A weekly window in a named system time zone, with one DaySchedule per weekday.
    /// </summary>
    public class Schedule {
        [XmlAttribute("name")]
        public string Name;

        [XmlAttribute("timeZoneId")]
        public string TimeZoneId;

        [NonSerialized]
        private TimeZoneInfo _timeZoneInfo;
        public TimeZoneInfo TimeZoneInfo {
            get {
                return this._timeZoneInfo;
            }
        }

        [XmlArray(ElementName = "daySchedules")]
        [XmlArrayItem(typeof(DaySchedule), ElementName = "daySchedule")]
        public DaySchedule[] DaySchedules;

        /// <summary>
        /// Checks the name, then looks up the time zone (a null or unknown id throws), then
        /// requires exactly seven day schedules and parses each one's times.
        /// </summary>
        public void Resolve() {
            if (string.IsNullOrEmpty(this.Name))
                throw new ArgumentException(string.Format(
                    "Schedule cannot have empty name"));

            try {
                this._timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(this.TimeZoneId);
            } catch (Exception) {
                throw new ArgumentException(string.Format(
                    "Cannot resolve time zone {0} for schedule {1}", this.TimeZoneId, this.Name));
            }

            // The seven entries are indexed by DayOfWeek, so entry 0 is Sunday and entry 6 is
            // Saturday.
            if (this.DaySchedules == null || this.DaySchedules.Length != 7)
                throw new ArgumentException(string.Format(
                    "Schedule {0} does not have 7 day schedules", this.Name));

            foreach (DaySchedule d in this.DaySchedules) {
                d.ResolveFromTo();
            }
        }

        /// <summary>
        /// dt must be UTC or unspecified; ConvertTimeFromUtc rejects a Local kind. For example,
        /// Monday 22:30 UTC in a UTC+2 zone becomes Tuesday 00:30, so DaySchedules[2] decides.
        /// </summary>
        public bool IsInSchedule(DateTime dt) {
            dt = TimeZoneInfo.ConvertTimeFromUtc(dt, this._timeZoneInfo);
            int day = (int)dt.DayOfWeek;
            TimeSpan ts = dt.TimeOfDay;
            return this.DaySchedules[day].IsInSchedule(ts);
        }
    }

    public class DaySchedule {
        /// <summary>
        /// Hours, minutes and seconds separated by colons, each allowed as one or two digits, e.g.
        /// "8:05:00".
        /// </summary>
        const string TimeFormat = @"%h\:%m\:%s";

        [XmlAttribute("from")]
        public string FromStringValue;

        [XmlAttribute("to")]
        public string ToStringValue;

        [NonSerialized]
        public TimeSpan From;

        [NonSerialized]
        public TimeSpan To;

        /// <summary>
        /// Both values are parsed with the invariant culture. A null or badly formed value in
        /// either one throws a single ArgumentException showing both raw strings.
        /// </summary>
        public void ResolveFromTo() {
            try {
                this.From =
                    TimeSpan.ParseExact(
                        this.FromStringValue,
                        TimeFormat,
                        System.Globalization.CultureInfo.InvariantCulture);
                this.To =
                    TimeSpan.ParseExact(
                        this.ToStringValue,
                        TimeFormat,
                        System.Globalization.CultureInfo.InvariantCulture);
            } catch (Exception) {
                throw new ArgumentException(string.Format(
                    "Cannot parse day schedule, from={0}, to={1}",
                    this.FromStringValue,
                    this.ToStringValue));
            }
        }

        /// <summary>
        /// Both ends are inclusive, e.g. from 08:00:00 to 17:00:00 includes 17:00:00 but not
        /// 17:00:01. When From is later than To, no time matches.
        /// </summary>
        public bool IsInSchedule(TimeSpan ts) {
            return this.From <= ts && ts <= this.To;
        }
    }

    /// <summary>
    /// Declaration order sets the order used by GetNotificationTypes and the names shown by
    /// GetNotificationTypesString.
    /// </summary>
    public enum NotificationType { Sms, Email }
}
