/*
 * Runs the live data dispatcher as a Windows service and exposes it over WCF. The constructor sets
 * up tracing and creates one dispatcher for the service's whole life. OnStart moves the working
 * directory to the common application data folder, starts the dispatcher, then opens a ServiceHost
 * over that same instance. OnStop closes the host before stopping the dispatcher. Both run under a
 * lock on the dispatcher, and failures are logged rather than thrown, so an exception never leaves
 * either method.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.ServiceModel;
using System.ServiceProcess;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.LiveData
{
    public class Service : ServiceBase
    {
        #region Public Constants

        internal const string ServiceDisplayName = "MisaLio LiveData Service";

        /// <summary>
        /// Also used by ProjectInstaller as the installed service's description.
        /// </summary>
        internal const string ServiceDescription = "Manages MisaLio LiveData";

        #endregion

        #region Private Fields

        private LiveDataDispatcher _liveDataDispatcher;
        private ServiceHost _serviceHost;
        private System.ComponentModel.IContainer components;

        #endregion
        #region Ctor

        public Service()
        {
            InitializeComponent();

            // Tracing starts before the dispatcher is created so that failures later in
            // construction and in OnStart can be logged.
            TraceUtil.Initialize(ServiceName, "MisaLioLiveDataServiceLog.txt");

            _liveDataDispatcher = new LiveDataDispatcher();
        }

        #endregion

        #region Protected Methods

        protected override void OnStart(string[] args)
        {
            //Change the current directory to the common app data
            //If it does not exist log this and keep going in the current directory for diagnosis.
            string exeDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MisaLio\\LiveDataService");

            // Relative paths opened after this resolve against this folder. If the folder is
            // missing, the current directory is left as it was and startup continues.
            if (Directory.Exists(exeDir))
            {
                Directory.SetCurrentDirectory(exeDir);
            }

            else
            {
                TraceUtil.Error(string.Format("Cannot change to application data directory {0}", exeDir));
            }

            // OnStop takes the same lock, so a stop cannot run while the host is being opened.
            lock (_liveDataDispatcher)
            {
                try
                {
                    _liveDataDispatcher.Start();

                    // The host serves the dispatcher instance that was just started, so every call
                    // reaches that one object.
                    _serviceHost = new ServiceHost(_liveDataDispatcher);

                    _serviceHost.Open();
                }

                catch (Exception e)
                {
                    TraceUtil.Error($"Could not start live data service - {e.ToString()}");
                }
            }
        }

        protected override void OnStop()
        {
            lock (_liveDataDispatcher)
            {
                try
                {
                    if (_serviceHost != null)
                    {
                        // Waits at most one second for the host to close.
                        try
                        {
                            _serviceHost.Close(new TimeSpan(0, 0, 1));
                        }

                        catch (Exception e)
                        {
                            TraceUtil.Error($"Could not close live data service host - {e.ToString()}");
                            _serviceHost.Abort();
                        }

                        // Cleared so that a later OnStop does not close the same host twice.
                        _serviceHost = null;
                    }

                    // Stopped only after the host closes, so no request arrives at a stopped
                    // dispatcher.
                    _liveDataDispatcher.Stop();
                }

                catch (Exception e)
                {
                    TraceUtil.Error($"Could not stop live data service - {e.ToString()}");
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Private Methods

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "MisaLio LiveData Service";
        }

        #endregion
    }
}
