/*
 * Turns each history data point's expression into a numeric observation whenever the live items it
 * reads change, and runs that work inside a Windows service. BindVariables must run before either
 * callback: it creates the state they share, parses the expression, rejects non-numeric results
 * and registers the point's Id on every live item it depends on. OnDataItemsChanged appends a
 * normal observation and marks the point Running, while OnFault appends one system observation and
 * marks it Faulted. A run of faults therefore yields a single record until a value succeeds again.
 * Service start and stop hand off to a dispatcher, and the installer registers the service under
 * the network service account.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Timers;
using MisaLio.Common;
using MisaLio.Common.Dto.History;
using MisaLio.Server.Diagnostics;
using MisaLio.Server.LiveData;
using MisaLio.Expression;

namespace MisaLio.Server.History
{
    class DataPointHistory : MisaLio.Server.LiveData.MuxItem
    {
        /// <summary>
        /// Replaced with a fresh instance on every BindVariables call, which resets the
        /// Faulted/Running tracking.
        /// </summary>
        HistoryState state;
        ParsedExpression parsedExpression;

        public DataPointHistory(MisaLio.Server.History.DataPointDefinition dataPointDefinition)
        {
            _id = dataPointDefinition.Id;
            _expression = dataPointDefinition.Expression;
            _description = dataPointDefinition.Description;
        }

        /// <summary>
        /// Only the expression is compared, ordinally, so a change in letter case alone counts as a
        /// change. Description edits go through UpdateDescription instead.
        /// </summary>
        internal bool IsExpressionChanged(MisaLio.Server.History.DataPointDefinition dataPointDefinition)
        {
            lock (this)
            {
                // Ignore description since it does not affect history recording
                return !_expression.Equals(dataPointDefinition.Expression, StringComparison.Ordinal);
            }
        }

        internal void UpdateDescription(MisaLio.Server.History.DataPointDefinition dataPointDefinition)
        {
            lock (this)
            {
                if (String.CompareOrdinal(_description, dataPointDefinition.Description) != 0)
                {
                    _description = dataPointDefinition.Description;  // Update description
                }
            }
        }

        /// <summary>
        /// A symbol absent from dataItems throws KeyNotFoundException from the dictionary indexer.
        /// Only an entry of another type reaches the ArgumentException below.
        /// </summary>
        public void BindVariables(Dictionary<string, TypeCode> symbols, Dictionary<string, IVariable> dataItems)
        {
            lock (this)
            {
                state = new HistoryState();
                // Parsing resolves each symbol's type from symbols; the result type and the
                // dependency list both come from this parse.
                parsedExpression = ExpressionParser.Parse(_expression, symbols);

                if (!TypedValue.IsNumeric(parsedExpression.ReturnType))
                {
                    throw new ArgumentException(String.Format("The aggregated data point {0} is not numeric. Its type is {1}.", base.Id, parsedExpression.ReturnType.ToString()));
                }

                foreach (string symbol in parsedExpression.DependencyVariables)
                {
                    LiveDataItemVariable liveDataItemVariable = dataItems[symbol] as LiveDataItemVariable;
                    if (liveDataItemVariable == null)
                    {
                        throw new ArgumentException(String.Format("The aggregated data point {0} depends on an inexistent item {1}.", _id, symbol));
                    }
                    // The Id list belongs to the live item and is reached by every point that
                    // depends on it, so it is locked while checked and appended.
                    lock (liveDataItemVariable.MuxItemIds)
                    {
                        // The Exists predicate compares against this point's Id, so binding again
                        // never adds the Id twice.
                        if (!liveDataItemVariable.MuxItemIds.Exists(Exists))
                        {
                            liveDataItemVariable.MuxItemIds.Add(_id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A record is written only on the transition into Faulted, with every value zero and
        /// System status. Repeated faults add nothing until OnDataItemsChanged sets Running again.
        /// The caller's collection must be a List&lt;DataObservation&gt;, or the cast throws.
        /// </summary>
        public override void OnFault(DateTime timestamp, ICollection queuedItems)
        {
            List<DataObservation> observations = (List<DataObservation>)queuedItems;
            lock (this)
            {
                if (state.State != ItemState.Faulted)
                {
                    DataObservation observation = new DataObservation
                    {
                        Timestamp = timestamp,
                        DataPointId = _id,
                        Status = ObservationStatusCode.System,
                        SamplingRate = SamplingRate.Raw,
                        Value = 0,
                        MinValue = 0,
                        MaxValue = 0,
                        LastValue = 0
                    };
                    observations.Add(observation);
                    state.State = ItemState.Faulted;
                }
            }
        }

        /// <summary>
        /// Returns the number of observations appended, either 0 or 1. For example, an expression
        /// evaluating to 42.5 at time t appends one observation whose Value, MinValue, MaxValue and
        /// LastValue are all 42.5.
        /// </summary>
        public override int OnDataItemsChanged(Dictionary<string, IVariable> variableValues, DateTime timestamp, ICollection queuedItems)
        {
            List<DataObservation> observations = (List<DataObservation>)queuedItems;
            int enqueued = 0;
            lock (this)
            {
                double value;
                // An uninitialised dependency or a value that cannot become a double skips this
                // change and leaves the state untouched, so a Faulted point stays Faulted.
                try
                {
                    value = parsedExpression.Evaluate(variableValues).ToDouble();
                }
                catch (UninitializedVariableException)
                {
                    return 0;
                }
                catch (InvalidCastException)
                {
                    return 0;
                }

                DataObservation observation = new DataObservation
                {
                    Timestamp = timestamp,
                    DataPointId = _id,
                    Status = ObservationStatusCode.Normal,
                    SamplingRate = SamplingRate.Raw,
                    Value = value,
                    MinValue = value,
                    MaxValue = value,
                    LastValue = value
                };
                enqueued++;
                observations.Add(observation);
                // Leaving Faulted here re-arms OnFault, so the next fault records again.
                state.State = ItemState.Running;
            }
            return enqueued;
        }

        bool Exists(Guid k)
        {
            return k == _id;
        }
    }

    /// <summary>
    /// A mutable holder so that both callbacks update the same state object under the item's lock.
    /// </summary>
    class HistoryState
    {
        public ItemState State;
    }

    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components = null;
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller serviceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The service name is taken from Service.DisplayName, the same constant the service
        /// assigns to itself, so the installed entry matches the running service. The null user and
        /// password go with the built-in NetworkService account.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();

            this.serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.NetworkService;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;

            this.serviceInstaller.ServiceName = Service.DisplayName;
            this.serviceInstaller.Description = Service.Description;
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller,
            this.serviceInstaller});
        }
    }

    public class Service : System.ServiceProcess.ServiceBase
    {
        internal const string DisplayName = "MisaLio History Recorder Service";
        internal const string Description = "Manages MisaLio History";

        HistoryDispatcher _dispatcher;
        private System.ComponentModel.IContainer components = null;

        public Service()
        {
            TraceUtil.Initialize("HistoryRecorderService", HistoryDispatcher.TraceSourceName);
            _dispatcher = new HistoryDispatcher();
            InitializeComponent();
        }

        /// <summary>
        /// The working directory moves to a framework folder under common application data so that
        /// later relative file names resolve there. If the folder is missing, an error is logged
        /// and the current directory is kept.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            TraceUtil.Info("Starting", new object[] { } );

            string basePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MisaLio Framework");
            if (System.IO.Directory.Exists(basePath))
            {
                System.IO.Directory.SetCurrentDirectory(basePath);
            }
            else
            {
                TraceUtil.Error(String.Format(EmbeddedStringDecoder.LookupString(10078), basePath));
            }
            // Locking the dispatcher keeps Start and Stop from overlapping. Start failures are
            // only logged, so the service still reports Started.
            lock (_dispatcher)
            {
                try
                {
                    _dispatcher.Start();
                }
                catch (Exception ex)
                {
                    TraceUtil.Error(ex.Message);
                }
            }
            TraceUtil.Info("Started");
        }

        protected override void OnStop()
        {
            TraceUtil.Info("Stopping", new object[] { });
            // Stop failures are logged rather than rethrown, so the stop request always completes.
            lock (_dispatcher)
            {
                try
                {
                    _dispatcher.Stop();
                }
                catch (Exception ex)
                {
                    TraceUtil.Error(ex.Message);
                }
            }
            TraceUtil.Info("Stopped");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Must stay equal to the installer's ServiceName; both read DisplayName.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = DisplayName;
        }
    }

    static class Program
    {
        /// <summary>
        /// Hands the service to the service control manager; Run blocks until the service stops.
        /// </summary>
        static void Main()
        {
            System.ServiceProcess.ServiceBase[] servicesToRun = new System.ServiceProcess.ServiceBase[] { new Service() };
            System.ServiceProcess.ServiceBase.Run(servicesToRun);
        }
    }
}
