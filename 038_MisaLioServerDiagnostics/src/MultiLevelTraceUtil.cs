/*
 * Formats messages at four levels and writes them through System.Diagnostics.Trace, filtered by
 * one shared TraceSwitch; Info, Warning and Error are also written to the Windows event log when
 * the "MisaLio" event source exists. Initialize must run first: until it does, Verbose, Info and
 * Warning write nothing and Refresh does nothing, while Error always writes. Only the first
 * Initialize call sets the switch and category, but each call repeats the event source check.
 * Refresh reloads trace configuration at most once per interval. Defining TRACE keeps the Trace
 * calls in this file compiled in.
 */
#define TRACE

using System;
using System.Diagnostics;
using System.Text;

namespace MisaLio.Server.Diagnostics
{
    public class TraceUtilInitializer
    {
        /// <summary>
        /// The switch name is fixed, so every initializer shares one switch, and only the first
        /// instance's name becomes the category.
        /// </summary>
        public TraceUtilInitializer(string name)
        {
            TraceUtil.Initialize(name, "GeneralTraceSwitch");
        }
    }

    public class TraceUtil
    {
        /// <summary>
        /// Used as the message prefix until Initialize replaces it, which matters for Error because
        /// it can write before initialization.
        /// </summary>
        private static string _category = "MisaLio.GenericTraceUtil";
        private const string EventSourceName = "MisaLio";
        private static TraceSwitch _traceSwitch;
        /// <summary>
        /// The lock covers only the setup in Initialize; Refresh and the writing methods read these
        /// fields without it.
        /// </summary>
        private static object _lockObject = new object();
        private static DateTime _lastTraceConfigRefresh;
        private static TimeSpan _refreshInterval;
        private static EventLog _eventLog;

