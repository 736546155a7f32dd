/*
 * Shows MainPage as the root visual on startup.
 */
using System.Windows;

namespace MisaLio.Client.LiveDataSoapWebServiceDemo
{
    public partial class App : Application
    {
        public App()
        {
            this.Startup += this.Application_Startup;
            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
        }
    }
}
