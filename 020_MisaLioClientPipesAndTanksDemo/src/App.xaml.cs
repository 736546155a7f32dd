using System;
using System.Windows;
using System.Windows.Browser;

namespace MisaLio.Client.PipesAndTanksDemo
{
    /// <summary>
    /// Main Application class.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Initializes the application.
        /// </summary>
        public App()
        {
            // The default Application constructor hooks up the load, exit, and unhandled error events, but does nothing else.            
            Startup += this.Application_Startup;
            Exit += this.Application_Exit;
            UnhandledException += this.Application_UnhandledException;

            // This simply loads the XAML file for the application.
            InitializeComponent();
        }

        /// <summary>
        /// Handler for the starting the application.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Set the starting view.
            this.RootVisual = new MainPage();
        }

        /// <summary>
        /// Handler when the application closes.
        /// </summary>
        private void Application_Exit(object sender, EventArgs e)
        {
            // By default does nothing.
        }

        /// <summary>
        /// Handler for unhandled exception.  This can occur when the application runs in non-Debug mode.
        /// In this case, the exception is simply ignored.
        /// </summary>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Instructs the client to ignore non-debugging unhandled exceptions.  This is here to 
            // make client applications as robust as possible.  If in debug mode, the unhandled
            // exception will be passed to the operating system.
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                e.Handled = true;

                // Sometimes the sender of the exception is NULL, in which case it's HTML page cannot be notified
                // We take the following approach instead.
                try
                {
                    // Notify the containing HTML page of the error
                    string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                    errorMsg = errorMsg.Replace('"', '\'').Replace("\r\n", @"\n");

                    HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight 3 Application " + errorMsg + "\");");
                }
                catch (Exception)
                {
                }
            }               
        }
    }
}
