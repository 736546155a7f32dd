/*
 * Registers the service with Windows at install time. The installer tool finds this class through
 * RunInstaller(true). InitializeComponent then adds a process installer that runs the service
 * under the NetworkService account and a service installer that sets the service's name and
 * description.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace MisaLio.Server.LiveData
{
    /// <summary>
    /// Summary description for ProjectInstaller.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        #region Private Fields

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The process installer sets the account the service runs under. Username and Password
        /// stay null because NetworkService is a built-in account.
        /// </summary>
        private ServiceProcessInstaller serviceProcessInstaller1;
        /// <summary>
        /// Its ServiceName must equal the name Service sets on itself, or the installed service
        /// will not match this class.
        /// </summary>
        private ServiceInstaller serviceInstaller1;

        #endregion

        #region Constructor

        public ProjectInstaller()
        {
            // This call is required by the Designer.
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller1 = new ServiceInstaller();

            this.serviceProcessInstaller1.Account = ServiceAccount.NetworkService;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;

            this.serviceInstaller1.ServiceName = "MisaLio LiveData Service";
            this.serviceInstaller1.Description = Service.ServiceDescription;

            this.Installers.AddRange(
                new System.Configuration.Install.Installer[] {
                                                                 this.serviceProcessInstaller1,
                                                                 this.serviceInstaller1});
           
        }

        #endregion

        #endregion
    }
}
