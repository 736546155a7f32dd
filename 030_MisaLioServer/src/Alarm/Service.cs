/*
 * Hosts the alarm dispatcher inside a Windows service. The constructor sets up tracing and creates
 * the dispatcher once. OnStart moves the working folder to a subfolder of the common
 * application-data folder, starts the dispatcher and opens a WCF host on that same instance.
 * OnStop closes the host before stopping the dispatcher. Both handlers lock on the dispatcher so a
 * start and a stop cannot interleave, and both log exceptions and swallow them, so the service
 * control manager sees no failure.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceProcess;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.Alarm
{
    public class Service : ServiceBase
    {
        internal const string ServiceDisplayName = "MisaLio Alarm Service";
        internal const string ServiceDescription = "Manages MisaLio Alarms";

        private AlarmDispatcher dispatcher;
        private ServiceHost serviceHost;
        private System.ComponentModel.IContainer components;

        public Service()
        {
            TraceUtil.Initialize(StringDecoder.LookupString(0x62D7), StringDecoder.LookupString(0x62E8));
            dispatcher = new AlarmDispatcher();

            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            TraceUtil.Info(StringDecoder.LookupString(0x62FF));

            string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringDecoder.LookupString(0x628E));
            // A missing folder is only logged. The service keeps its previous working directory,
            // so relative paths then resolve against that directory.
            if (Directory.Exists(folderPath))
            {
                Directory.SetCurrentDirectory(folderPath);
            }
            else
            {
                TraceUtil.Error(string.Format(StringDecoder.LookupString(0x6296), folderPath));
            }

            lock (dispatcher)
            {
                try
                {
                    dispatcher.Start();
                    // The host wraps the existing dispatcher object rather than a type, so WCF
                    // serves this single instance. No base addresses are passed.
                    serviceHost = new ServiceHost(dispatcher, new Uri[0]);
                    serviceHost.Open();
                }
                catch (Exception ex)
                {
                    TraceUtil.Error(ex.Message);
                }
            }

            TraceUtil.Info(StringDecoder.LookupString(0x625C));
        }

        protected override void OnStop()
        {
            TraceUtil.Info(StringDecoder.LookupString(0x626E));

            lock (dispatcher)
            {
                try
                {
                    if (serviceHost != null)
                    {
                        // Closing waits at most one second. The field is cleared so that a
                        // repeated stop skips this step.
                        if (serviceHost.State == CommunicationState.Faulted)
                            serviceHost.Abort();
                        else
                            serviceHost.Close(new TimeSpan(0, 0, 1));
                        serviceHost = null;
                    }

                    // The dispatcher is stopped only after the host has been closed.
                    dispatcher.Stop();
                }
                catch (Exception ex)
                {
                    TraceUtil.Error(ex.Message);
                }
            }

            TraceUtil.Info(StringDecoder.LookupString(0x6278));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ServiceName = StringDecoder.LookupString(0x632A);
        }

        #endregion
    }
}
