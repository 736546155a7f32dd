/*
 * Starts the demo by making MainPage the root visual when the application starts up.
 */
using System.Windows;

namespace MisaLio.Client.AlarmSoapWebServiceDemo
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RootVisual = new MainPage();
        }
    }
}
