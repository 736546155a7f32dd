/*
 * Reads a hostId from the page's query string and accepts it only if it parses as a GUID. It puts
 * that id into the parameters of the data items declared as page resources, registers them with
 * the shared LiveDataManager and starts the manager on the page's dispatcher. Updates then drive
 * the status text: a failed item shows its error description, and a batch of only good items
 * clears it. Manager errors show as warnings. A missing or malformed hostId shows the notice and
 * hides the drive panel instead.
 */
using System;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using MisaLio.Client.Data;

namespace MisaLio.Client.M2MDemo
{
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(MainPage_Loaded);
        }

        void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Look for the hostId in the query string
            LiveDataManager dataManager;
            string hostId = GetHostId();

            // Check for missing hostId
            if (String.IsNullOrEmpty(hostId))
            {
                this.HostIdError.Visibility = System.Windows.Visibility.Visible;
                this.DrivePanel.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            // The manager and every data item are looked up by resource key, so each formatted key
            // must name a DataItem resource. For driveNumber 2, the first template gives
            // Drive2Letter.
            dataManager = Resources["DataManager"] as LiveDataManager;
            //iterate through drives
            string[] keyTemplates = { "Drive{0}Letter",
                                      "Drive{0}Type",
                                      "Drive{0}Format",
                                      "Drive{0}TotalSpace",
                                      "Drive{0}AvailableSpace",
                                      "Drive{0}VolumeLabel" };

            // Assumes we have 5 drive slots.
            for (int driveNumber = 0; driveNumber < 5; ++driveNumber)
            {
                foreach (var key in keyTemplates)
                {
                    DataItem driveData = Resources[String.Format(key, driveNumber)] as DataItem;
                    // Replaces the ($hostId) placeholder in each item's parameters with the
                    // normalized GUID string before the item is registered.
                    driveData.Parameters = driveData.Parameters.Replace("($hostId)", hostId);
                    dataManager.AddDataItem(driveData);
                }
            }
            {

                DataItem hostnameData = Resources["HostName"] as DataItem;
                hostnameData.Parameters = hostnameData.Parameters.Replace("($hostId)", hostId);
                dataManager.AddDataItem(hostnameData);

                DataItem hostLastUpdatedData = Resources["HostLastUpdated"] as DataItem;
                hostLastUpdatedData.Parameters = hostLastUpdatedData.Parameters.Replace("($hostId)", hostId);
                dataManager.AddDataItem(hostLastUpdatedData);

                // The id and both handlers are set before Start is called with this page's
                // dispatcher.
                dataManager.Id = hostId;
                dataManager.Updated += OnUpdated;
                dataManager.ErrorOccurred += OnErrorOccurred;
                dataManager.Start(this.Dispatcher);

            }

        }

        //Start sample specific helper code
        private string GetHostId()
        {
            try
            {
                string hostId = HtmlPage.Document.QueryString["hostId"];

                if (hostId != null)
                {
                    // The Guid constructor throws on a malformed value, and the catch turns that
                    // into null. Callers therefore get either null or the Guid's standard
                    // hyphenated form.
                    var guidHostId = new Guid(hostId);
                    return guidHostId.ToString();
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }


        public void OnUpdated(LiveDataManager sender, LiveDataManagerUpdatedEventArgs ea)
        {
            // Counts good and bad items in the batch. The status text is cleared only when at
            // least one item is good and none failed, so an empty batch leaves it unchanged. With
            // several failures, the last failure's description is the one left showing.
            int okay = 0;
            int bad = 0;

            foreach (MisaLio.Common.Dto.LiveData.LiveDataResponseItem responseItem in ea.Items)
            {
                if (!responseItem.IsGood)
                {
                    StatusMessage.Text = "Make sure that you have specified a valid hostId and M2MDemoDiskMonitor.js is running on the correspondent computer. Error description:" + responseItem.DataSourceErrorDescription;
                    bad++;
                }
                else
                {
                    okay++;
                }
            }
            if (okay > 0 && bad == 0)
            {
                StatusMessage.Text = String.Empty;
            }

        }
        public void OnErrorOccurred(LiveDataManager sender, LiveDataManagerErrorEventArgs ea)
        {
            // Manager-level errors replace any status text already shown.
            StatusMessage.Text = "Warning! " + ea.Description;
        }


    }
}
