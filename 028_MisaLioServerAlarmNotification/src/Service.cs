/*
 * Hosts the alarm notification dispatcher as a Windows service. Construction sets up tracing
 * before the dispatcher is created. OnStart sets the process working directory to the shared data
 * folder, falling back to the executable's folder, and then starts the dispatcher. OnStop stops
 * it. Both calls lock the dispatcher and trace exceptions instead of throwing them. As a result
 * the service still reports itself as started or stopped when the dispatcher fails.
 */
using System;
using System.ServiceProcess;
using System.ComponentModel;
using System.Reflection;
using System.IO;

using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.AlarmNotification
{
    public class Service : ServiceBase
    {
        internal const string ServiceDisplayName = "MisaLio Alarm Notification Service";
        internal const string ServiceDescription = "Manages MisaLio Alarm Notifications";

        private AlarmNotificationDispatcher m_ands = null;
        private IContainer components = null;

        /// <summary>
        /// TraceUtil is initialized first so that the dispatcher constructor can already trace.
        /// </summary>
        public Service()
		{
            TraceUtil.Initialize("AlarmNotification", "AlarmNotification");
            m_ands = new AlarmNotificationDispatcher();
			this.InitializeComponent();
		}

		protected override void OnStart(string[] args)
		{
            TraceUtil.Info("AlarmNotification Service starting");
            try
            {
                Directory.SetCurrentDirectory(Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.CommonApplicationData), "C5\\Data\\"));
            }
            catch (Exception ex)
            {
                TraceUtil.Error(string.Format("Could not set the working directory: {0}", ex.Message));
                Assembly a = Assembly.GetExecutingAssembly();
                // Replacing the module name with an empty string leaves the folder with its
                // trailing separator, for example C:\Svc\.
                Directory.SetCurrentDirectory(a.Location.Replace(a.ManifestModule.Name, string.Empty));
            }
            // The shared lock stops Start and Stop from running on the dispatcher at the same
            // time.
            lock (m_ands)
            {
                try
                {
                    m_ands.Start();
                }
                catch (Exception ex)
                {
                    TraceUtil.Error("Error starting Alarm Notification Service: {0}", ex.ToString());
                }
            }
            TraceUtil.Info("AlarmNotification Service started");
		}

		protected override void OnStop()
        {
            TraceUtil.Info("AlarmNotification Service stopping");
            lock (m_ands)
            {
                try
                {
                    m_ands.Stop();
                }
                catch (Exception ex)
                {
                    TraceUtil.Error("Error stopping Alarm Notification Service: {0}", ex.ToString());
                }
            }
            TraceUtil.Info("AlarmNotification Service stopped");
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// ServiceName must match the name the installer registers from ServiceDisplayName, or the
		/// service control manager cannot start the service under that name.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.ServiceName = "MisaLio Alarm Notification Service";
		}
	}
}