        public static void Initialize(string category, string switchName)
        {
            lock (_lockObject)
            {
                if (_traceSwitch == null)
                {
                    _traceSwitch = new TraceSwitch(switchName, "MisaLio trace switch for " + category);
                    _category = category;
                    _lastTraceConfigRefresh = DateTime.UtcNow;
                    _refreshInterval = new TimeSpan(0, 0, 10);
                }
                else
                {
                    // A repeated call keeps the first category, so this warning is still prefixed
                    // with the old one.
                    if (_traceSwitch.TraceWarning)
                    {
                        Trace.WriteLine(String.Format("Trace object re-initialization attempt ignored, new category is {0}", category), _category);
                    }
                }
            }

            // Event Source existence must be detected using Event Source name only. In other cases we will have en exception
            // thrown by .NET API
            try
            {
                bool isEventSourceCreated = false;
                try
                {
                    // If this throws, isEventSourceCreated stays false, so the check below also
                    // reports the source as missing and returns.
                    isEventSourceCreated = EventLog.SourceExists(EventSourceName);
                }
                catch (Exception ex)
                {
                    // no justification to Initialize method failure, just report and continue
                    Trace.WriteLine(String.Format("Cannot detect event source presence: {0}, error {1}", EventSourceName, ex.Message), 
                        String.Format("{0} (Error  )", _category));
                }

                if (!isEventSourceCreated)
                {
                    Trace.WriteLine("Cannot write to event log, event source not found: MisaLio", String.Format("{0} (Error  )", _category));
                    // Returning here leaves _eventLog unchanged, so a log created by an earlier
                    // call stays in use.
                    return;
                }

                _eventLog = new EventLog();
                _eventLog.Source = EventSourceName;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Cannot write to event log, cannot check event source presence: {0}. {1}", 
                    EventSourceName, ex.ToString()), String.Format("{0} (Error  )", _category));
            }
        }

        /// <summary>
        /// For example "a\r\nb" becomes "a  b", with one space for each removed character.
        /// </summary>
        private static string StripBadCharacters(string msg)
        {
            // the CR and LF characters would cause each line of multiline message to be displayed with its own prefix
            if (msg.IndexOf('\r') != -1 || msg.IndexOf('\n') != -1)
            {
                return msg.Replace('\r', ' ').Replace('\n', ' ');
            }

            return msg;
        }

        public static void Refresh()
        {
            if (_traceSwitch != null)
            {
                DateTime now = DateTime.UtcNow;

                // With a ten-second interval, a call nine seconds after the last refresh does
                // nothing and a call at ten seconds reloads.
                if (now.Subtract(_lastTraceConfigRefresh) >= _refreshInterval)
                {
                    try
                    {
                        Trace.Refresh();
                    }
                    catch (Exception ex)
                    {
                        if (_traceSwitch.TraceWarning)
                        {
                            Trace.WriteLine("Cannot refresh trace configuration: " + ex.ToString(), _category);
                        }
                    }

                    // The timestamp advances even when Trace.Refresh failed, so a failing reload
                    // is retried only once per interval.
                    _lastTraceConfigRefresh = now;
                }
            }
        }

        public static void Verbose(string format, params object[] args)
        {
            // A null switch means Initialize has not run, so nothing is written.
            if (_traceSwitch != null && _traceSwitch.TraceVerbose)
            {
                string data = string.Empty;

                try
                {
                    data = String.Format(format, args);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("TraceUtil.Warning: unexpected error. " + e.ToString(), String.Format("{0} (Error  )", _category));
                    // Unlike Info and Warning, a formatting failure here ends the call without
                    // writing the message line.
                    return;
                }

                // The level labels are padded to the same width, giving prefixes such as
                // "MisaLio.GenericTraceUtil (Verbose)".
                Trace.WriteLine(StripBadCharacters(data), String.Format("{0} (Verbose)", _category));
            }
        }

        public static void Info(string format, params object[] args)
        {
            if (_traceSwitch != null && _traceSwitch.TraceInfo)
            {
                string data = string.Empty;

                try
                {
                    data = String.Format(format, args);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("TraceUtil.Info: unexpected error. " + e.ToString(), String.Format("{0} (Error  )", _category));
                }

                // If formatting failed, data is still empty here, so an empty Info line is written
                // and an empty event entry is attempted.
                Trace.WriteLine(StripBadCharacters(data), String.Format("{0} (Info   )", _category));
                if (_eventLog != null)
                {
                    try
                    {
                        // The event log receives the text without StripBadCharacters, so line
                        // breaks are kept; failures are swallowed so the caller never sees an
                        // exception.
                        _eventLog.WriteEntry(data, EventLogEntryType.Information);
                    }
                    catch (Exception) { }
                }
            }
        }

        public static void Warning(string format, params object[] args)
        {
            if (_traceSwitch != null && _traceSwitch.TraceWarning)
            {
                string data = string.Empty;

                try
                {
                    data = String.Format(format, args);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("TraceUtil.Warning: unexpected error. " + e.ToString(), String.Format("{0} (Error  )", _category));
                }

                Trace.WriteLine(StripBadCharacters(data), String.Format("{0} (Warning)", _category));
                if (_eventLog != null)
                {
                    try
                    {
                        _eventLog.WriteEntry(data, EventLogEntryType.Warning);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// No switch check: errors are written at any trace level, and even before Initialize with
        /// the default category.
        /// </summary>
        public static void Error(string format, params object[] args)
        {
            string data = string.Empty;

            try
            {
                data = String.Format(format, args);
            }
            catch (Exception e)
            {
                Trace.WriteLine("TraceUtil.Error: unexpected error. " + e.ToString(), String.Format("{0} (Error  )", _category));
            }

            // always reported
            Trace.WriteLine(StripBadCharacters(data), String.Format("{0} (Error  )", _category));
            if (_eventLog != null)
            {
                try
                {
                    _eventLog.WriteEntry(data, EventLogEntryType.Error);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits, for example {0x0A, 0xFF} with offset 0 and
        /// length 2 gives "0AFF"; the loop stops at the array end, so an overlong length is cut
        /// short and a null array gives an empty string.
        /// </summary>
        public static string ByteArrayToString(byte[] bytes, int dataOffset, int dataLength)
        {
            StringBuilder sb = new StringBuilder();
            if (bytes != null)
            {
                for (int i = 0; i < dataLength && dataOffset + i < bytes.Length; i++)
                {
                    sb.Append(bytes[dataOffset + i].ToString("X2"));
                }
            }
            return sb.ToString();
        }
    }
}
