using System.Collections.Generic;
using System.ServiceProcess;
using System.ComponentModel;
using System.Configuration.Install;

namespace MisaLio.Server.AlarmNotification
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components = null;
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;

        public ProjectInstaller()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) 
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new ServiceProcessInstaller();
            this.serviceInstaller = new ServiceInstaller();
            // 
            // serviceProcessInstaller
            // 
            this.serviceProcessInstaller.Account = ServiceAccount.NetworkService;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            // 
            // serviceInstaller
            // 
            this.serviceInstaller.ServiceName = Service.ServiceDisplayName;
            this.serviceInstaller.Description = Service.ServiceDescription;
            //
            // ProjectInstaller
            //
            this.Installers.AddRange(new Installer[] {this.serviceProcessInstaller,
                                                          this.serviceInstaller});
        }
    }
}
