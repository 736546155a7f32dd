/*
 * Runs an alarm service that turns polled live data into alarm events and stores them in a
 * database. Start loads the license, picks the active database target, seeds the event-ID counter
 * from the stored table, loads the alarm XML configuration and then launches three threads.
 * ListenRun polls live data and evaluates the alarms each item feeds, WriteRun drains the shared
 * unwrittenAlarmEvents queue into batched SQL, and DbMaintenanceRun deletes old rows. A file
 * watcher reloads the configuration when the XML is rewritten, while Ack, GetAlarmDefinitions and
 * GetUpdates serve clients from the in-memory alarm groups. Shared collections are guarded by
 * locking on the collection objects themselves, and Stop sets one manual-reset event, joins the
 * threads and closes the connection.
 */
namespace MisaLio.Server.Alarm
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.Data.Common;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;

    using MisaLio.Common;
    using MisaLio.Common.Dto.Alarm;
    using MisaLio.Common.Dto.LiveData;
    using MisaLio.Expression;
    using MisaLio.Server;
    using MisaLio.Server.Diagnostics;
    using MisaLio.Server.Licensing;
    using MisaLio.Server.LiveData;

    using ServiceModel = System.ServiceModel;
    #endregion Using Directives

    /// <summary>
    /// Implementation of the Alarm WCF service.
    /// </summary>
    ///
    [ServiceModel.ServiceBehavior(InstanceContextMode = ServiceModel.InstanceContextMode.Single, ConcurrencyMode = ServiceModel.ConcurrencyMode.Multiple)]
    public class AlarmDispatcher : IConfigurator, IAlarmServer
    {
        #region Local Constants
        private const string eventLogSourceName = @"MisaLioAlarmService";

        private const string timestampFormat = @"yyyy-MM-dd HH:mm:ss.fff";

        // value of the AlarmEventId assigned the first alarm event in the database/queue
        private const long firstAlarmEventId = 1L;

        /// <summary>
        /// Equal to long.MinValue, which is the value the event-ID counter is seeded with when
        /// alarm conversion is off and the table is empty.
        /// </summary>
        private const long noAckedAlarmEventId = long.MinValue;

        /// <summary>
        /// Milliseconds ListenRun waits between live-data polls; the wait is on stopRequestedEvent,
        /// so it returns early as soon as Stop sets the event.
        /// </summary>
        private const int listenInterval = 500;

        private const int threadJoinInterval = 10;

        private const int stopTimeoutMilliseconds = 30000;

        private const string alarmsXmlFileName = @"Alarms.xml";
        #endregion Local Constants

        #region Local Data Members
        /// <summary>
        /// Read from the AlarmConversionEnabled app setting in Start. It decides which range of
        /// stored event IDs InitializeDatabase accepts and which of a signal's two ack event IDs
        /// Ack uses.
        /// </summary>
        private bool alarmConversionEnabled;

        /// <summary>
        /// The three worker threads are started at the end of Start and joined, or aborted after
        /// the deadline, by Stop.
        /// </summary>
        private System.Threading.Thread updateThread;
        private System.Threading.Thread writeThread;
        private System.Threading.Thread dbMaintenanceThread;
        /// <summary>
        /// Manual-reset, so once Stop sets it every loop's WaitOne returns true and keeps returning
        /// true; nothing in this class resets it.
        /// </summary>
        private System.Threading.EventWaitHandle stopRequestedEvent = new EventWaitHandle(false, EventResetMode.ManualReset);

        /// <summary>
        /// Set by LoadAlarmConfig and cleared by ListenRun, which then serializes its live-data
        /// request again so subscriptions from a reload reach the next poll.
        /// </summary>
        private bool isFirstUpdate;
        private IDbTargetConfigurationElement dbTargetConfigurationElement;
        /// <summary>
        /// True when WriteCommand has no "{3:" placeholder. Timestamps are then written, and
        /// maintenance cutoffs passed, as DateTime.Ticks instead of formatted DateTime values.
        /// </summary>
        private bool isWriteCommandWithLong;
        /// <summary>
        /// One connection shared by WriteEvents, DbMaintenanceRun, EnsureDbConnection and Stop;
        /// each of them locks the connection object itself while using it.
        /// </summary>
        private System.Data.Common.DbConnection dbConnection;

        /// <summary>
        /// Group ID to its AlarmIndex, whose ByItemId maps alarm ID to evaluator. Readers and
        /// writers lock this dictionary; a reload adds or renames groups but never removes one.
        /// </summary>
        private Dictionary<Guid, AlarmIndex> alarmGroups;
        /// <summary>
        /// Priority levels as DTOs, cleared and refilled by every configuration load and serialized
        /// on request by GetPriorityConfiguration.
        /// </summary>
        private PriorityLevelItemList priorityLevelDtoList = new PriorityLevelItemList();

        /// <summary>
        /// Replaced by a fresh GUID on every live-data reload and passed to the multiplexor with
        /// each GetLiveData call.
        /// </summary>
        private System.Guid deploymentId = Guid.Empty;

        /// <summary>
        /// Like deploymentId, replaced by a new GUID on every reload and sent with each GetLiveData
        /// call.
        /// </summary>
        private System.Guid alarmServiceId = Guid.Empty;

        /// <summary>
        /// Copied from the configuration's BatchSessionLifeSpan and passed unchanged to
        /// GetLiveData.
        /// </summary>
        private int batchSessionLifespan;

        /// <summary>
        /// Live-data item ID to its subscription, which holds the request, the last value and
        /// status, and the IDs of the alarms to look up when the item changes. Locked while being
        /// rebuilt and while the listener processes responses.
        /// </summary>
        private Dictionary<Guid, AlarmSubscription> liveDataItems;
        private System.IO.FileSystemWatcher alarmsXmlFileWatcher;
        /// <summary>
        /// Last write time of the XML file already handled; repeated watcher events for the same
        /// save compare equal and are ignored.
        /// </summary>
        private DateTime alarmsXmlFileLastWriteTime;

        /// <summary>
        /// Queue of alarm events not yet stored. Evaluations, acks, clears and disables append to
        /// it under its lock, and WriteRun takes its whole content each interval.
        /// </summary>
        private List<AlarmEvent> unwrittenAlarmEvents;

        /// <summary>
        /// Every variable name an alarm expression can refer to, from live-data subscriptions and
        /// deployment variables; LoadAlarmConfig rejects a name that appears in both or twice.
        /// </summary>
        private Dictionary<string, IVariable> allVariables;

        /// <summary>
        /// Optional counters, created in Start only when their category exists; every update to
        /// them is guarded by isPerformanceCounterEnabled.
        /// </summary>
        private PerformanceCounter alarmCounterRaw;
        private PerformanceCounter alarmCounterBase;
        private PerformanceCounter alarmCounterAdded;
        private PerformanceCounter alarmCounterRemoved;
        private PerformanceCounter evaluationCounterAdded;
        private PerformanceCounter conversionRequestCounterAdded;
        private PerformanceCounter conversionRequestCounterRemoved;
        private PerformanceCounter subscriberCounterRaw;

        private bool isPerformanceCounterEnabled;

        /// <summary>
        /// Loaded in Start; its Alarms count caps how many alarms LoadAlarmConfig leaves enabled.
        /// </summary>
        private LicenseInfo licenseInfo;

        /// <summary>
        /// Static, so one multiplexor instance serves every AlarmDispatcher in the process.
        /// </summary>
        private static Multiplexor multiplexor = new Multiplexor();
        #endregion Local Data Members

        #region Constructors
        /// <summary>
        /// Constructor usually called by the WCF service.
        /// </summary>
        ///
        public AlarmDispatcher()
        {
        }
        #endregion Constructors

        #region IConfigurator
        /// <summary>
        /// Opens the executable's own configuration file, without roaming or local user overrides.
        /// </summary>
        public System.Configuration.Configuration GetConfiguration()
        {
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        }
        #endregion IConfigurator

        #region Utility Methods
        /// <summary>
        /// Determine whether an alarm event ID indicates a null event, i.e., no event.
        /// </summary>
        /// <param name="id">The alarm event ID to be checked.</param>
        ///
        /// <returns><c>True</c> if the ID indicates that there is no alarm event.</returns>
        private static bool IsNullEvent(long id)
        {
            // Any ID below firstAlarmEventId counts as no event: 0, -5 and long.MinValue all
            // return true, while 1 and above return false.
            return id < firstAlarmEventId;
        }

        /// <summary>
        /// Linear search through every group's alarm IDs, returning the group that currently holds
        /// the alarm or null. UpsertAlarm calls it while alarmGroups is locked, so no lock is taken
        /// here.
        /// </summary>
        private AlarmIndex FindAlarmIndexByAlarmId(Guid id)
        {
            foreach (AlarmIndex current in this.alarmGroups.Values)
            {
                foreach (Guid current2 in current.ByItemId.Keys)
                {
                    if (current2 == id)
                    {
                        return current;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Places one alarm definition in the given group. An alarm already held by another group
        /// is first moved over, keeping its evaluator object. The evaluator then is either replaced
        /// by a new one built from the definition, when MatchesDefinition returns true, or updated
        /// in place from the definition with the new message length. An ID not yet held anywhere
        /// gets a new evaluator.
        /// </summary>
        private void UpsertAlarm(AlarmIndex parent, AlarmDefinition alarmDefinition, AlarmConfiguration config)
        {
            AlarmIndex alarmGroup = this.FindAlarmIndexByAlarmId(alarmDefinition.Id);
            if (alarmGroup != null)
            {
                if (alarmGroup != parent)
                {
                    // The evaluator object itself is moved, so whatever state it holds travels
                    // with it to the new group.
                    parent.ByItemId.Add(alarmDefinition.Id, alarmGroup.ByItemId[alarmDefinition.Id]);
                    alarmGroup.ByItemId.Remove(alarmDefinition.Id);
                }
                AlarmEvaluator alarm = parent.ByItemId[alarmDefinition.Id];
                if (alarm.MatchesDefinition(alarmDefinition))
                {
                    parent.ByItemId.Remove(alarmDefinition.Id);
                    parent.ByItemId.Add(alarmDefinition.Id, new AlarmEvaluator(alarmDefinition, config.MaxMessageLength));
                    return;
                }
                alarm.UpdateFrom(alarmDefinition);
                alarm.MessageLength = config.MaxMessageLength;
                return;
            }
            parent.ByItemId.Add(alarmDefinition.Id, new AlarmEvaluator(alarmDefinition, config.MaxMessageLength));
        }

        /// <summary>
        /// Merges the configuration's groups into alarmGroups under its lock. Each definition is
        /// stamped with its group ID and upserted, and every configured alarm ID is collected. Any
        /// evaluator whose ID is not in the new configuration then raises a disabled event, but it
        /// and its group stay in the dictionary.
        /// </summary>
        private void RefreshAlarmGroups(AlarmConfiguration alarmConfig)
        {
            TraceUtil.Info("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", new object[0]);

            Dictionary<Guid, AlarmIndex> obj = this.alarmGroups;
            lock (obj)
            {
                // Every alarm ID of the new configuration; a second definition with the same ID,
                // in the same or another group, makes Add throw.
                Dictionary<Guid, AlarmDefinition> dictionary = new Dictionary<Guid, AlarmDefinition>();
                foreach (AlarmDefinitionGroup current in alarmConfig.AlarmDefinitionGroups)
                {
                    if (!this.alarmGroups.ContainsKey(current.Id))
                    {
                        this.alarmGroups.Add(current.Id, new AlarmIndex
                        {
                            name = current.Description,
                            ByItemId = new Dictionary<Guid, AlarmEvaluator>()
                        });
                    }
                    else
                    {
                        this.alarmGroups[current.Id].name = current.Description;
                    }
                    foreach (AlarmDefinition current2 in current.AlarmDefinitions)
                    {
                        current2.GroupId = current.Id;
                        this.UpsertAlarm(this.alarmGroups[current.Id], current2, alarmConfig);
                        dictionary.Add(current2.Id, current2);
                    }
                }
                foreach (Guid current3 in this.alarmGroups.Keys)
                {
                    AlarmIndex alarmGroup = this.alarmGroups[current3];
                    foreach (Guid current4 in alarmGroup.ByItemId.Keys)
                    {
                        if (!dictionary.ContainsKey(current4))
                        {
                            // Lock order here is alarmGroups, then unwrittenAlarmEvents. Every
                            // nested lock in this class takes unwrittenAlarmEvents innermost,
                            // which keeps the order consistent.
                            object obj2 = this.unwrittenAlarmEvents;
                            lock (obj2)
                            {
                                alarmGroup.ByItemId[current4].RaiseDisabledEvent(DateTime.UtcNow, this.unwrittenAlarmEvents);
                            }
                        }
                    }
                }
            }
            TraceUtil.Info("YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY", new object[0]);
        }

        /// <summary>
        /// Rebuilds liveDataItems from scratch under its lock. Each definition becomes a
        /// subscription with an empty alarm ID list and a request carrying its data source,
        /// template and template parameters. New deployment and service GUIDs are drawn on every
        /// call, and the batch session lifespan is taken from the configuration.
        /// </summary>
        private void RefreshLiveDataDefinitions(AlarmConfiguration alarmConfig)
        {
            TraceUtil.Info("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", new object[0]);

            Dictionary<Guid, AlarmSubscription> obj = this.liveDataItems;
            lock (obj)
            {
                this.liveDataItems.Clear();
                this.deploymentId = Guid.NewGuid();
                this.alarmServiceId = Guid.NewGuid();
                this.batchSessionLifespan = alarmConfig.BatchSessionLifeSpan;
                LiveDataItemDefinition[] liveDataItemDefinitions = alarmConfig.LiveDataItemDefinitions;
                for (int index = 0; index < liveDataItemDefinitions.Length; index++)
                {
                    LiveDataItemDefinition liveDataItemDefinition = liveDataItemDefinitions[index];
                    // A duplicate item ID throws; subscriptions added before it remain, because
                    // the dictionary was cleared first.
                    if (this.liveDataItems.ContainsKey(liveDataItemDefinition.Id))
                    {
                        throw new ArgumentException("liveDataItemDefinition.Id=" + liveDataItemDefinition.Id);
                    }
                    this.liveDataItems.Add(liveDataItemDefinition.Id, new AlarmSubscription
                    {
                        variableName = liveDataItemDefinition.Name,
                        itemIds = new List<Guid>(),
                        request = new LiveDataRequestItem
                        {
                            DataSourceName = liveDataItemDefinition.DataSource,
                            Id = liveDataItemDefinition.Id,
                            TemplateName = liveDataItemDefinition.TemplateName,
                            TemplateParameters = liveDataItemDefinition.GetParameterList()
                        }
                    });
                    string format = "Added live data item to dictionary - id={0} name={1}";
                    object[] args = new object[2];
                    args[0] = liveDataItemDefinition.Id;
                    args[1] = liveDataItemDefinition.Name;
                    TraceUtil.Verbose(format, args);
                }
            }
            TraceUtil.Info("YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY", new object[0]);
        }

        /// <summary>
        /// Copies the request item of every subscription under the liveDataItems lock, so ListenRun
        /// serializes a complete set even while a reload is running on another thread.
        /// </summary>
        private LiveDataRequestItemList ComposeLiveDataRequestItemList()
        {
            TraceUtil.Info("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", new object[0]);
            LiveDataRequestItemList result = new LiveDataRequestItemList();

            Dictionary<Guid, AlarmSubscription> obj = this.liveDataItems;
            lock (obj)
            {
                foreach (AlarmSubscription current in this.liveDataItems.Values)
                {
                    result.Add(current.request);
                    TraceUtil.Info("Add param - {0}", new object[]
                    {
                        current.variableName
                    });
                }
            }
            TraceUtil.Info("YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY", new object[0]);
            return result;
        }

        /// <summary>
        /// Reads and applies the alarm XML in a fixed order: alarm groups, then live-data
        /// subscriptions, then the variable table, then dependency registration and the license
        /// cap, then priorities and counters. It throws on an out-of-range message length, a
        /// duplicate variable name or a subscription without a matching definition. Runs from Start
        /// and from the file watcher.
        /// </summary>
        private void LoadAlarmConfig()
        {
            TraceUtil.Info("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", new object[0]);
            // The file sits under the common application data folder, in the same directory the
            // watcher in Start observes.
            string text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MisaLio.Server.Alarm", "Alarms.xml");
            // A missing file is only logged; LoadFromFile is still called and decides what happens
            // next.
            if (!File.Exists(text))
            {
                TraceUtil.Error(string.Format("Waiting for file {0} (Is DAServer.UI running?)", text), new object[0]);
            }

            AlarmConfiguration alarmConfiguration = AlarmConfiguration.LoadFromFile(text);
            // Accepted lengths are 0 through 255 inclusive; 256 and any negative value are
            // rejected before anything is applied.
            if (alarmConfiguration.MaxMessageLength < 0 || alarmConfiguration.MaxMessageLength >= 256)
            {
                throw new ArgumentException("MaxMessageLength must be >= 0 && < 256");
            }
            this.RefreshAlarmGroups(alarmConfiguration);
            this.RefreshLiveDataDefinitions(alarmConfiguration);
            // Variable name to type code, handed to each alarm when it resolves its dependencies
            // and bounds.
            Dictionary<string, TypeCode> dictionary = new Dictionary<string, TypeCode>();
            // Rebuilt on every load from the subscriptions just refreshed plus the deployment
            // variables of the current deployment state.
            this.allVariables = new Dictionary<string, IVariable>();
            LiveDataItemDefinition liveDataItemDefinition;
            foreach (AlarmSubscription liveDataItem in this.liveDataItems.Values)
            {
                if (this.allVariables.ContainsKey(liveDataItem.variableName))
                {
                    throw new ArgumentException(string.Format("Invalid definition (Duplicate name: {0})", liveDataItem.variableName));
                }
                this.allVariables.Add(liveDataItem.variableName, liveDataItem);
                // Each subscription must have a definition of the same name; that definition's
                // TypeCode becomes the variable's type.
                liveDataItemDefinition = alarmConfiguration.FindLiveDataDefinition(liveDataItem.variableName);
                if (liveDataItemDefinition == null)
                {
                    throw new InvalidOperationException(string.Format("liveDataItemDefinition is missing: liveDataItem.Name={0}", liveDataItem.variableName));
                }
                dictionary.Add(liveDataItem.variableName, liveDataItemDefinition.TypeCode);
            }
            DeploymentVariable deploymentVariable;
            foreach (DeploymentVariableDefinition current in alarmConfiguration.CurrentDeploymentState.DeploymentVariables)
            {
                if (this.allVariables.ContainsKey(current.Name))
                {
                    throw new ArgumentException(string.Format("Invalid definition (Duplicate name: {0})", current.Name));
                }
                // Deployment variables take their type code from the value they wrap.
                deploymentVariable = new DeploymentVariable(current);
                this.allVariables.Add(current.Name, deploymentVariable);
                dictionary.Add(current.Name, deploymentVariable.variableValue.TypeCode);
            }
            // num counts alarms that end up in Normal status and num2 sums their threshold counts.
            // The license check compares against num before the current alarm is counted: with a
            // license of 2 and three Normal alarms, the first two raise num to 2, and the third
            // sees 2 >= 2 and is disabled.
            int num = 0;
            int num2 = 0;

            lock (this.alarmGroups)
            {
                foreach (AlarmIndex current2 in this.alarmGroups.Values)
                {
                    foreach (AlarmEvaluator current3 in current2.ByItemId.Values)
                    {
                        // Dependencies and bounds are resolved against the new variable table for
                        // every alarm, including those the cap is about to disable.
                        current3.RegisterDependencies(dictionary, this.allVariables);
                        current3.EvaluateBounds(dictionary, this.allVariables);
                        current3.CheckAllBounds();
                        if (num >= this.licenseInfo.Alarms)
                        {
                            current3.Disable();
                            TraceUtil.Error("************************* Alarm \"{0}\" has been disabled as the maximum number of licensed alarms has been reached ({1})", new object[]
                            {
                                current3.AlarmId,
                                this.licenseInfo.Alarms
                            });
                        }
                        // Only alarms still in Normal status after the cap check are counted
                        // toward num and num2.
                        if (current3.Status == AlarmStatus.Normal)
                        {
                            num++;
                            num2 += current3.ThresholdCount;
                        }
                    }
                }
            }
            // Priorities are rebuilt from scratch, so levels removed from the XML disappear from
            // GetPriorityConfiguration.
            this.priorityLevelDtoList.Clear();
            foreach (PriorityLevel current4 in alarmConfiguration.PriorityLevels)
            {
                this.priorityLevelDtoList.Add(current4.ToDto());
            }
            // Current active alarms receives the threshold total, total configured alarms the
            // count of Normal alarms, and total evaluations the subscription count.
            if (this.isPerformanceCounterEnabled)
            {
                this.alarmCounterRaw.RawValue = (long)num2;
                this.alarmCounterBase.RawValue = (long)num;
                this.evaluationCounterAdded.RawValue = (long)this.liveDataItems.Count;
            }
            this.isFirstUpdate = true;
            TraceUtil.Info("YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY", new object[0]);
        }

        /// <summary>
        /// Seeds the alarm event-ID counter from the last ID stored in the target table, creating
        /// the table first when the query reports it missing. The stored ID must match the
        /// conversion mode: 1 or more with conversion on, below 1 with it off.
        /// </summary>
        private void InitializeDatabase()
        {
            TraceUtil.Info("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", new object[0]);
            try
            {
                DbCommand dbCommand = this.dbConnection.CreateCommand();
                // The configured command goes through string.Format with no arguments, so doubled
                // braces in it collapse to single ones.
                dbCommand.CommandText = string.Format(this.dbTargetConfigurationElement.GetLastAlarmEventIdCommand, new object[0]);
                // A DBNull result is treated as an empty table.
                object value = dbCommand.ExecuteScalar();
                if (value.GetType() != typeof(DBNull))
                {
                    // Providers return the scalar either as decimal or as long; both end up as a
                    // long.
                    long num = (value.GetType() == typeof(decimal)) ? ((long)((decimal)value)) : ((long)value);
                    // A table written in the other mode is refused. Example: a last ID of 42 with
                    // conversion off throws, and so does a last ID of long.MinValue + 5 with
                    // conversion on.
                    if (this.alarmConversionEnabled && IsNullEvent(num))
                    {
                        throw new ArgumentException("alarmConversionEnabled==true && firstAlarmEventId(2) < lastAlarmEventIdRow[0]");
                    }
                    if (!this.alarmConversionEnabled && !IsNullEvent(num))
                    {
                        throw new ArgumentException("alarmConversionEnabled==false && firstAlarmEventId(2) > lastAlarmEventIdRow[0]");
                    }
                    // The counter continues from the stored ID.
                    AlarmEvaluator.SetEventIdCounter(num);
                }
                else if (this.alarmConversionEnabled)
                {
                    // Empty table with conversion on: numbering starts at 1, the value of
                    // firstAlarmEventId.
                    AlarmEvaluator.SetEventIdCounter(1L);
                }
                else
                {
                    // Empty table with conversion off: the counter starts at long.MinValue, so the
                    // IDs it hands out are negative and IsNullEvent reports them as no event.
                    AlarmEvaluator.SetEventIdCounter(-9223372036854775808L);
                }
            }
            catch (Exception ex)
            {
                // A missing table is recognised only by the provider's message text; the table is
                // created and the whole seeding step runs again. Any other failure is logged and
                // rethrown, which stops Start.
                if (ex.Message.Contains("doesn't exist") || ex.Message.Contains("does not exist"))
                {
                    this.CreateTable();
                    this.InitializeDatabase();
                }
                else
                {
                    TraceUtil.Error("InitializeDatabase failed: {0}", new object[]
                    {
                        ex.Message
                    });
                    throw;
                }
            }
            TraceUtil.Info("YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY", new object[0]);
        }

        /// <summary>
        /// Runs the configured create command; a failure is logged and rethrown to
        /// InitializeDatabase.
        /// </summary>
        private void CreateTable()
        {
            TraceUtil.Info("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", new object[0]);
            try
            {
                DbCommand dbCommand = this.dbConnection.CreateCommand();
                dbCommand.CommandText = string.Format(this.dbTargetConfigurationElement.CreateCommand, new object[0]);
                dbCommand.ExecuteScalar();
            }
            catch (Exception ex)
            {
                TraceUtil.Error("CreateTable failed: {0}", new object[]
                {
                    ex.Message
                });
                throw ex;
            }
            TraceUtil.Info("YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY", new object[0]);
        }

        /// <summary>
        /// Creates the connection through the provider factory registered under the target's
        /// invariant name and opens it. Any failure, including an unregistered provider, surfaces
        /// as InvalidOperationException naming the provider, with the original exception inside.
        /// </summary>
        private void InitializeDbConnection()
        {
            TraceUtil.Info("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", new object[0]);
            try
            {
                DbProviderFactory factory = DbProviderFactories.GetFactory(this.dbTargetConfigurationElement.ProviderInvariantName);
                this.dbConnection = factory.CreateConnection();
                this.dbConnection.ConnectionString = this.dbTargetConfigurationElement.ConnectionString;
                this.dbConnection.Open();
            }
            catch (Exception innerException)
            {
                throw new InvalidOperationException("Exception from IDbTargetConfigurationElement.CreateConnection - provider=" + this.dbTargetConfigurationElement.ProviderInvariantName, innerException);
            }
            TraceUtil.Info("YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY", new object[0]);
        }

        /// <summary>
        /// Brings the shared connection back to Open: a Broken connection is closed first, so the
        /// Closed branch then reopens it. Errors are logged and swallowed, which is why callers
        /// check State before using the connection.
        /// </summary>
        private void EnsureDbConnection()
        {
            TraceUtil.Verbose("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", new object[0]);
            try
            {
                lock (this.dbConnection)
                {
                    if (this.dbConnection.State == ConnectionState.Broken)
                    {
                        TraceUtil.Warning("Closing broken connection - provider={0}", new object[]
                        {
                            this.dbTargetConfigurationElement.ProviderInvariantName
                        });
                        this.dbConnection.Close();
                    }
                    if (this.dbConnection.State == ConnectionState.Closed)
                    {
                        TraceUtil.Warning("Reopening closed connection - provider={0}", new object[]
                        {
                            this.dbTargetConfigurationElement.ProviderInvariantName
                        });
                        this.dbConnection.ConnectionString = this.dbTargetConfigurationElement.ConnectionString;
                        this.dbConnection.Open();
                    }
                }
            }
            catch (Exception ex)
            {
                TraceUtil.Error("EnsureDbConnection failed - provider={0}{1}{2}", new object[]
                {
                    this.dbTargetConfigurationElement.ProviderInvariantName,
                    Environment.NewLine,
                    ex.ToString()
                });
            }
            TraceUtil.Verbose("YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY", new object[0]);
        }
        #endregion Utility Methods

        #region Public Methods
        /// <summary>
        /// Start this service.
        /// </summary>
        ///
        public void Start()
        {
            TraceUtil.Info("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", new object[0]);
            // Counters are created only when their category already exists; a failure while
            // creating them leaves counting disabled without stopping the service.
            if (PerformanceCounterCategory.Exists("MisaLio Alarm Server"))
            {
                try
                {
                    this.alarmCounterBase = new PerformanceCounter("MisaLio Alarm Server", "Total configured alarms", false);
                    this.alarmCounterRaw = new PerformanceCounter("MisaLio Alarm Server", "Current active alarms", false);
                    this.evaluationCounterAdded = new PerformanceCounter("MisaLio Alarm Server", "Total evaluations", false);
                    this.conversionRequestCounterAdded = new PerformanceCounter("MisaLio Alarm Server", "Total conversion requests", false);
                    this.subscriberCounterRaw = new PerformanceCounter("MisaLio Alarm Server", "Current configured items", false);
                    this.alarmCounterAdded = new PerformanceCounter("MisaLio Alarm Server", "Total alarms raised", false);
                    this.alarmCounterRemoved = new PerformanceCounter("MisaLio Alarm Server", "Total alarms cleared", false);
                    this.conversionRequestCounterRemoved = new PerformanceCounter("MisaLio Alarm Server", "Total alarms converted", false);
                    this.isPerformanceCounterEnabled = true;
                }
                catch (Exception ex)
                {
                    TraceUtil.Error("PerformanceCounters not enabled: {0}", new object[]
                    {
                        ex.Message
                    });
                }
            }
            else
            {
                this.isPerformanceCounterEnabled = false;
            }

            // Initialised before the try so the catch can still report the path.
            string text = string.Empty;
            try
            {
                text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MisaLio.Server.Alarm", "drametix.slk");
                // An unreadable or invalid license falls back to the default license instead of
                // failing Start.
                this.licenseInfo = LicenseManager.LoadLicense(text, LicenseManager.PublicKeyXml);
                TraceUtil.Info("AlarmServer license: {0}", new object[]
                {
                    this.licenseInfo
                });
            }
            catch (Exception ex2)
            {
                this.licenseInfo = LicenseManager.CreateDefaultLicense();
                TraceUtil.Error("Alarm service license retrieval at {0} failed.  Reason: {1} Server limits to base license.", new object[]
                {
                    text,
                    ex2.Message
                });
            }
            // Expiry applies only to non-trial licenses. An expired one is replaced by the default
            // with Alarms set to 0, and since num >= 0 always holds, LoadAlarmConfig then disables
            // every alarm.
            if (!this.licenseInfo.IsTrial)
            {
                DateTime expiryDate = this.licenseInfo.GetExpiryDate();
                if (DateTime.UtcNow > expiryDate)
                {
                    this.licenseInfo = LicenseManager.CreateDefaultLicense();
                    this.licenseInfo.Alarms = 0;
                    TraceUtil.Error("License has expired on {0}.  Server limits to base license.", new object[]
                    {
                        expiryDate.ToString("yyyy-MM-dd HH:mm:ss.fff")
                    });
                }
            }
            // The setting is mandatory and must parse as a boolean; otherwise Start throws before
            // any database or thread work.
            if (!bool.TryParse(ConfigurationManager.AppSettings.Get("AlarmConversionEnabled"), out this.alarmConversionEnabled))
            {
                throw new ArgumentException("AlarmConversionEnabled is missing in AppSettings:  Check Licensing.config");
            }
            // Created here because LoadAlarmConfig and the threads use them, and because these
            // exact objects serve as lock targets for the rest of the instance's life.
            this.alarmGroups = new Dictionary<Guid, AlarmIndex>();
            this.liveDataItems = new Dictionary<Guid, AlarmSubscription>();
            this.unwrittenAlarmEvents = new List<AlarmEvent>();
            System.Configuration.Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            ConfigurationSectionGroup sectionGroup = configuration.GetSectionGroup("DbTargetConfiguration");
            this.dbTargetConfigurationElement = null;
            // Only the first section of the DbTargetConfiguration group is read.
            IDbTargetConfigurationSection dbTargetConfigurationSection = (IDbTargetConfigurationSection)sectionGroup.Sections[0];
            if (dbTargetConfigurationSection.ActiveDbTarget == null || dbTargetConfigurationSection.ActiveDbTarget.Length == 0)
            {
                throw new ArgumentException("IDbTargetConfigurationSection.ActiveDbTarget was not initialized");
            }
            // Names are compared case-sensitively, and the loop does not stop at a match, so when
            // several targets share the active name the last one is used.
            IDbTargetConfigurationElement[] dbTargets = dbTargetConfigurationSection.DbTargets.Cast<IDbTargetConfigurationElement>().ToArray();
            int num = 0;
            while (num < dbTargets.Length)
            {
                IDbTargetConfigurationElement dbTargetConfigurationElement = dbTargets[num];
                if (dbTargetConfigurationElement.Name.Equals(dbTargetConfigurationSection.ActiveDbTarget, StringComparison.Ordinal))
                {
                    this.dbTargetConfigurationElement = dbTargetConfigurationElement;
                }
                num++;
            }
            if (this.dbTargetConfigurationElement == null)
            {
                throw new ArgumentException("IDbTargetConfigurationElement named \"" + dbTargetConfigurationSection.ActiveDbTarget + "\" was not defined");
            }
            // Example: a WriteCommand with "{3}" writes Timestamp.Ticks, while one with
            // "{3:yyyy-MM-dd HH:mm:ss}" writes the formatted DateTime.
            this.isWriteCommandWithLong = (!this.dbTargetConfigurationElement.WriteCommand.Contains("{3:"));
            // Connection, then table seeding, then configuration: the threads started below depend
            // on all three being in place.
            this.InitializeDbConnection();
            this.InitializeDatabase();
            try
            {
                this.LoadAlarmConfig();
            }
            catch (IOException ex3)
            {
                // A locked XML file at startup is logged and rethrown, so Start fails rather than
                // running with no alarms loaded.
                TraceUtil.Error(string.Format("File {0} cannot be loaded at this time.  Another process must be accessing it.  Reason: {1}", "Alarms.xml", ex3.Message), new object[0]);
                throw ex3;
            }
            // Threads start only after the configuration has loaded; ListenRun first replays
            // events through UpdateFromDataServer before it begins polling.
            this.dbMaintenanceThread = new Thread(new ThreadStart(this.DbMaintenanceRun));
            this.dbMaintenanceThread.Start();
            this.updateThread = new Thread(new ThreadStart(this.ListenRun));
            this.updateThread.Start();
            this.writeThread = new Thread(new ThreadStart(this.WriteRun));
            this.writeThread.Start();

            // The watcher is enabled last, so no reload can run before the collections, connection
            // and threads exist.
            this.alarmsXmlFileWatcher = new FileSystemWatcher(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MisaLio.Server.Alarm"), "Alarms.xml");
            this.alarmsXmlFileWatcher.NotifyFilter = NotifyFilters.LastWrite;
            this.alarmsXmlFileWatcher.Changed += new FileSystemEventHandler(this.HandleAlarmsXmlFileChanged);
            this.alarmsXmlFileWatcher.EnableRaisingEvents = true;
            TraceUtil.Info("YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY", new object[0]);
        }

        /// <summary>
        /// Reloads the configuration when the watched XML is written; it runs on a watcher thread,
        /// alongside ListenRun. Comparing the file's UTC last-write time with the stored one drops
        /// the repeated Changed events a single save usually produces. The stored time is updated
        /// before the load, so each distinct write time gets one attempt, and the one-second sleep
        /// gives the writing process time to finish.
        /// </summary>
        private void HandleAlarmsXmlFileChanged(object sender, FileSystemEventArgs e)
        {
            TraceUtil.Info("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", new object[0]);
            if (e.ChangeType == WatcherChangeTypes.Changed || e.ChangeType == WatcherChangeTypes.Created)
            {
                DateTime lastWriteTimeUtc = File.GetLastWriteTimeUtc(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MisaLio.Server.Alarm", "Alarms.xml"));
                if (this.alarmsXmlFileLastWriteTime != lastWriteTimeUtc)
                {
                    this.alarmsXmlFileLastWriteTime = lastWriteTimeUtc;
                    try
                    {
                        Thread.Sleep(1000);
                        this.LoadAlarmConfig();
                    }
                    catch (IOException)
                    {
                        TraceUtil.Warning("Alarms.xml file temporarily inaccessible - another process has probably locked the file", new object[0]);
                        return;
                    }
                    catch (Exception ex)
                    {
                        TraceUtil.Error(ex.Message, new object[0]);
                    }
                }
            }
            TraceUtil.Info("YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY", new object[0]);
        }

        /// <summary>
        /// Doubles single quotes so text can sit inside a SQL string literal in WriteCommand, e.g.
        /// it's becomes it''s; a null stays null, and string.Format turns it into an empty string.
        /// </summary>
        private static string EscapeSqlText(string s)
        {
            return s == null ? null : s.Replace("'", "''");
        }

        /// <summary>
        /// Write loop: every WriteInterval seconds, or at once when Stop signals, it takes
        /// everything queued and writes it. The stop flag is tested after the body, so one last
        /// drain runs after Stop and events queued before the stop are still written.
        /// </summary>
        private void WriteRun()
        {
            TraceUtil.Info("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", new object[0]);
            bool stopRequested;
            do
            {
                stopRequested = this.stopRequestedEvent.WaitOne(this.dbTargetConfigurationElement.WriteInterval * 1000, false);
                AlarmEvent[] array;
                // The queue is copied and cleared under its lock, and the database work happens
                // outside it, so evaluations and acks are not held up by database latency.
                lock (this.unwrittenAlarmEvents)
                {
                    array = this.unwrittenAlarmEvents.ToArray();
                    this.unwrittenAlarmEvents.Clear();
                }

                if (array.Length > 0)
                {
                    this.WriteEvents(array);
                }
            }
            while (!stopRequested);
            TraceUtil.Info("YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY", new object[0]);
        }

        /// <summary>
        /// Formats each event with WriteCommand and packs the statements into batches that fit
        /// MaxQueryLength once wrapped in the begin and commit commands. Each batch runs as a
        /// single command text on the shared connection; it is called by WriteRun and by the
        /// start-up replay.
        /// </summary>
        private void WriteEvents(AlarmEvent[] watEvents)
        {
            TraceUtil.Verbose("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX - {0}", new object[]
            {
                watEvents.Length
            });
            StringBuilder stringBuilder = new StringBuilder();
            int num = 0;
            while (num < watEvents.Length)
            {
                AlarmEvent alarmEvent = watEvents[num];
                bool flag = false;
                string text;
                // Argument positions are fixed: 0 alarm ID, 1 group ID, 2 threshold index, 3
                // timestamp, 4 event type as a byte, 5 value, 6 event ID, 7 acked event ID, 8
                // priority, 9 acked-by, 10 message. Invariant culture keeps numbers and dates
                // independent of the server's locale.
                if (this.isWriteCommandWithLong)
                {
                    text = string.Format(CultureInfo.InvariantCulture, this.dbTargetConfigurationElement.WriteCommand, new object[]
                    {
                        alarmEvent.AlarmId,
                        alarmEvent.GroupId,
                        alarmEvent.ThresholdIndex,
                        alarmEvent.Timestamp.Ticks,
                        (byte)alarmEvent.EventType,
                        alarmEvent.Value,
                        alarmEvent.AlarmEventId,
                        alarmEvent.AckedAlarmEventId,
                        alarmEvent.Priority,
                        EscapeSqlText(alarmEvent.AckedBy),
                        EscapeSqlText(alarmEvent.Message)
                    });
                }
                else
                {
                    text = string.Format(CultureInfo.InvariantCulture, this.dbTargetConfigurationElement.WriteCommand, new object[]
                    {
                        alarmEvent.AlarmId,
                        alarmEvent.GroupId,
                        alarmEvent.ThresholdIndex,
                        alarmEvent.Timestamp,
                        (byte)alarmEvent.EventType,
                        alarmEvent.Value,
                        alarmEvent.AlarmEventId,
                        alarmEvent.AckedAlarmEventId,
                        alarmEvent.Priority,
                        EscapeSqlText(alarmEvent.AckedBy),
                        EscapeSqlText(alarmEvent.Message)
                    });
                }
                // A statement joins the batch when the batch is empty or the total stays within
                // MaxQueryLength minus the begin and commit lengths; delimiters are not part of
                // the check. Example: limit 1000, begin 6 and commit 7 give 987, so a
                // 900-character batch plus a 100-character statement (1000) is flushed first. An
                // empty batch accepts even an oversized statement.
                if (stringBuilder.Length == 0 || stringBuilder.Length + text.Length <= this.dbTargetConfigurationElement.MaxQueryLength - this.dbTargetConfigurationElement.WriteTxnBeginCommand.Length - this.dbTargetConfigurationElement.WriteTxnCommitCommand.Length)
                {
                    stringBuilder.Append(text);
                    stringBuilder.Append(this.dbTargetConfigurationElement.QueryDelimiter);
                }
                else
                {
                    flag = true;
                }
                // A batch is flushed when the next statement did not fit or when the last event
                // has been appended.
                if (flag || num == watEvents.Length - 1)
                {
                    // The begin and commit commands wrap the whole batch, so its statements run as
                    // one transaction.
                    string text2 = this.dbTargetConfigurationElement.WriteTxnBeginCommand + stringBuilder.ToString() + this.dbTargetConfigurationElement.WriteTxnCommitCommand;
                    TraceUtil.Verbose("writeIndex={0} - query length={1}", new object[]
                    {
                        num,
                        text2.Length
                    });
                    try
                    {
                        lock (this.dbConnection)
                        {
                            // When the connection is not Open the batch is not executed, and its
                            // events are not put back on the queue.
                            if (this.dbConnection.State == ConnectionState.Open)
                            {
                                DbCommand dbCommand = this.dbConnection.CreateCommand();
                                dbCommand.CommandText = text2;
                                dbCommand.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceUtil.Error("Bad DB write: \"{0}\" \"{1}\"", new object[]
                        {
                            ex.Message,
                            text2
                        });
                        // Closing ends the batch's open transaction; the reopened connection writes the next batch.
                        lock (this.dbConnection)
                        {
                            this.dbConnection.Close();
                        }
                        this.EnsureDbConnection();
                    }
                    stringBuilder = new StringBuilder();
                    // After a flush caused by overflow, num is not advanced, so the same event is
                    // formatted again and starts the next batch.
                    if (flag) continue;
                }
                num++;
            }
            TraceUtil.Verbose("YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY - {0}", new object[]
            {
                watEvents.Length
            });
        }

        /// <summary>
        /// Replays events from the configured local alarm endpoint once at start-up. It asks for
        /// every update since ID 0 for the groups this instance holds, renumbers them with this
        /// instance's event counter, remaps ack references and writes them straight to the
        /// database. A failure to reach the endpoint or read its updates is logged and ends the
        /// replay.
        /// </summary>
        private void UpdateFromDataServer()
        {
            TraceUtil.Info("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", new object[0]);
            // Group GUIDs each followed by a semicolon, for example "<g1>;<g2>;", built under the
            // alarmGroups lock.
            StringBuilder stringBuilder = new StringBuilder();
            lock (this.alarmGroups)
            {
                foreach (System.Guid current in this.alarmGroups.Keys)
                {
                    stringBuilder.Append(current);
                    stringBuilder.Append(';');
                }
            }
            AlarmEventList alarmEventList = new AlarmEventList();
            try
            {
                // The endpoint address and binding come from the client section of the
                // configuration under this name.
                using (ServiceModel.ChannelFactory<IAlarmServer> channelFactory = new ServiceModel.ChannelFactory<IAlarmServer>("NetTcpBinding_IAlarmServerLocal"))
                {
                    try
                    {
                        IAlarmServer provider = channelFactory.CreateChannel();
                        // Zero asks for every event, since any stored ID is greater.
                        long num = 0L;

                        byte[] bytes = provider.GetUpdates(stringBuilder.ToString(), ref num);
                        alarmEventList.Deserialize(bytes);
                    }
                    catch (Exception ex)
                    {
                        TraceUtil.Error("Exception from GetUpdates: {0}", new object[]
                        {
                            ex.Message
                        });
                        return;
                    }
                }
            }
            catch (Exception ex2)
            {
                TraceUtil.Info("DataServer is not ready: {0}", new object[]
                {
                    ex2.Message
                });
                return;
            }
            if (alarmEventList.Count == 0)
            {
                return;
            }
            // Maps each incoming event ID to the one NextEventId hands out, so later acks in the
            // same list can point at the renumbered event. Example: events 10 and 11, where 11
            // acks 10, become N and N+1, and the second one's acked ID becomes N.
            Dictionary<long, long> dictionary = new Dictionary<long, long>();
            foreach (AlarmEvent current2 in alarmEventList)
            {
                long value = AlarmEvaluator.NextEventId;
                dictionary.Add(current2.AlarmEventId, value);
                current2.AlarmEventId = value;
                // Zero means no ack. A referenced event that appears earlier in this list is
                // remapped; otherwise the old ID is kept and a warning logged, which also happens
                // when an ack precedes its event in the list.
                if (current2.AckedAlarmEventId != 0L)
                {
                    if (dictionary.ContainsKey(current2.AckedAlarmEventId))
                    {
                        current2.AckedAlarmEventId = dictionary[current2.AckedAlarmEventId];
                    }
                    else
                    {
                        TraceUtil.Warning("Ack state of an alarm will not be remembered.AckEventId={0} during last session not found", new object[]
                        {
                            current2.AckedAlarmEventId
                        });
                    }
                }
            }
            // Written directly, without passing through the queue and WriteRun.
            this.WriteEvents(alarmEventList.ToArray());
            TraceUtil.Info("YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY", new object[0]);
        }

        /// <summary>
        /// Listener loop. After the one-time replay it polls the shared multiplexor every
        /// listenInterval milliseconds. Responses are split into time slices, and each slice
        /// evaluates the alarms fed by its items; alarms with any input in a bad state are cleared
        /// instead. When the call returns anything other than 0, partition checkpoints are checked,
        /// and subscriptions of failed data sources are marked NotFound with their alarms cleared.
        /// </summary>
        private void ListenRun()
        {
            TraceUtil.Info("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", new object[0]);
            this.UpdateFromDataServer();
            // Passed by reference and kept across polls, so each call receives the checkpoints the
            // previous call returned.
            byte[] checkPointBytes = null;
            byte[] responseBytes = null;
            // Serialized before the loop so the first poll carries the full request.
            byte[] requestBytes = this.ComposeLiveDataRequestItemList().Serialize();
            LiveDataResponseItemList liveDataResponseItemList = new LiveDataResponseItemList();
            while (!this.stopRequestedEvent.WaitOne(listenInterval, false))
            {
                TraceUtil.Verbose("Calling Executive.GetLiveData()", new object[0]);
                // A configuration reload since the last poll changed the subscriptions, so the
                // request is rebuilt before this call.
                if (this.isFirstUpdate)
                {
                    this.isFirstUpdate = false;
                    requestBytes = this.ComposeLiveDataRequestItemList().Serialize();
                }

                int liveData = multiplexor.GetLiveData(this.alarmServiceId, this.deploymentId, this.batchSessionLifespan,
                    requestBytes, true, ref checkPointBytes, out responseBytes, this);
                switch (liveData)
                {
                    // Code 2 asks for the request again: it is rebuilt and the loop moves to the
                    // next poll without reading this response.
                    case 2:
                        requestBytes = this.ComposeLiveDataRequestItemList().Serialize();
                        continue;
                    // Code 4 is informational; the response is then processed like any other.
                    case 4:
                        TraceUtil.Info("Found data from at least one DataServer", new object[0]);
                        break;
                    // The named error codes are only logged; whatever response came back is still
                    // processed below.
                    case 3:
                        TraceUtil.Error("nonzero return code 3 (DataSourceInitializeError) from GetLiveData", new object[0]);
                        break;
                    case 1:
                        TraceUtil.Error("nonzero return code 1 (ComposeResponseItemListError) from GetLiveData", new object[0]);
                        break;
                    case 5:
                        TraceUtil.Error("nonzero return code 5 (LiveDataRequestItemFormatError) from GetLiveData", new object[0]);
                        break;
                    case 6:
                        TraceUtil.Error("nonzero return code 6 (LiveDataCheckPointListFormatError) from GetLiveData", new object[0]);
                        break;
                    case 7:
                        TraceUtil.Error("nonzero return code 7 (LiveDataResponseItemListFormatError) from GetLiveData", new object[0]);
                        break;
                    // Code 0 clears the request, so later polls send null until a reload or a code
                    // 2 rebuilds it.
                    case 0:
                        requestBytes = null;
                        break;
                    default:
                        TraceUtil.Error("nonzero return code {0} (unknown) from Executive.GetLiveData()", new object[]
                        {
                            liveData
                        });
                        break;
                }
                liveDataResponseItemList.Deserialize(responseBytes);
                TraceUtil.Verbose("---------responses = {0}", new object[]
                {
                    liveDataResponseItemList.Count
                });
                // Adds the number of response items received in this poll.
                if (this.isPerformanceCounterEnabled)
                {
                    this.conversionRequestCounterAdded.IncrementBy((long)liveDataResponseItemList.Count);
                }
                if (liveDataResponseItemList.Count > 0)
                {
                    // t becomes the latest timestamp in the response; if every item has 0 ticks,
                    // the current UTC time is used instead. It later stamps the clears of alarms
                    // whose inputs were in a bad state.
                    DateTime t = DateTime.MinValue;
                    foreach (LiveDataResponseItem current in liveDataResponseItemList)
                    {
                        if (current.Timestamp > t)
                        {
                            t = current.Timestamp;
                        }
                    }
                    if (t.Ticks == 0L)
                    {
                        t = DateTime.UtcNow;
                        TraceUtil.Warning("{0} responses with timestamp 0. Current timestamp (UTC) will be used for processing", new object[]
                        {
                            liveDataResponseItemList.Count
                        });
                    }
                    // dictionary holds the current time slice, item ID to subscription;
                    // dictionary2 collects waiting alarms across every slice of this poll.
                    Dictionary<Guid, AlarmSubscription> dictionary = new Dictionary<Guid, AlarmSubscription>();
                    DateTime newMinval = DateTime.MinValue;
                    DateTime dateTime = DateTime.MinValue;
                    Dictionary<Guid, AlarmEvaluator> dictionary2 = null;

                    lock (this.liveDataItems)
                    {
                        foreach (LiveDataResponseItem current2 in liveDataResponseItemList)
                        {
                            // A new slice starts at the first item, when a timestamp goes
                            // backwards, when an item is more than 250 ms after the slice's first
                            // one, or when an item repeats in the slice. Example: items at 0, 100
                            // and 300 ms give a slice of the first two, because 300 - 0 = 300 >
                            // 250, and the third opens a new slice.
                            if (newMinval == DateTime.MinValue || newMinval > current2.Timestamp || (current2.Timestamp.Ticks - newMinval.Ticks) / 10000L > 250L || dictionary.ContainsKey(current2.Id))
                            {
                                if (dictionary.Count > 0)
                                {
                                    // The flushed slice is evaluated at dateTime, which still
                                    // holds the timestamp of its last item because it is only
                                    // updated after this check.
                                    this.WaitForAlarms(dictionary.Values, dateTime, ref dictionary2);
                                }
                                dictionary = new Dictionary<Guid, AlarmSubscription>();
                                newMinval = current2.Timestamp;
                            }
                            dateTime = current2.Timestamp;
                            AlarmSubscription liveDataItem;
                            // An item with an unknown ID is skipped, though its timestamp has
                            // already been recorded in dateTime.
                            if (!this.liveDataItems.TryGetValue(current2.Id, out liveDataItem))
                            {
                                continue;
                            }
                            liveDataItem.statusCode = current2.ItemStatus;
                            // Only an active status copies the value; any other status leaves the
                            // variable null.
                            if (liveDataItem.HasActiveStatus)
                            {
                                liveDataItem.variableValue = current2.Value;
                            }
                            else
                            {
                                liveDataItem.variableValue = null;
                            }
                            dictionary.Add(current2.Id, liveDataItem);
                        }
                        if (dictionary.Count > 0)
                        {
                            this.WaitForAlarms(dictionary.Values, dateTime, ref dictionary2);
                        }
                        // Alarms gathered as waiting across all slices are cleared once, at time
                        // t.
                        if (dictionary2 != null)
                        {
                            this.TimeoutMissedEvaluations(t, dictionary2);
                        }
                    }
                }
                // Checkpoints are read only when the poll returned a non-zero code.
                if (liveData != 0)
                {
                    LiveDataCheckPointList liveDataCheckPointList = new LiveDataCheckPointList();
                    liveDataCheckPointList.Deserialize(checkPointBytes);
                    foreach (LiveDataCheckPoint current4 in liveDataCheckPointList)
                    {
                        // Partition statuses 0 and 2 are accepted; any other value is an error.
                        if (current4.PartitionResponseStatus != 0 && current4.PartitionResponseStatus != 2)
                        {
                            TraceUtil.Warning("Response with error for live data name {0} status {1}", new object[]
                            {
                                current4.PartitionName,
                                current4.PartitionResponseStatus
                            });
                            // Without data-source names only an error is logged, and no
                            // subscription or alarm changes here.
                            if (current4.DataSourceNames == null)
                            {
                                TraceUtil.Error("All items from partition {0} have been set to bad quality (status={1})", new object[]
                                {
                                    current4.PartitionName,
                                    current4.PartitionResponseStatus
                                });
                            }
                            else
                            {
                                Dictionary<Guid, AlarmEvaluator> dictionary3 = new Dictionary<Guid, AlarmEvaluator>();

                                lock (this.liveDataItems)
                                {
                                    foreach (AlarmSubscription subscription in this.liveDataItems.Values)
                                    {
                                        // Every subscription on a failed data source is marked
                                        // NotFound and the alarms it feeds are collected once
                                        // each. Locks nest liveDataItems, then alarmGroups, then
                                        // the subscription's itemIds, with unwrittenAlarmEvents
                                        // taken last inside TimeoutMissedEvaluations.
                                        if (current4.DataSourceNames.ContainsKey(subscription.request.DataSourceName))
                                        {
                                            subscription.statusCode = ItemStatusCode.NotFound;
                                            lock (this.alarmGroups)
                                            {
                                                lock (subscription.itemIds)
                                                {
                                                    foreach (Guid current7 in subscription.itemIds)
                                                    {
                                                        if (!dictionary3.ContainsKey(current7))
                                                        {
                                                            AlarmEvaluator alarm = this.FindAlarmById(current7);

                                                            if (alarm == null)
                                                            {
                                                                TraceUtil.Warning("Live data item {0} and alarm {1} do not exist", new object[]
                                                                {
                                                                    subscription.variableName,
                                                                    current7
                                                                });
                                                            }
                                                            else
                                                            {
                                                                dictionary3.Add(current7, alarm);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Each collected alarm gets a cleared event stamped with the
                                    // current UTC time.
                                    this.TimeoutMissedEvaluations(DateTime.UtcNow, dictionary3);
                                }
                            }
                        }
                    }
                }
            }
            TraceUtil.Info("YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY", new object[0]);
        }

        /// <summary>
        /// Raises a cleared event at lastChangeTime for each alarm given, appending to the write
        /// queue under its lock. The dictionary is keyed by alarm ID, so no alarm is cleared twice
        /// in one call, and one counter increment is made per alarm.
        /// </summary>
        private void TimeoutMissedEvaluations(DateTime lastChangeTime, Dictionary<Guid, AlarmEvaluator> waitingAlarmIdToAlarm)
        {
            TraceUtil.Verbose("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX - alarms={0}", new object[]
            {
                waitingAlarmIdToAlarm.Count
            });
            lock (this.unwrittenAlarmEvents)
            {
                foreach (AlarmEvaluator current in waitingAlarmIdToAlarm.Values)
                {
                    current.RaiseClearedEvent(lastChangeTime, this.unwrittenAlarmEvents);
                    if (this.isPerformanceCounterEnabled)
                    {
                        this.conversionRequestCounterRemoved.Increment();
                    }
                }
            }
        }

        /// <summary>
        /// Maintenance loop: every MaintenanceInterval seconds it reopens the connection if needed
        /// and runs MaintenanceCommand with a cutoff MaxEventAge seconds before now. The cutoff is
        /// formatted as ticks or as a DateTime, matching how WriteEvents stored timestamps. Unlike
        /// WriteRun, it ends on stop without a final run.
        /// </summary>
        private void DbMaintenanceRun()
        {
            TraceUtil.Info("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", new object[0]);
            while (!this.stopRequestedEvent.WaitOne(this.dbTargetConfigurationElement.MaintenanceInterval * 1000, false))
            {
                this.EnsureDbConnection();
                try
                {
                    lock (this.dbConnection)
                    {
                        if (this.dbConnection.State == ConnectionState.Open)
                        {
                            // Example: a MaxEventAge of 86400 puts the cutoff one day before the
                            // current UTC time.
                            DateTime cutoff = DateTime.UtcNow.AddSeconds(-this.dbTargetConfigurationElement.MaxEventAge);
                            DbCommand dbCommand = this.dbConnection.CreateCommand();
                            if (this.isWriteCommandWithLong)
                            {
                                dbCommand.CommandText = string.Format(this.dbTargetConfigurationElement.MaintenanceCommand, cutoff.Ticks);
                            }
                            else
                            {
                                dbCommand.CommandText = string.Format(CultureInfo.InvariantCulture, this.dbTargetConfigurationElement.MaintenanceCommand, cutoff);
                            }
                            TraceUtil.Verbose("Maintenance command: {0}", new object[]
                            {
                                dbCommand.CommandText
                            });
                            // The affected-row count from ExecuteNonQuery is logged as the number
                            // of events removed.
                            int count = dbCommand.ExecuteNonQuery();
                            TraceUtil.Info("Maintenance removed {0} alarm events", new object[]
                            {
                                count
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    TraceUtil.Error("DbMaintenanceRun failed: {0}", new object[]
                    {
                        ex.Message
                    });
                }
            }
            TraceUtil.Info("YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY", new object[0]);
        }

        /// <summary>
        /// Stop this service.
        /// </summary>
        ///
        public void Stop()
        {
            TraceUtil.Info("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", new object[0]);
            // The watcher is switched off first, so no reload can start while the threads are
            // being stopped.
            if (this.alarmsXmlFileWatcher != null && this.alarmsXmlFileWatcher.EnableRaisingEvents)
            {
                this.alarmsXmlFileWatcher.EnableRaisingEvents = false;
                this.alarmsXmlFileWatcher.Changed -= new FileSystemEventHandler(this.HandleAlarmsXmlFileChanged);
            }
            // One signal ends all three loops.
            this.stopRequestedEvent.Set();
            // A single start time is shared by all three joins, so 30 seconds is the budget for
            // the whole shutdown: if an earlier thread used it up, a later one is aborted after
            // its first 10 ms wait.
            DateTime dateTime = DateTime.UtcNow;
            if (this.updateThread != null)
            {
                while (!this.updateThread.Join(10))
                {
                    DateTime dateTime2 = DateTime.UtcNow;
                    if (dateTime2.Subtract(dateTime) >= new TimeSpan(0, 0, 30))
                    {
                        TraceUtil.Warning("updateThread - Aborting stop handshake", new object[0]);
                        this.updateThread.Abort();
                        break;
                    }
                }
            }
            if (this.writeThread != null)
            {
                while (!this.writeThread.Join(10))
                {
                    DateTime dateTime2 = DateTime.UtcNow;
                    if (dateTime2.Subtract(dateTime) >= new TimeSpan(0, 0, 30))
                    {
                        TraceUtil.Warning("writeThread - Aborting stop handshake", new object[0]);
                        this.writeThread.Abort();
                        break;
                    }
                }
            }
            if (this.dbMaintenanceThread != null)
            {
                while (!this.dbMaintenanceThread.Join(10))
                {
                    DateTime dateTime2 = DateTime.UtcNow;
                    if (dateTime2.Subtract(dateTime) >= new TimeSpan(0, 0, 30))
                    {
                        TraceUtil.Warning("dbMaintenanceThread - Aborting stop handshake", new object[0]);
                        this.dbMaintenanceThread.Abort();
                        break;
                    }
                }
            }
            // The connection is closed last, after the threads that use it have ended or been
            // aborted; a close error is only logged.
            if (this.dbConnection != null)
            lock (this.dbConnection)
            {
                try
                {
                    this.dbConnection.Close();
                }
                catch (Exception ex)
                {
                    TraceUtil.Error("dbConnection.Close exception: {0}", new object[]
                    {
                        ex.Message
                    });
                }
            }
            TraceUtil.Info("YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY", new object[0]);
        }

        /// <summary>
        /// Acknowledge the specified alarm group(s).
        /// </summary>
        ///
        /// <param name="ackSignalBytes">Serialized list of Ack signals.</param>
        /// <param name="message">User-entered acknowledge message.</param>
        /// <param name="ackedBy">User name (or other identification) of the user performing the acknowledge.</param>
        ///
        /// <returns>Count of alarms in the ack list that were found in the alarm group dictionary.</returns>
        ///
        public int Ack(byte[] ackSignalBytes, string message, string ackedBy)
        {
            TraceUtil.Verbose("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", new object[0]);
            AckSignalList ackSignalList = new AckSignalList();
            // Null or empty input leaves the list empty, so the method returns 0.
            if (ackSignalBytes != null && ackSignalBytes.Length > 0)
            {
                ackSignalList.Deserialize(ackSignalBytes);
            }
            DateTime utcNow = DateTime.UtcNow;
            int num3 = 0;
            foreach (AckSignal ackSignal in ackSignalList)
            {
                AlarmEvaluator alarm = null;

                // alarmGroups is held only for the lookup; the ack event is raised after it is
                // released, under the queue lock alone.
                lock (this.alarmGroups)
                {
                    AlarmIndex alarmGroup;
                    if (this.alarmGroups.ContainsKey(ackSignal.GroupId))
                    {
                        alarmGroup = this.alarmGroups[ackSignal.GroupId];
                        if (alarmGroup.ByItemId.ContainsKey(ackSignal.AlarmId))
                        {
                            alarm = alarmGroup.ByItemId[ackSignal.AlarmId];
                        }
                    }
                }
                if (alarm != null)
                {
                    // The conversion mode picks which of the signal's two acked event IDs is
                    // passed on: the primary one when conversion is enabled, the secondary one
                    // otherwise.
                    long ackedAlarmEventId = this.alarmConversionEnabled ? ackSignal.PrimaryAckedAlarmEventId : ackSignal.SecondaryAckedAlarmEventId;
                    lock (this.unwrittenAlarmEvents)
                    {
                        alarm.RaiseAckedEvent(ackedAlarmEventId, ackSignal.ThresholdIndex, utcNow, message, ackedBy, this.unwrittenAlarmEvents);
                    }
                    num3++;
                }
                else
                {
                    TraceUtil.Error("Ack failed to find alarm ID - {0}", new object[]
                    {
                        ackSignal.AlarmId
                    });
                }
            }
            // The log reports how many signals arrived, which can exceed the returned count of
            // alarms actually found.
            TraceUtil.Info("Acknowledged {0} alarms", new object[]
            {
                ackSignalList.Count
            });
            TraceUtil.Verbose("YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY", new object[0]);
            return num3;
        }

        /// <summary>
        /// Retrieve alarm definitions from the Alarm service for the specified alarm group(s).
        /// </summary>
        ///
        /// <param name="alarmGroupsString">Serialized guid list.</param>
        ///
        /// <returns>Serialized alarm definition list for all or specified alarm groups.</returns>
        ///
        public byte[] GetAlarmDefinitions(string alarmGroupsString)
        {
            TraceUtil.Verbose("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", new object[0]);
            SerializableGuidList serializableGuidList = new SerializableGuidList();
            // The string is parsed into group GUIDs before the alarmGroups lock is taken.
            serializableGuidList.Deserialize(alarmGroupsString);
            GroupDefinitionItemList groupDefinitionItemList = new GroupDefinitionItemList();

            lock (this.alarmGroups)
            {
                foreach (Guid groupId in serializableGuidList)
                {
                    if (this.alarmGroups.ContainsKey(groupId))
                    {
                        // A group requested more than once appears only once in the result.
                        bool exist = groupDefinitionItemList.Exists(x => x.GroupId == groupId);
                        if (!exist)
                        {
                            AlarmIndex alarmGroup = this.alarmGroups[groupId];
                            GroupDefinitionItem groupDefinitionItem = new GroupDefinitionItem();
                            groupDefinitionItem.GroupId = groupId;
                            groupDefinitionItem.Description = alarmGroup.name;
                            foreach (AlarmEvaluator current in alarmGroup.ByItemId.Values)
                            {
                                // Only alarms in Normal status are listed, so a group with none
                                // still appears, with an empty definition list.
                                if (current.Status == AlarmStatus.Normal)
                                {
                                    AlarmDefinitionItem alarmDefinitionItem = new AlarmDefinitionItem();
                                    alarmDefinitionItem.Id = current.AlarmId;
                                    alarmDefinitionItem.Description = current.Description;
                                    alarmDefinitionItem.Delay = current.Delay;

                                    groupDefinitionItem.AlarmDefinitions.Add(alarmDefinitionItem);
                                }
                            }
                            groupDefinitionItemList.Add(groupDefinitionItem);
                        }
                    }
                    else
                    {
                        TraceUtil.Error("GetAlarmDefinitions bad alarm ID - {0}", new object[]
                        {
                            groupId
                        });
                    }
                }
            }
            TraceUtil.Verbose("YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY", new object[0]);
            return groupDefinitionItemList.Serialize();
        }

        /// <summary>
        /// Collects events newer than lastEventId from every alarm of the listed groups and reports
        /// the highest ID seen. An unknown group ends the call at once: events from the groups
        /// listed before it stay in the list, and latestEventId keeps what those groups reached.
        /// Example: with lastEventId 100 and a first group reaching 105, an unknown second group
        /// returns with 105.
        /// </summary>
        private void GetUpdates(SerializableGuidList alarmGroupsList, AlarmEventList alarmEventsList, long lastEventId, out long latestEventId)
        {
            TraceUtil.Verbose("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", new object[0]);
            latestEventId = lastEventId;

            lock (this.alarmGroups)
            {
                foreach (Guid current in alarmGroupsList)
                {
                    if (!this.alarmGroups.ContainsKey(current))
                    {
                        TraceUtil.Error("Invalid alarm group ID - {0}", new object[]
                        {
                            current
                        });
                        return;
                    }
                    AlarmIndex alarmGroup = this.alarmGroups[current];
                    foreach (AlarmEvaluator current2 in alarmGroup.ByItemId.Values)
                    {
                        long num;
                        current2.Events.CollectSince(alarmEventsList, lastEventId, out num);
                        if (num > latestEventId)
                        {
                            latestEventId = num;
                        }
                    }
                }
            }
            TraceUtil.Verbose("YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY - {0}", new object[]
            {
                alarmEventsList.Count
            });
        }

        /// <summary>
        /// Serializes the priority list built by the most recent configuration load.
        /// </summary>
        public byte[] GetPriorityConfiguration()
        {
            return this.priorityLevelDtoList.Serialize();
        }

        /// <summary>
        /// Retrieve alarm events arising in updates for the indicated alarm groups since a prior event ID.
        /// </summary>
        ///
        /// <param name="alarmGroupsString">Serialized guid list.</param>
        /// <param name="lastEventId">The last event id.</param>
        ///
        /// <returns>Serialized AlarmEventArray after lastEventId for groups in alarmGroupIdsBytes.</returns>
        ///
        public byte[] GetUpdates(string alarmGroupsString, ref long lastEventId)
        {
            AlarmEventList alarmEventList = new AlarmEventList();
            SerializableGuidList serializableGuidList = new SerializableGuidList();
            try
            {
                serializableGuidList.Deserialize(alarmGroupsString);
            }
            catch (Exception ex)
            {
                // Any parse failure is reported as an ArgumentException.
                throw new ArgumentException("Unable to deserialize alarm group list", ex.Message);
            }
            // lastEventId is both input and output: a caller passes the returned value back to
            // receive only newer events on the next call.
            this.GetUpdates(serializableGuidList, alarmEventList, lastEventId, out lastEventId);
            byte[] result = alarmEventList.Serialize();
            if (this.isPerformanceCounterEnabled)
            {
                this.alarmCounterRemoved.Increment();
                this.subscriberCounterRaw.IncrementBy((long)result.Length);
                this.alarmCounterAdded.Increment();
            }
            return result;
        }
        #endregion Public Methods

        #region Local Utilities
        /// <summary>
        /// Returns the evaluator from the first group holding the ID, or null. It takes no lock
        /// itself; its callers in this class already hold alarmGroups.
        /// </summary>
        private AlarmEvaluator FindAlarmById(Guid id)
        {
            foreach (AlarmIndex current in this.alarmGroups.Values)
            {
                if (current.ByItemId.ContainsKey(id))
                {
                    return current.ByItemId[id];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the ID of the first group holding the alarm, or Guid.Empty. It locks alarmGroups
        /// itself; Monitor locks are re-entrant, so calling it while that lock is already held is
        /// allowed.
        /// </summary>
        private Guid FindGroupIdByAlarmId(Guid id)
        {
            lock (this.alarmGroups)
            {
                foreach (Guid current in this.alarmGroups.Keys)
                {
                    AlarmIndex alarmGroup = this.alarmGroups[current];
                    if (alarmGroup.ByItemId.ContainsKey(id))
                    {
                        return current;
                    }
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Splits the alarms fed by one time slice into two sets. An alarm fed by an item with an
        /// active or GoodNoData status is to be evaluated; one fed by an item in any other state
        /// goes into waitingAlarmIdToAlarm, created on first need and carried across slices by
        /// reference. Waiting alarms are dropped from evaluation, and the rest evaluate once each
        /// at the slice timestamp against allVariables.
        /// </summary>
        private void WaitForAlarms(IEnumerable<AlarmSubscription> liveDataItems, DateTime timestamp, ref Dictionary<Guid, AlarmEvaluator> waitingAlarmIdToAlarm)
        {
            TraceUtil.Verbose("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", new object[0]);
            Dictionary<Guid, AlarmEvaluator> dictionary = new Dictionary<Guid, AlarmEvaluator>();
            foreach (AlarmSubscription current in liveDataItems)
            {
                lock (this.alarmGroups)
                {
                    lock (current.itemIds)
                    {
                        foreach (Guid current2 in current.itemIds)
                        {
                            // Example: alarm A uses items x and y; x has an active status and y
                            // has neither an active status nor GoodNoData, so A lands in both
                            // sets, is then removed from evaluation, and is later cleared by
                            // TimeoutMissedEvaluations.
                            if (current.HasActiveStatus || current.statusCode == ItemStatusCode.GoodNoData)
                            {
                                if (!dictionary.ContainsKey(current2))
                                {
                                    AlarmEvaluator alarm = this.FindAlarmById(current2);
                                    if (alarm == null)
                                    {
                                        TraceUtil.Warning("alarm == null: alarmId={0} alarmDefinition={1}", new object[]
                                        {
                                            current.variableName,
                                            current2
                                        });
                                    }
                                    else
                                    {
                                        dictionary.Add(current2, alarm);
                                    }
                                }
                            }
                            else
                            {
                                if (waitingAlarmIdToAlarm == null)
                                {
                                    waitingAlarmIdToAlarm = new Dictionary<Guid, AlarmEvaluator>();
                                }
                                if (!waitingAlarmIdToAlarm.ContainsKey(current2))
                                {
                                    AlarmEvaluator alarm = this.FindAlarmById(current2);
                                    if (alarm == null)
                                    {
                                        TraceUtil.Warning("alarm == null: alarmId={0} alarmDefinition={1}", new object[]
                                        {
                                            current.variableName,
                                            current2
                                        });
                                    }
                                    else
                                    {
                                        waitingAlarmIdToAlarm.Add(current2, alarm);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The waiting set includes alarms from earlier slices of the same poll, so an alarm
            // blocked once is skipped in every later slice of that poll too.
            if (waitingAlarmIdToAlarm != null)
            {
                foreach (AlarmEvaluator current3 in waitingAlarmIdToAlarm.Values)
                {
                    if (dictionary.ContainsKey(current3.AlarmId))
                    {
                        dictionary.Remove(current3.AlarmId);
                    }
                }
            }

            if (dictionary.Count > 0)
            {
                TraceUtil.Verbose("alarms ----> {0}", new object[]
                {
                    dictionary.Count
                });
                // Each evaluation appends any resulting events to the write queue, and the number
                // it returns is added to a counter.
                lock (this.unwrittenAlarmEvents)
                {
                    foreach (AlarmEvaluator current4 in dictionary.Values)
                    {
                        int num = current4.EvaluateValue(this.allVariables, timestamp, this.unwrittenAlarmEvents);
                        if (this.isPerformanceCounterEnabled)
                        {
                            this.conversionRequestCounterRemoved.IncrementBy((long)num);
                        }
                    }
                }
            }
            TraceUtil.Verbose("YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY", new object[0]);
        }
        #endregion Local Utilities
    }
}
