/*
 * Registers every DataItem declared in the page resources with the LiveDataManager also declared
 * there, then starts the manager with the page's Dispatcher. The work runs in the Loaded handler,
 * after InitializeComponent has created the resources. All AddDataItem calls come before Start.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;

using MisaLio.Client.Data;

namespace MisaLio.Client.SqlProviderDemo
{
    public partial class MainPage : UserControl 
    {
        public MainPage()
        {
            InitializeComponent();
            // Registration is deferred to Loaded rather than done in the constructor; the handler
            // runs when the page is added to the visual tree.
            this.Loaded += new RoutedEventHandler(MainPage_Loaded);
        }

        void MainPage_Loaded(object sender, RoutedEventArgs e)
        {

            // Each key must match an x:Key in MainPage.xaml exactly. The as-casts yield null for a
            // missing key or an object of another type, and that null is what gets passed on.
            LiveDataManager ldm = Resources["DataManager"] as LiveDataManager;
            ldm.AddDataItem(Resources["sensor1_0"] as DataItem);
            ldm.AddDataItem(Resources["sensor1_1"] as DataItem);
            ldm.AddDataItem(Resources["sensor1_2"] as DataItem);
            ldm.AddDataItem(Resources["sensor1_3"] as DataItem);

            ldm.AddDataItem(Resources["sensor2_0"] as DataItem);
            ldm.AddDataItem(Resources["sensor2_1"] as DataItem);
            ldm.AddDataItem(Resources["sensor2_2"] as DataItem);
            ldm.AddDataItem(Resources["sensor2_3"] as DataItem);

            ldm.AddDataItem(Resources["sensor4_0"] as DataItem);
            ldm.AddDataItem(Resources["sensor4_1"] as DataItem);
            ldm.AddDataItem(Resources["sensor4_2"] as DataItem);
            ldm.AddDataItem(Resources["sensor4_3"] as DataItem);

            ldm.AddDataItem(Resources["sensor8_0"] as DataItem);
            ldm.AddDataItem(Resources["sensor8_1"] as DataItem);
            ldm.AddDataItem(Resources["sensor8_2"] as DataItem);
            ldm.AddDataItem(Resources["sensor8_3"] as DataItem);

             // The keys ending in u form a second set alongside the plain ones, and every block
             // holds four items with suffixes 0 to 3. Adding a reading means adding both its XAML
             // resource and a matching call here.
             ldm.AddDataItem(Resources["sensor1_0u"] as DataItem);
            ldm.AddDataItem(Resources["sensor1_1u"] as DataItem);
            ldm.AddDataItem(Resources["sensor1_2u"] as DataItem);
            ldm.AddDataItem(Resources["sensor1_3u"] as DataItem);

            ldm.AddDataItem(Resources["sensor2_0u"] as DataItem);
            ldm.AddDataItem(Resources["sensor2_1u"] as DataItem);
            ldm.AddDataItem(Resources["sensor2_2u"] as DataItem);
            ldm.AddDataItem(Resources["sensor2_3u"] as DataItem);

            ldm.AddDataItem(Resources["sensor4_0u"] as DataItem);
            ldm.AddDataItem(Resources["sensor4_1u"] as DataItem);
            ldm.AddDataItem(Resources["sensor4_2u"] as DataItem);
            ldm.AddDataItem(Resources["sensor4_3u"] as DataItem);

            ldm.AddDataItem(Resources["sensor8_0u"] as DataItem);
            ldm.AddDataItem(Resources["sensor8_1u"] as DataItem);
            ldm.AddDataItem(Resources["sensor8_2u"] as DataItem);
            ldm.AddDataItem(Resources["sensor8_3u"] as DataItem);

            ldm.AddDataItem(Resources["sensor10_0"] as DataItem);
            ldm.AddDataItem(Resources["sensor10_1"] as DataItem);
            ldm.AddDataItem(Resources["sensor10_2"] as DataItem);
            ldm.AddDataItem(Resources["sensor10_3"] as DataItem);

            ldm.AddDataItem(Resources["sensor50_0"] as DataItem);
            ldm.AddDataItem(Resources["sensor50_1"] as DataItem);
            ldm.AddDataItem(Resources["sensor50_2"] as DataItem);
            ldm.AddDataItem(Resources["sensor50_3"] as DataItem);

            ldm.AddDataItem(Resources["sensor100_0"] as DataItem);
            ldm.AddDataItem(Resources["sensor100_1"] as DataItem);
            ldm.AddDataItem(Resources["sensor100_2"] as DataItem);
            ldm.AddDataItem(Resources["sensor100_3"] as DataItem);

            // Start comes after all forty-four AddDataItem calls and receives this page's
            // Dispatcher, the object that queues work onto the UI thread that owns these
            // resources.
            ldm.Start(Dispatcher);
        }


        
    }

}
