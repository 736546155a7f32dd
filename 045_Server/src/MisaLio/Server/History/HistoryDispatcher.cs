/*
 * Records live data values into a database as history. Start reads the license and the active
 * database target from the executable's configuration, opens the connection, runs the create
 * command and loads the data point file. It then watches that file for writes and starts three
 * worker threads. The downsampler thread polls the static multiplexor, turns each response into
 * observations and appends them to the shared observations list; the writer thread empties that
 * list into the database in batched commands; the maintenance thread periodically runs the
 * maintenance command with a cutoff time. The mux, variables, observations and connection objects
 * are shared across threads and serve as their own Monitor locks. Stop shuts down in a fixed order
 * so that the final observations reach the database before the connection closes.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using MisaLio.Common.Dto.History;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Common.History;
using MisaLio.Expression;
using MisaLio.Server.Diagnostics;
using MisaLio.Server.LiveData;
using MisaLio.Server.Licensing;
#endregion

namespace MisaLio.Server.History
{
    /// <summary>Provides service processing for live data and history data services based on <see cref="Multiplexor"/></summary>
    public class HistoryDispatcher : IConfigurator
    {
        #region Private methods, constants, and variables
        internal const string TraceSourceName = @"MisaLioHistoryRecorderService";
        /// <summary>
        /// Used only to print the license expiry date in the trace.
        /// </summary>
        private const string TimestampFormat = @"yyyy-MM-dd HH:mm:ss.fff";
        /// <summary>
        /// Timeout in milliseconds for each wait in DownsamplerProc, so the multiplexor is polled
        /// about every 500 ms plus the time the tick's own work takes.
        /// </summary>
        private const int MinimumScanRate = 500;
        private const int WriteInterval = 10;
        /// <summary>
        /// Stop polls each worker thread for up to this many seconds and aborts the thread after
        /// that.
        /// </summary>
        private const int ThreadJoinTimeoutInSeconds = 120;
        /// <summary>
        /// Both the name loaded by LoadDataPointConfiguration and the filter of the
        /// FileSystemWatcher, so only writes to this one file trigger a reload.
        /// </summary>
        private const string DataPointsFile = @"RecorderDataPoints.xml";
        /// <summary>
        /// Manual reset: once Stop sets it, every later WaitOne on it returns true at once, so the
        /// loop condition stays false.
        /// </summary>
        private readonly EventWaitHandle downsamplerExit = new EventWaitHandle(false, EventResetMode.ManualReset); // EventWaitHandle to stop downsampler
        private readonly EventWaitHandle dbWriterExit = new EventWaitHandle(false, EventResetMode.ManualReset);    // EventWaitHandle to stop dbWriter
        private readonly EventWaitHandle maintenanceExit = new EventWaitHandle(false, EventResetMode.ManualReset); // EventWaitHandle to stop maintenance event
        /// <summary>
        /// Static, so every instance of this class polls through the same Multiplexor object.
        /// </summary>
        private static MisaLio.Server.LiveData.Multiplexor data = new MisaLio.Server.LiveData.Multiplexor();    // this stuff can be static ... we only get one instance
        private Thread downsamplerThread;                       // thread that does the work of pulling data
        private Thread dbWriterThread;                          // thread that writes data to the db
        private Thread maintenanceThread;                       // thread that runs the maintenance command
        /// <summary>
        /// Set by CreateDataPointOutputDictionary on the loading thread and read and cleared by the
        /// downsampler thread, which then reserializes the request list.
        /// </summary>
        private bool writeNewQueryString;                       // set to true when data points have changed; we need to write a new query string
        private IDbTargetConfigurationElement dt;               // the database connection, read from the .config
        /// <summary>
        /// Values are always created as DataPointHistory and cast back to it; the dictionary object
        /// itself is the lock for every reader and writer, and only Start replaces it.
        /// </summary>
        private Dictionary<Guid, MuxItem> mux;                  // dictionary of data points
        /// <summary>
        /// Regenerated on every configuration load, together with fakeResultsSetId, and passed to
        /// each GetLiveData call.
        /// </summary>
        private Guid sessionId;                                 // we create one session for all the calls in a service
        private Guid fakeResultsSetId;                          // we need to pass LiveDataQuantifier a place to put the data
        /// <summary>
        /// Set to 60 on each load by AddDataSourceDefinitions and passed unchanged to GetLiveData.
        /// </summary>
        private int historySamplingRate;                        // sampling rate passed to the multiplexor
        /// <summary>
        /// Keyed by live data item id; this dictionary is also the lock object guarding it.
        /// </summary>
        private Dictionary<Guid, IVariable> variables;          // here is where we get and store the live data values
        private FileSystemWatcher configWatcher;                // FileSystemWatcher to watch for configuration changes
        /// <summary>
        /// Holds the file write time of the last accepted change event; ConfigChanged skips events
        /// whose write time equals it.
        /// </summary>
        private DateTime changedTimeSinceCollector;             // correct for a bug in FileSystemWatcher where the changed event happens twice
        private DownsamplerEngine downsampler = new DownsamplerEngine();    // downsampler implementation
        /// <summary>
        /// Shared queue: the downsampler thread, AddDataPointDefinitions and Stop append under its
        /// lock, and DbWriterProc takes the whole content under the same lock.
        /// </summary>
        private List<DataObservation> observations;            // observations from tick to tick
        private DbConnection connection;                        // db writer's database connection
        /// <summary>
        /// Rebuilt on every load and keyed by variable name; a new LiveDataQuantifier receives the
        /// current reference each tick.
        /// </summary>
        private Dictionary<string, IVariable> expressions;      // expression dictionary
        /// <summary>
        /// When true, write and maintenance commands receive DateTime.Ticks as the timestamp
        /// argument; when false, they receive the DateTime itself.
        /// </summary>
        private bool useAnsiQuotes;                             // true unless the write command sets ANSI_QUOTES
        /// <summary>
        /// Given the data point count after each load, as a raw value.
        /// </summary>
        private PerformanceCounter performanceCounterTicks;     // performance counter
        /// <summary>
        /// Given the live data variable count after each load, as a raw value.
        /// </summary>
        private PerformanceCounter performanceCounterCalls;     // performance counter
        /// <summary>
        /// Incremented by the multiplexor response item count on every tick.
        /// </summary>
        private PerformanceCounter performanceCounterRecords;   // performance counter
        /// <summary>
        /// Incremented by the number of quantified observations on ticks that produce downsampled
        /// output.
        /// </summary>
        private PerformanceCounter performanceCounterAverage1;  // performance counter
        /// <summary>
        /// Incremented by the downsampled observation count on those ticks.
        /// </summary>
        private PerformanceCounter performanceCounterAverage2;  // performance counter
        /// <summary>
        /// Set to the size of each array passed to WriteObservations.
        /// </summary>
        private PerformanceCounter performanceCounterAverage3;  // performance counter
        /// <summary>
        /// Every counter update checks this first, so the counters are only touched after all six
        /// were created.
        /// </summary>
        private bool performanceCountersAreEnabled;             // initialized to true if performance counters are successfully initialized
        /// <summary>
        /// Its HistoricalDataPoints value caps how many data points AddDataPointDefinitions puts
        /// into mux.
        /// </summary>
        private LicenseInfo liInfo;                             // licensing information

        #region IConfigurator
        /// <summary>
        /// Static configuration information for the system will be delivered using the Configurator method.
        /// </summary>
        /// <returns>The configuration information</returns>
        public Configuration GetConfiguration()
        {
            // ConfigurationUserLevel.None opens the application's own configuration file, not a
            // per-user file.
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        }
        #endregion //IConfigurator

        /// <summary>
        /// Creates a data point configuration from datapoint/datasource/expression
        /// definitions provided in the config file
        /// </summary>
        /// <param name="dpc">Data point configuration data structure from RecorderDataPoints.xml</param>
        private void AddDataPointDefinitions(DataPointConfiguration dpc)
        {
            // Rebuilds mux from the definitions: ids kept with an unchanged expression keep their
            // existing DataPointHistory object, changed or new ids get a fresh one, and ids
            // missing from the file are dropped.
            TraceUtil.Info(@"HistoryDispatcher.AddDataPointDefinitions: reading data point definitions");

            // we want data integrity, so verify that we don't have any duplicate IDs
            var dpDictionary = new Dictionary<Guid, DataPointDefinition>();
            // The duplicate check runs before mux is locked or touched, so a duplicate id throws
            // with the current data points left unchanged.
            foreach (var dataPoint in dpc.DataPointDefinitions)
            {
                if (dpDictionary.ContainsKey(dataPoint.Id))
                {
                    throw new ArgumentException(@"HistoryDispatcher.AddDataPointDefinitions: Duplicate data point id: " + dataPoint.Id);
                }
                dpDictionary.Add(dataPoint.Id, dataPoint);
            }
            
            // Spin through the dictionary and build the new data points
            var add = false;
            try
            {
                // The ref bool form records whether the lock was actually taken, so the finally
                // block exits only a lock this thread holds.
                Monitor.Enter(mux, ref add);

                // Results go into a separate dictionary first, because mux is cleared and refilled
                // afterwards and the kept objects must be read from it before that.
                var temp = new Dictionary<Guid, DataPointHistory>();
                foreach (var id in dpDictionary.Keys)
                {
                    if (mux.ContainsKey(id))
                    {
                        var mi = (DataPointHistory)mux[id];
                        // A changed expression discards the old object and any state it holds,
                        // replacing it with one built from the new definition.
                        if (mi.IsExpressionChanged(dpDictionary[id]))
                        {
                            temp.Remove(id);
                            temp.Add(id, new DataPointHistory(dpDictionary[id]));
                        }
                        else
                        {
                            // Same expression: the existing object stays and only its description
                            // is refreshed.
                            mi.UpdateDescription(dpDictionary[id]);
                            temp.Add(id, mi);
                        }
                    }
                    else
                    {
                        // The id is not currently in the tag list, this is a new id
                        temp.Add(id, new DataPointHistory(dpDictionary[id]));
                    }
                }

                // Wipe the tag list and put the temp one in in it's place
                mux.Clear();
                foreach (var key in temp.Keys)
                {
                    // License cap: with HistoricalDataPoints = 10 and 12 definitions, the first 10
                    // in the dictionary's enumeration order are added and 2 are traced as skipped;
                    // after an expired key the cap is 0 and nothing is added.
                    if (mux.Count >= liInfo.HistoricalDataPoints)
                    {
                        TraceUtil.Error("HistoryDispatcher.AddDataPointDefinitions: Unverified license can only record data for {0} tags. Not reading data for tag {1} ...", liInfo.HistoricalDataPoints, key);
                    }
                    else
                    {
                        mux.Add(key, temp[key]);
                    }
                }

                // Make sure the downsampler knows what's up
                List<DataObservation> results = downsampler.Refresh(mux.Keys);

                // Done, add the results to the db writer queue if needed
                if (results.Count > 0)
                {
                    // The observations lock is taken while mux is still held, so here the order is
                    // mux first, then observations.
                    var dbwLock = false;

                    try
                    {
                        Monitor.Enter(observations, ref dbwLock);
                        // Observations returned by the downsampler's Refresh for the new key set
                        // are queued for the writer like ordinary ones.
                        observations.AddRange(results);
                    }
                    finally
                    {
                        if (dbwLock)
                        {
                            Monitor.Exit(observations);
                        }
                    }
                }
            }
            finally
            {
                if (add)
                {
                    Monitor.Exit(mux);
                }
            }
            TraceUtil.Info("HistoryDispatcher.AddDataPointDefinitions: Done.");
        }

        /// <summary>
        /// Creates a data source configuration from datapoint/datasource/expression
        /// definitions provided in the config file
        /// </summary>
        /// <param name="dataPointConfiguration">Data point configuration</param>
        private void AddDataSourceDefinitions(DataPointConfiguration dataPointConfiguration)
        {
            // Replaces every live data variable with the ones from the file and starts a new
            // multiplexor session.
            var varLock = false;

            TraceUtil.Info("HistoryDispatcher.AddDataSourceDefinitions: Reading data source definitions ...");

            try
            {
                Monitor.Enter(variables, ref varLock);

                // Make sure this data set is clear
                variables.Clear();

                // Fresh session and result set ids on every load, so each reload polls the
                // multiplexor under new ids; a null LiveDataItemDefinitions list is treated as
                // empty below.
                sessionId = Guid.NewGuid();
                fakeResultsSetId = Guid.NewGuid();
                historySamplingRate = 60;

                // we want data integrity, so verify that we don't have any duplicate IDs
                foreach (var liveDataItemDefinition in dataPointConfiguration.LiveDataItemDefinitions ?? new LiveDataItemDefinition[0])
                {
                    // A duplicate id throws after Clear, leaving variables with the entries added
                    // before the duplicate.
                    if (variables.ContainsKey(liveDataItemDefinition.Id))
                    {
                        throw new ArgumentException(@"HistoryDispatcher.AddDataSourceDefinitions: Duplicate live data variable with id: " + liveDataItemDefinition.Id);
                    }
                    // Each variable carries the request item sent to the multiplexor: data source,
                    // id, template name and template parameters from the definition.
                    variables.Add(liveDataItemDefinition.Id, new LiveDataItemVariable
                    {
                        Name = liveDataItemDefinition.Name,
                        MuxItemIds = new List<Guid>(),
                        RequestItem = new LiveDataRequestItem
                        {
                            DataSourceName = liveDataItemDefinition.DataSource,
                            Id = liveDataItemDefinition.Id,
                            TemplateName = liveDataItemDefinition.TemplateName,
                            TemplateParameters = liveDataItemDefinition.GetParameterList()
                        }
                    });
                    TraceUtil.Verbose(@"HistoryDispatcher.AddDataSourceDefinitions: Added live data variable {0}:{1}", liveDataItemDefinition.Id, liveDataItemDefinition.Name);
                }
            }
            finally
            {
                if (varLock)
                {
                    Monitor.Exit(variables);
                }
            }
            TraceUtil.Info("HistoryDispatcher.AddDataSourceDefinitions: Done");
        }

        /// <summary>
        /// Copies the request list into a data structure that is used to 
        /// get data from the LDM
        /// </summary>
        /// <returns>List of requests for data to send to the live data multiplexor</returns>
        private LiveDataRequestItemList GetRequests()
        {
            // Copies the request items under the variables lock, so serialization by the caller
            // works on a list no other thread changes.
            var varLock = false;

            TraceUtil.Info(@"HistoryDispatcher.GetRequests: ...");

            var requests = new LiveDataRequestItemList();       // result list

            // Go through the live data item variables and collect the requests
            try
            {
                Monitor.Enter(variables, ref varLock);
                foreach (LiveDataItemVariable lidv in variables.Values)
                {
                    // One request per live data variable, in the dictionary's enumeration order.
                    requests.Add(lidv.RequestItem);
                    TraceUtil.Info(@"HistoryDispatcher.GetRequests: Added live data request {0}", lidv.Name);
                }
            }
            finally
            {
                if (varLock)
                {
                    Monitor.Exit(variables);
                }
            }
            TraceUtil.Info(@"HistoryDispatcher.GetRequests: Done");

            return requests;
        }

        /// <summary>
        /// Forms a data point output dictionary that the quantifier can use to
        /// put data where it needs to go
        /// </summary>
        /// <param name="dpc">Data point configuration</param>
        private void CreateDataPointOutputDictionary(DataPointConfiguration dpc)
        {
            // Maps each variable name to the TypeCode of its definition; BindVariables receives
            // this map with the expressions map.
            var datapointTypeCodes = new Dictionary<string, TypeCode>();

            // populate a string dictionary that maps data point names to typecodes ...
            expressions = new Dictionary<string, IVariable>();
            foreach (LiveDataItemVariable lidv in variables.Values)             // we iterate through live data item variables
            {
                // Names must be unique as well as ids, because both maps here are keyed by name; a
                // repeated name throws ArgumentException.
                if (expressions.ContainsKey(lidv.Name))
                {
                    throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, @"HistoryDispatcher.CreateDataPointOutputDictionary: Duplicate livedataitemvariable name [{0}]", lidv.Name));
                }
                expressions.Add(lidv.Name, lidv);
                // Every variable name must match a definition found by name, otherwise
                // InvalidOperationException is thrown and binding is not reached.
                LiveDataItemDefinition lidd = dpc.FindLiveDataItemDefinition(lidv.Name);
                if (lidd == null)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, @"HistoryDispatcher.CreateDataPointOutputDictionary: Couldn't find the live data item definition with name: [{0}]", lidv.Name));
                }
                datapointTypeCodes.Add(lidv.Name, lidd.TypeCode);
            }

            // Counts bound data points, which ends equal to mux.Count at binding time.
            int dpNum = 0;
            var combinedLock = false;
            
            try
            {
                // lock the mux while the outputs are assigned
                Monitor.Enter(mux, ref combinedLock);

                // ... go through the datapoints and assign the outputs using expressions directly
                foreach (DataPointHistory muxItem in mux.Values)
                {
                    // Every data point gets both maps; the lock keeps mux from changing while the
                    // outputs are assigned.
                    muxItem.BindVariables(datapointTypeCodes, expressions);
                    dpNum++;
                }
            }
            finally
            {
                if (combinedLock)
                {
                    Monitor.Exit(mux);
                }
            }

            // set perf counter
            if (performanceCountersAreEnabled)
            {
                // RawValue replaces the counter values instead of adding to them; after this the
                // flag below makes the downsampler thread send the new requests on its next tick.
                performanceCounterTicks.RawValue = dpNum;
                performanceCounterCalls.RawValue = variables.Count;
            }
            
            // flag to make requests, etc.
            writeNewQueryString = true;
        }

        /// <summary>Runs the configured create command against the database</summary>
        private void CreateDbTables()
        {
            // Runs the create command from the active database target on the shared connection.
            TraceUtil.Info(@"HistoryDispatcher.CreateDbTables: ...");

            try
            {
                var command = connection.CreateCommand();
                // string.Format with no arguments only processes braces: a doubled {{ in the
                // configured command becomes {, and a lone brace makes Format throw
                // FormatException.
                command.CommandText = string.Format(CultureInfo.InvariantCulture, dt.CreateCommand);
                // The scalar result is not used; only success or failure of the command matters.
                command.ExecuteScalar();
            }
            catch (Exception e)
            {
                TraceUtil.Error(@"HistoryDispatcher.CreateDbTables: Create command failed with exception: [{0}]", e.Message);
                // Traces then rethrows, so Start fails on this error, while WriteObservations
                // catches it and goes on.
                throw e;
            }

            TraceUtil.Info(@"HistoryDispatcher.CreateDbTables: Done");
        }

        /// <summary>
        /// Resolves the ADO.NET provider factory by the invariant name in the active target and
        /// opens a connection with its connection string.
        /// </summary>
        private void CreateDbConnection()
        {
            TraceUtil.Info("HistoryDispatcher.CreateDbConnection: Attempting to create database connection ...");

            try
            {
                DbProviderFactory factory = DbProviderFactories.GetFactory(dt.ProviderInvariantName);

                connection = factory.CreateConnection();
                connection.ConnectionString = dt.ConnectionString;
                connection.Open();
            }
            catch (Exception e)
            {
                // A missing factory or a failed open both become an InvalidOperationException
                // carrying the provider name and the original message.
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, @"HistoryDispatcher.CreateDbConnection: No factory or connect attempt failed with provider/connection string/exception: [{0}] [{1}]", dt.ProviderInvariantName, e.Message));
            }

            TraceUtil.Info(@"HistoryDispatcher.CreateDbConnection: Done");
        }

        /// <summary>
        /// Called before every maintenance run and every write batch to reopen a connection that a
        /// failure left closed.
        /// </summary>
        private void RecoverDbConnection()
        {
            TraceUtil.Verbose("HistoryDispatcher.RecoverDbConnection: ...");
            bool connectionLock = false;

            try
            {
                Monitor.Enter(connection, ref connectionLock);
                // A Broken connection is closed first so the Closed branch below reopens it in the
                // same call.
                if (connection.State == ConnectionState.Broken)
                {
                    // Fix any broken connections - this shouldn't happen
                    TraceUtil.Warning(@"HistoryDispatcher.RecoverDbConnection: Broken ADO.NET connection to db (you should never see this): [{0}]", dt.ProviderInvariantName);
                    connection.Close();
                }
                if (connection.State == ConnectionState.Closed)
                {
                    TraceUtil.Warning("HistoryDispatcher.RecoverDbConnection: Closed ADO.NET connection to db [{0}] - attempting recovery.", dt.ProviderInvariantName);
                    // The connection string is assigned again from the active target before the
                    // reopen.
                    connection.ConnectionString = dt.ConnectionString;
                    connection.Open();
                }
            }
            catch (Exception e)
            {
                // A failed recovery is only traced; callers then see a state other than Open and
                // skip their command.
                TraceUtil.Error("HistoryDispatcher.RecoverDbConnection: Recovery attempt for ADO.NET connection to db [{0}] failed with exception: [{1}]", dt.ProviderInvariantName, e.ToString());
            }
            finally
            {
                if (connectionLock)
                {
                    Monitor.Exit(connection);
                }
            }
            TraceUtil.Verbose("HistoryDispatcher.RecoverDbConnection: Done");
        }

        /// <summary>Starts recording.</summary>
        public void Start()
        {
            // Startup order matters: the counters and license come first, then the data
            // structures, the database, the data point file, the watcher and last the threads that
            // read them.
            TraceUtil.Info(@"HistoryDispatcher.Start: ...");

            // Initialize the performance counters
            try
            {
                // Counters are created only when the category exists; the false argument opens
                // them writable so RawValue and IncrementBy can change them.
                if (PerformanceCounterCategory.Exists("MisaLio Technical Metrics"))
                {
                    performanceCounterTicks = new PerformanceCounter("MisaLio Technical Metrics", "Multiplexor ticks", false);
                    performanceCounterCalls = new PerformanceCounter("MisaLio Technical Metrics", "Multiplexor calls", false);
                    performanceCounterRecords = new PerformanceCounter("MisaLio Technical Metrics", "Multiplexor points recorded", false);
                    performanceCounterAverage1 = new PerformanceCounter("MisaLio Technical Metrics", "Multiplexor points per tick (base)", false);
                    performanceCounterAverage2 = new PerformanceCounter("MisaLio Technical Metrics", "Downsampled observations per tick (base)", false);
                    performanceCounterAverage3 = new PerformanceCounter("MisaLio Technical Metrics", "Observations per DB write tick (base)", false);

                    performanceCountersAreEnabled = true;
                }
                else
                {
                    performanceCountersAreEnabled = false;
                }
            }
            catch (Exception e0)
            {
                // An exception here leaves performanceCountersAreEnabled unchanged, because it is
                // only set after all six counters were created.
                TraceUtil.Error("HistoryDispatcher.Start: ERROR TRYING TO INITIALIZE PERFORMANCE COUNTERS: [{0}]", e0.ToString());
            }
            
            // get license information
            string path = string.Empty;
            try
            {
                // The license file sits in the service's folder under CommonApplicationData, the
                // same folder as the data point file.
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"MisaLio\HistoryRecorderService", "LicenseKey.xml");
                liInfo = LicenseProvider.LoadVerifiedLicense(path, LicenseProvider.PublicKeyXml);
                TraceUtil.Info("HistoryDispatcher.Start: License information, {0}", liInfo);
            }
            catch (Exception e0)
            {
                // Any failure to load or verify the license falls back to a trial license.
                liInfo = LicenseProvider.CreateTrialLicense();
                TraceUtil.Error("HistoryDispatcher.Start: Error in License file \"{0}\": [{1}]", path, e0.Message);
            }
            // Only a non-trial license has its expiry checked, against the current UTC time.
            if (!liInfo.IsTrial)
            {
                // Check license expiry
                var expiry = liInfo.GetExpiryDate();
                if (DateTime.UtcNow > expiry)
                {
                    liInfo = LicenseProvider.CreateTrialLicense();
                    // An expired key yields a trial license with a cap of 0, so
                    // AddDataPointDefinitions records no data points.
                    liInfo.HistoricalDataPoints = 0;
                    TraceUtil.Error("HistoryDispatcher.Start: The license key has expired on {0}.", expiry.ToString(TimestampFormat));
                }
            }


            // Create the data structures
            mux = new Dictionary<Guid, MuxItem>();
            // Created before LoadDataPointConfiguration runs, because the load methods lock and
            // fill these objects.
            variables = new Dictionary<Guid, IVariable>();
            observations = new List<DataObservation>();

            // fetch, parse and instantiate database connection from the .config
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Expects a section group named GroupOne whose first section holds the database
            // targets; a missing group or section throws here.
            ConfigurationSectionGroup csg = config.GetSectionGroup("GroupOne");
            dt = null;
            IDbTargetConfigurationSection rotrcs = (IDbTargetConfigurationSection)csg.Sections[0];
            // ActiveDbTarget is required; null or empty stops Start with ArgumentException.
            if (rotrcs.ActiveDbTarget == null || rotrcs.ActiveDbTarget.Length == 0)
            {
                throw new ArgumentException("Config file is missing ActiveDbTarget");
            }
            // Names compare ordinally and case-sensitively; if several targets match, the last one
            // wins.
            foreach (IDbTargetConfigurationElement dbe in rotrcs.DbTargets)
            {
                // create database connection from config file
                if (dbe.Name.Equals(rotrcs.ActiveDbTarget, StringComparison.Ordinal))
                {
                    // The chosen element supplies every connection, command and interval setting
                    // used by the threads.
                    dt = dbe;
                }
            }
            if (dt == null)
            {
                throw new ArgumentException(@"HistoryDispatcher.Start: We did not find active database key: " + rotrcs.ActiveDbTarget + @" in config file");
            }

            // Determine whether dates are written as ticks
            useAnsiQuotes = !(dt.WriteCommand.Contains(@"SQL_MODE=ANSI_QUOTES"));

            // The connection must exist before CreateDbTables and before any thread uses it.
            CreateDbConnection();
            CreateDbTables();
            try
            {
                // An IOException is traced and rethrown; other exceptions from loading propagate
                // without this trace.
                LoadDataPointConfiguration();
            }
            catch (IOException e)
            {
                TraceUtil.Error(string.Format("HistoryDispatcher.Start: Error in {0} file: [{1}]", DataPointsFile, e.Message));
                throw e;
            }

            // monitor the RecorderDataPoints.xml file for changes
            configWatcher = new FileSystemWatcher(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"MisaLio\HistoryRecorderService"), DataPointsFile);
            // Only LastWrite changes raise Changed events for the file.
            configWatcher.NotifyFilter = NotifyFilters.LastWrite;
            configWatcher.Changed += ConfigChanged;
            configWatcher.EnableRaisingEvents = true;

            // start the maintenance thread that runs the maintenance command
            maintenanceThread = new Thread(MaintenanceProc);
            // The threads start after the first load, so DownsamplerProc's initial GetRequests
            // already sees the configured variables.
            maintenanceThread.Start();

            // and the downsampler thread
            downsamplerThread = new Thread(DownsamplerProc);
            downsamplerThread.Start();

            // and the dbwriter thread
            dbWriterThread = new Thread(DbWriterProc);
            dbWriterThread.Start();

            TraceUtil.Info(@"HistoryDispatcher.Start: Done.");
        }

        /// <summary>Called when the config file changes</summary>
        /// <param name="o">Sender</param>
        /// <param name="f">File system event args</param>
        private void ConfigChanged(object o, FileSystemEventArgs f)
        {
            // Runs on a FileSystemWatcher callback thread, in parallel with the worker threads.
            TraceUtil.Info(@"HistoryDispatcher.ConfigChanged: ...");
            if (f.ChangeType == WatcherChangeTypes.Changed || f.ChangeType == WatcherChangeTypes.Created)
            {
                DateTime writeTime = File.GetLastWriteTimeUtc(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"MisaLio\HistoryRecorderService", DataPointsFile));
                // A single write can raise two events with the same write time, e.g. both at
                // 10:00:00.123; the second one matches the stored time and is skipped.
                if (writeTime != changedTimeSinceCollector)
                {
                    // The time is stored before the reload, so a failed load is not retried until
                    // the file is written again.
                    changedTimeSinceCollector = writeTime;

                    // This means that we got a valid change event, so reload the configuration
                    try
                    {
                        // Pause momentarily to allow outstanding data to be collected
                        Thread.Sleep(1000);
                        // After a one second pause, the reload runs the same steps as at startup.
                        LoadDataPointConfiguration();
                    }
                    catch (IOException)
                    {
                        // Input/output failures only produce a warning; the next write to the file
                        // triggers another attempt.
                        TraceUtil.Warning("HistoryDispatcher.ConfigChanged: Input/Output error while attempting to open Data file (ignoring, this may be a temporary problem) ...");
                        return;
                    }
                    catch (Exception e)
                    {
                        // Other load failures are traced with their message and swallowed, so the
                        // watcher keeps running.
                        TraceUtil.Error(e.Message);
                    }
                }
            }
            TraceUtil.Info(@"HistoryDispatcher.ConfigChanged: Done");
        }

        /// <summary>Stops recording, hands the final observations to the database writer and closes the connection.</summary>
        public void Stop()
        {
            // Shutdown order: stop the watcher and the downsampler, queue the final observations,
            // wait for the writer to empty the queue, then stop the writer and maintenance threads
            // and close the connection.
            TraceUtil.Info(@"HistoryDispatcher.Stop: ...");

            // Unsubscribing first keeps a reload from racing with shutdown.
            if (configWatcher.EnableRaisingEvents)
            {
                configWatcher.EnableRaisingEvents = false;
                configWatcher.Changed -= ConfigChanged;
            }

            // stop the downsampler thread
            var stopTime = DateTime.UtcNow;
            // The downsampler stops first, so no tick adds observations after the stop
            // observations.
            downsamplerExit.Set();
            // Join(10) is polled until the thread ends or ThreadJoinTimeoutInSeconds has passed
            // since stopTime, after which it is aborted.
            while (downsamplerThread != null && !downsamplerThread.Join(10))
            {
                if (DateTime.UtcNow.Subtract(stopTime) >= new TimeSpan(0, 0, ThreadJoinTimeoutInSeconds))
                {
                    TraceUtil.Warning(@"HistoryDispatcher.Stop: Downsampler thread did not stop in time, aborting it");
                    downsamplerThread.Abort();
                    break;
                }
            }

            // collect the data points
            var dataPoints = new List<DataPointHistory>();
            // The data points are copied under the lock so the per-point downsampler calls below
            // run without holding mux.
            var muxLock = false;
            try
            {
                Monitor.Enter(mux, ref muxLock);
                foreach (DataPointHistory dataPoint in mux.Values)
                {
                    dataPoints.Add(dataPoint);
                }
            }
            finally
            {
                if (muxLock)
                {
                    Monitor.Exit(mux);
                }
            }

            TraceUtil.Info(@"HistoryDispatcher.Stop: Writing stop observations ...");
            foreach (var dataPoint in dataPoints)
            {
                // Each data point gets a stop observation at the common stop time with default
                // status and sampling rate.
                var stopObservation = new DataObservation
                {
                    Timestamp = stopTime,
                    DataPointId = dataPoint.Id,
                    Status = default(ObservationStatusCode),
                    SamplingRate = default(SamplingRate)
                };
                TraceUtil.Info(@"HistoryDispatcher.Stop: Adding observation {0} at {1} for data point {2}", stopObservation.SamplingRate, stopObservation.Timestamp, dataPoint.Id);

                var observationLock = false;
                try
                {
                    // The stop observation is queued before the downsampler's final results for
                    // the same point.
                    Monitor.Enter(observations, ref observationLock);
                    observations.Add(stopObservation);
                }
                finally
                {
                    if (observationLock)
                    {
                        Monitor.Exit(observations);
                    }
                }

                // The downsampler returns the observations it still holds for this point, given
                // the stop observation.
                List<DataObservation> results = downsampler.Stop(dataPoint.Id, stopObservation);
                if (results.Count > 0)
                {
                    var resultLock = false;
                    try
                    {
                        Monitor.Enter(observations, ref resultLock);
                        foreach (var result in results)
                        {
                            observations.Add(result);
                            TraceUtil.Info(@"HistoryDispatcher.Stop: Adding observation {0} at {1} for data point {2}", result.SamplingRate, result.Timestamp, result.DataPointId);
                        }
                    }
                    finally
                    {
                        if (resultLock)
                        {
                            Monitor.Exit(observations);
                        }
                    }
                    TraceUtil.Info(@"HistoryDispatcher.Stop: Downsampler returned {0} final observations", results.Count);
                }
                else
                {
                    TraceUtil.Info(@"HistoryDispatcher.Stop: Downsampler returned no final observations");
                }
            }

            // wait for the database writer to take all observations
            while (observations.Count > 0)
            {
                // Polls every 100 ms while the writer thread, still running, empties the queue.
                Thread.Sleep(100);
            }
            TraceUtil.Info(@"HistoryDispatcher.Stop: Observation queue is empty");

            // stop the database writer thread
            dbWriterExit.Set();
            // stopTime restarts so the writer thread gets its own full timeout.
            stopTime = DateTime.UtcNow;
            while (dbWriterThread != null && !dbWriterThread.Join(10))
            {
                if (DateTime.UtcNow.Subtract(stopTime) >= new TimeSpan(0, 0, ThreadJoinTimeoutInSeconds))
                {
                    TraceUtil.Warning(@"HistoryDispatcher.Stop: Database writer thread did not stop in time, aborting it");
                    dbWriterThread.Abort();
                    break;
                }
            }

            // stop the maintenance thread
            maintenanceExit.Set();
            // Again a fresh timeout, this time for the maintenance thread.
            stopTime = DateTime.UtcNow;
            while (maintenanceThread != null && !maintenanceThread.Join(10))
            {
                if (DateTime.UtcNow.Subtract(stopTime) >= new TimeSpan(0, 0, ThreadJoinTimeoutInSeconds))
                {
                    TraceUtil.Warning(@"HistoryDispatcher.Stop: Maintenance thread did not stop in time, aborting it");
                    maintenanceThread.Abort();
                    break;
                }
            }

            var connectionLock = false;
            try
            {
                // Closing under the connection lock waits for a command another thread is running
                // on it.
                Monitor.Enter(connection, ref connectionLock);
                try
                {
                    connection.Close();
                }
                catch (Exception e)
                {
                    TraceUtil.Error(@"HistoryDispatcher.Stop: Error closing database connection: [{0}]", e.Message);
                }
            }
            finally
            {
                if (connectionLock)
                {
                    Monitor.Exit(connection);
                }
            }

            TraceUtil.Info(@"HistoryDispatcher.Stop: Done");
        }

        /// <summary>Returns the definitions of the recorded data points.</summary>
        /// <returns>Serialized list of data point definitions</returns>
        public byte[] GetDataPointDefinitions()
        {
            // Lists id and description of every recorded data point and returns the list
            // serialized.
            TraceUtil.Verbose(@"HistoryDispatcher.GetDataPointDefinitions: ...");

            var definitions = new DataPointDefinitionItemList();
            var muxLock = false;

            try
            {
                Monitor.Enter(mux, ref muxLock);
                foreach (var id in mux.Keys)
                {
                    if (mux.ContainsKey(id))
                    {
                        // Every mux value is a DataPointHistory, so the as-cast yields a non-null
                        // object here.
                        var dataPoint = mux[id] as DataPointHistory;
                        definitions.Add(new DataPointDefinitionItem
                        {
                            Id = dataPoint.Id,
                            Description = dataPoint.Description
                        });
                    }
                    else
                    {
                        TraceUtil.Error(@"HistoryDispatcher.GetDataPointDefinitions: Data point {0} not found", id);
                    }
                }
            }
            finally
            {
                if (muxLock)
                {
                    Monitor.Exit(mux);
                }
            }

            TraceUtil.Verbose(@"HistoryDispatcher.GetDataPointDefinitions: Done");

            // Serialization happens after the lock is released.
            return definitions.Serialize();
        }

        /// <summary>Thread proc to downsample data points. Ticks the multiplexor to 
        /// achieve the downsampling, handles the performance counters.</summary>
        private void DownsamplerProc()
        {
            // Polling loop of the downsampler thread; a tick's exception is traced and the loop
            // goes on with the next tick.
            TraceUtil.Info(@"HistoryDispatcher.DownsamplerProc: ...");
            // oView goes to GetLiveData by ref and keeps its value across ticks; oView2 receives
            // the response view on each call.
            byte[] oView = null;
            byte[] oView2 = null;
            // The first call sends the full request list.
            var sView = GetRequests().Serialize();
            var rsp = new LiveDataResponseItemList();
            var obs = new List<DataObservation>();

            // WaitOne returns false on timeout, so the loop ticks every MinimumScanRate ms and
            // ends once downsamplerExit is set.
            while (!downsamplerExit.WaitOne(MinimumScanRate, false))
            {
                TraceUtil.Verbose("HistoryDispatcher.DownsamplerProc: Polling the multiplexor ...");

                try
                {
                    // Send requests if they have a new version
                    if (writeNewQueryString == true)
                    {
                        // Cleared before rebuilding, so a change flagged while GetRequests runs
                        // causes another rebuild on the next tick.
                        writeNewQueryString = false;
                        sView = GetRequests().Serialize();
                    }

                    // The serialized request view is only sent when it changed; after result 0
                    // sView becomes null and the following ticks pass null.
                    var result = data.GetLiveData(fakeResultsSetId, sessionId, historySamplingRate, sView, true, ref oView, out oView2, this);

                    switch (result)
                    {
                        // Result 2 rebuilds the request view and skips deserialization and
                        // quantification for this tick.
                        case 2:
                            // Send the requests again on the next tick
                            sView = GetRequests().Serialize();
                            continue;
                        case 4:
                            TraceUtil.Info("HistoryDispatcher.DownsamplerProc: EOBSOLETE (no current data from any data sources)");
                            break;
                        case 3:
                            TraceUtil.Error("HistoryDispatcher.DownsamplerProc: EINVID (invalid or does not exist)");
                            break;
                        case 1:
                            TraceUtil.Error("HistoryDispatcher.DownsamplerProc: EINVALIDARGS (input view not properly formatted)");
                            break;
                        case 5:
                            TraceUtil.Error("HistoryDispatcher.DownsamplerProc: EMAXCALLS (maximum concurrent call count on datasource exceeded)");
                            break;
                        case 6:
                            TraceUtil.Error("HistoryDispatcher.DownsamplerProc: EINVALIDSESSION (invalid session id - this should never happen; please report if it does)");
                            break;
                        case 7:
                            TraceUtil.Error("HistoryDispatcher.DownsamplerProc: ERROR (internal error)");
                            break;
                        // Result 0 clears the view, so only the flag or a later result 2 sends
                        // requests again.
                        case 0:
                            sView = null;
                            break;
                        default:
                            TraceUtil.Error("HistoryDispatcher.DownsamplerProc: return unknown {0}", result);
                            break;
                    }

                    // Get results
                    rsp.Deserialize(oView2);
                    TraceUtil.Verbose("HistoryDispatcher.DownsamplerProc: Multiplexor returned {0} bytes", rsp.Count);

                    if (performanceCountersAreEnabled)
                    {
                        // Counts response items, not bytes, despite the trace wording above.
                        performanceCounterRecords.IncrementBy(rsp.Count);
                    }

                    // The list is reused and emptied each tick before the quantifier fills it.
                    obs.Clear();
                    // A new quantifier each tick picks up the current mux, variables and
                    // expressions after any reload.
                    var quantifier = new LiveDataQuantifier(mux, variables, expressions, obs);
                    var numObservations = quantifier.QuantifyResults(result, oView, rsp);
                    // Observations the downsampler returns for this tick are the ones queued for
                    // the writer.
                    var downsampledObservations = downsampler.DownsampleObservations(obs, true);
                    if (downsampledObservations.Count > 0)
                    {
                        var observationLock = false;
                        try
                        {
                            Monitor.Enter(observations, ref observationLock);
                            // Queued under the observations lock, the same lock DbWriterProc takes
                            // to empty the list.
                            observations.AddRange(downsampledObservations);
                        }
                        finally
                        {
                            if (observationLock)
                            {
                                Monitor.Exit(observations);
                            }
                        }

                        if (performanceCountersAreEnabled)
                        {
                            // Both base counters advance only on ticks that produced downsampled
                            // observations.
                            performanceCounterAverage1.IncrementBy(numObservations);
                            performanceCounterAverage2.IncrementBy(downsampledObservations.Count);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from any step end only this tick; the loop waits and polls again.
                    TraceUtil.Error("HistoryDispatcher.DownsamplerProc: ERROR Data collection loop caught exception: [{0}]", e.ToString());
                }
            }
            TraceUtil.Info("HistoryDispatcher.DownsamplerProc: Done");
        }

        /// <summary>Thread proc to run the maintenance command against the database
        /// see SQL code for details</summary>
        private void MaintenanceProc()
        {
            // Runs the maintenance command on the shared connection once per MaintenanceInterval
            // until Stop sets maintenanceExit.
            TraceUtil.Info(@"HistoryDispatcher.MaintenanceProc: ...");

            // The interval is configured in seconds: MaintenanceInterval = 3600 gives a wait of
            // 3,600,000 ms, and the first run comes only after one full interval.
            while (!maintenanceExit.WaitOne(dt.MaintenanceInterval * 1000, false))
            {
                // Recovery runs outside the connection lock; it takes that lock itself.
                RecoverDbConnection();

                try
                {
                    var activeLock = false;

                    try
                    {
                        Monitor.Enter(connection, ref activeLock);
                        // A connection that recovery could not open skips this run.
                        if (connection.State == ConnectionState.Open)
                        {
                            // Cutoff from MaxObservationAge in seconds: 86400 gives a time one day
                            // before now.
                            var oldestObservation = DateTime.UtcNow.AddSeconds(-dt.MaxObservationAge);
                            TraceUtil.Info("HistoryDispatcher.MaintenanceProc: Maintenance thread oldest observation is [{0}]", oldestObservation.ToString());

                            // create command
                            var command = connection.CreateCommand();
                            // The cutoff goes into placeholder {0} as Ticks or as a DateTime,
                            // matching the format the write command uses.
                            var commandText = useAnsiQuotes ? string.Format(dt.MaintenanceCommand, oldestObservation.Ticks) : string.Format(CultureInfo.InvariantCulture, dt.MaintenanceCommand, oldestObservation);

                            // The command is wrapped in the configured transaction begin and
                            // commit, separated by the query delimiter.
                            command.CommandText = dt.WriteTxnBeginCommand + commandText + dt.QueryDelimiter + dt.WriteTxnCommitCommand;
                            TraceUtil.Verbose("HistoryDispatcher.MaintenanceProc: Maintenance thread is trying [{0}]", command.CommandText);
                            // The return value is only traced.
                            var result = command.ExecuteNonQuery();
                            TraceUtil.Info("HistoryDispatcher.MaintenanceProc: Maintenance thread returned {0}", result);
                        }
                    }
                    finally
                    {
                        if (activeLock)
                        {
                            Monitor.Exit(connection);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures are traced by message and the thread waits for the next interval.
                    TraceUtil.Error("HistoryDispatcher.MaintenanceProc: Maintenance thread caught exception: [{0}]", e.Message);
                }
            }

            TraceUtil.Info(@"HistoryDispatcher.MaintenanceProc: Done");
        }

        /// <summary>Thread proc to write data to database.</summary>
        private void DbWriterProc()
        {
            // Writer thread: empties the queue until it is empty, then waits WriteInterval
            // seconds; the loop ends when the wait sees dbWriterExit set.
            TraceUtil.Info(@"HistoryDispatcher.DbWriterProc: ...");

            do
            {
                // Count is read without the lock only to decide whether to take it; the copy below
                // is made under the lock.
                while (observations.Count > 0)
                {
                    DataObservation[] extractedObservations;
                    var combinedLock = false;

                    try
                    {
                        Monitor.Enter(observations, ref combinedLock);
                        // Copy and clear happen under one lock, so no observation added by another
                        // thread is lost between them.
                        extractedObservations = observations.ToArray();
                        observations.Clear();
                    }
                    finally
                    {
                        if (combinedLock)
                        {
                            Monitor.Exit(observations);
                        }
                    }

                    // Database work runs outside the observations lock, so producers are not
                    // blocked while writing.
                    WriteObservations(extractedObservations);
                }
            }
            while (!dbWriterExit.WaitOne(dt.WriteInterval * 1000, false));

            // The count reported is read after the loop has ended.
            TraceUtil.Info("HistoryDispatcher.DbWriterProc: Thread stop request received with {0} observations that should be written to database", observations.Count);
        }

        /// <summary>Write observations to the database</summary>
        /// <param name="obs">Observations</param>
        private void WriteObservations(DataObservation[] obs)
        {
            // Formats one command per observation and sends them in transactions no longer than
            // MaxQueryLength allows.
            TraceUtil.Verbose("HistoryDispatcher.WriteObservations: Processing {0} observations ...", obs.Length);

            if (performanceCountersAreEnabled)
            {
                // RawValue holds the size of the latest array, not a running total.
                performanceCounterAverage3.RawValue = obs.Length;
            }

            // warn when the database writer falls behind
            if (obs.Length >= 300000)
            {
                // Threshold of 300000 observations in a single pass.
                TraceUtil.Warning("HistoryDispatcher.WriteObservations: WARNING - database connection not keeping up, looks like we have {0} observations.", obs.Length);
            }

            // Build the query string in batches no longer than the maximum query length
            var sbld = new StringBuilder();
            for (var i = 0; i < obs.Length; i++)
            {
                var ob = obs[i];
                bool retry = false;

                // Write the string, note that dates should be in UTC
                string slld, sllr, slle, suld;
                // Only Good observations carry their value, minimum, maximum and last value,
                // formatted with the invariant culture.
                if (ob.Status == ObservationStatusCode.Good)
                {
                    slld = ob.Value.ToString(CultureInfo.InvariantCulture);
                    sllr = ob.MinValue.ToString(CultureInfo.InvariantCulture);
                    slle = ob.MaxValue.ToString(CultureInfo.InvariantCulture);
                    suld = ob.LastValue.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    // Bad data
                    suld = slle = sllr = slld = @"\N";
                }

                string command;
                // Placeholders of WriteCommand: {0} timestamp, {1} value, {2} minimum, {3}
                // maximum, {4} last value, {5} data point id, {6} sampling rate as an int.
                if (useAnsiQuotes)
                {
                    // Write date as UTC ticks
                    command = string.Format(CultureInfo.InvariantCulture, dt.WriteCommand, ob.Timestamp.Ticks, slld, sllr, slle, suld, ob.DataPointId, (int)ob.SamplingRate);
                }
                else
                {
                    // Write date as UTC string
                    command = string.Format(CultureInfo.InvariantCulture, dt.WriteCommand, ob.Timestamp, slld, sllr, slle, suld, ob.DataPointId, (int)ob.SamplingRate);
                }

                // Budget is MaxQueryLength minus the begin and commit texts: 1000, 10 and 10 give
                // 980, so with 900 characters built a 100 character command does not fit. An empty
                // builder accepts any command, so one longer than the budget is sent alone.
                if (sbld.Length == 0 || sbld.Length + command.Length <= (dt.MaxQueryLength - dt.WriteTxnBeginCommand.Length - dt.WriteTxnCommitCommand.Length))
                {
                    sbld.Append(command);
                    sbld.Append(dt.QueryDelimiter);
                }
                else
                {
                    // The observation that did not fit is written in the next batch.
                    retry = true;
                }
                // Flush when the batch is full or the last observation was processed; a retry at
                // the last index flushes, steps back and flushes that observation on its own.
                if (retry || i == obs.Length - 1)
                {
                    // The delimiter after the last command stays between it and the commit text.
                    var s = dt.WriteTxnBeginCommand + sbld.ToString() + dt.WriteTxnCommitCommand;

                    // If we have built the max string or reached the end, write out what we have
                    TraceUtil.Verbose("HistoryDispatcher.WriteObservations: Query string length {0}: {1}", i, s);
                    // Recovery runs before each batch, outside the connection lock.
                    RecoverDbConnection();
                    try
                    {
                        var activeLock = false;

                        try
                        {
                            Monitor.Enter(connection, ref activeLock);

                            // When recovery left the connection closed, this batch is not
                            // executed, and the builder is reset below.
                            if (connection.State == ConnectionState.Open)
                            {
                                var command2 = connection.CreateCommand();

                                command2.CommandText = s;
                                command2.ExecuteNonQuery();
                            }
                        }
                        finally
                        {
                            if (activeLock)
                            {
                                Monitor.Exit(connection);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // For these two messages the create command is run again; the failed batch
                        // itself is not resent.
                        if (e.Message.Contains("Duplicate entry") || e.Message.Contains("Attempt to write a readonly database"))
                        {
                            TraceUtil.Error("HistoryDispatcher.WriteObservations: Exception writing to database: [{0}]", e.Message);
                            try
                            {
                                CreateDbTables();
                            }
                            catch (Exception)
                            {
                                // CreateDbTables has traced its failure; the writer thread goes on with the next batch.
                            }
                        }
                        else
                        {
                            // Other errors close the connection, so the next RecoverDbConnection
                            // reopens it before the following batch.
                            TraceUtil.Error("HistoryDispatcher.WriteObservations: Exception writing to database: [{0}] - query was [{1}]", e.Message, s);
                            var connectionLock = false;

                            try
                            {
                                Monitor.Enter(connection, ref connectionLock);
                                connection.Close();
                            }
                            finally
                            {
                                if (connectionLock)
                                {
                                    Monitor.Exit(connection);
                                }
                            }
                        }
                    }

                    // Start the next batch, with the current observation when it did not fit
                    sbld = new StringBuilder();
                    // With the loop's own increment, i-- makes the next pass handle the same
                    // observation in the empty builder.
                    if (retry) i--;
                }
            }

            TraceUtil.Verbose("HistoryDispatcher.WriteObservations: Done - processed {0} observations.", obs.Length);
        }

        /// <summary>
        /// Load the configuration, set up the data structures used to
        /// write data in the database, set up the data structures used
        /// to collect the data (live data variables, mux items, etc.)
        /// </summary>
        private void LoadDataPointConfiguration()
        {
            // Reads the data point file and rebuilds data points, live data variables and their
            // bindings; called by Start, where exceptions propagate, and by ConfigChanged.
            TraceUtil.Info("HistoryDispatcher.LoadDataPointConfiguration: Reconfiguring ...");

            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"MisaLio\HistoryRecorderService", DataPointsFile);
            // A missing file is only traced; LoadFromFile still runs, and its exception goes to
            // the caller.
            if (!File.Exists(file))
            {
                TraceUtil.Error(string.Format("HistoryDispatcher.LoadDataPointConfiguration: Could not find data point configuration file [{0}]", file));
            }
            var dataPoints = DataPointConfiguration.LoadFromFile(file);

            // Order matters: data points first, then variables with a new session, then binding,
            // which needs both and raises writeNewQueryString.
            AddDataPointDefinitions(dataPoints);
            AddDataSourceDefinitions(dataPoints);
            CreateDataPointOutputDictionary(dataPoints);
            TraceUtil.Info("HistoryDispatcher.LoadDataPointConfiguration: Done");
        }
        #endregion
    }
}
