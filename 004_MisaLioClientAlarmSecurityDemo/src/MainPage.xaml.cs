/*
 * Once the page has loaded, passes the application's user name to the alarm summary control and
 * starts that control on this page's dispatcher.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace MisaLio.Client.AlarmSecurityDemo
{
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            InitializeComponent();

            // Starting waits for Loaded, which fires after the page joins the visual tree.
            Loaded += new RoutedEventHandler(Page_Loaded);
        }

        void Page_Loaded(object sender, RoutedEventArgs e)
        {
            alarmSummary.UserName = (Application.Current as App).UserName;
            alarmSummary.Start(this.Dispatcher);
        }
    }
}
