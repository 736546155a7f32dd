/*
 * Hosts MainPage as the root visual and turns unhandled exceptions into JavaScript errors in the
 * host page. When no debugger is attached, the exception is marked handled so the plug-in keeps
 * running, and reporting it is queued on the dispatcher.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Browser;

namespace MisaLio.Client.HvacDemo
{
    public partial class App : Application
    {

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
        }

        private void Application_Exit(object sender, EventArgs e)
        {

        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // If the app is running outside of the debugger then report the exception using
            // the browser's exception mechanism.
            if (!System.Diagnostics.Debugger.IsAttached)
            {

                // This will allow the application to continue running after an exception has been thrown
                // but not handled. 
                e.Handled = true;
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Makes the text fit inside the double-quoted JavaScript string below. Backslashes
                // are doubled first, so the later \n escapes are not doubled; quotes become
                // apostrophes; and \r\n is replaced before a lone \n or \r, so a Windows line
                // break becomes a single \n. For example, a"b followed by CRLF and c becomes
                // a'b\nc.
                errorMsg = errorMsg.Replace("\\", "\\\\").Replace('"', '\'').Replace("\r\n", @"\n").Replace("\n", @"\n").Replace("\r", @"\n");

                HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
