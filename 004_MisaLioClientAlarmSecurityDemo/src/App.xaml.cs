using System.Windows;

namespace MisaLio.Client.AlarmSecurityDemo
{
    public partial class App : Application
    {
        /// <summary>
        /// Gets the user that acknowledges alarms: the hosting page's initParams entry "UserName".
        /// </summary>
        public string UserName { get; private set; }

        public App()
        {
            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string userName;
            e.InitParams.TryGetValue("UserName", out userName);
            UserName = userName;
            RootVisual = new MainPage();
        }
    }
}
