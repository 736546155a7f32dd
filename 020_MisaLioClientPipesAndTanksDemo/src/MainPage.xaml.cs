using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MisaLio.Client.Controls;
using MisaLio.Client.Controls.Common;
using MisaLio.Client.Data;
using MisaLio.Client.Trend;
using MisaLio.Common.Dto;

namespace MisaLio.Client.PipesAndTanksDemo
{
    /// <summary>
    /// The main page of the demonstration.
    /// </summary>
    public partial class MainPage : UserControl
    {
        // Flag set while waiting for the connection to the server
        private bool _waitingForConnection = true; 

        // This dictionary allows us to map between data items and their Id's for keying the
        // LiveData values
        private Dictionary<Guid, DataItem> _dataItemMap = new Dictionary<Guid,DataItem>();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();

            // Hook up the resizing event
            Application.Current.Host.Content.Resized += OnContentResized;

            // Hook up the loading event
            Loaded += new RoutedEventHandler(Page_Loaded);
        }

        // Helper method for adding to the map
        private void AddDataItemToMap(string itemName)
        {
            DataItem item = Resources[itemName] as DataItem;
            if (item != null)
            {
                _dataItemMap.Add(new Guid(item.Id), item);
            }
        }

        /// <summary>
        /// Handler that is called after the main page finishes loading itself.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Display the wait popup
            DispayPopup(PopupWait, true);

            // Create a lookup table to map generated StringId's to local
            // Resource Dictionary items

            // Intake items
            AddDataItemToMap("Intake1");
            AddDataItemToMap("Intake2");
            AddDataItemToMap("Intake3");
            AddDataItemToMap("Intake4");
                        
            // Tank Items
            AddDataItemToMap("Tank1");
            AddDataItemToMap("Tank2");
            AddDataItemToMap("Tank3");
            AddDataItemToMap("Tank4");

            // Valves
            AddDataItemToMap("Valve1");
            AddDataItemToMap("Valve2");
            AddDataItemToMap("Valve3");
            AddDataItemToMap("Valve4");
            AddDataItemToMap("Valve1Fill");
            AddDataItemToMap("Valve2Fill");
            AddDataItemToMap("Valve3Fill");
            AddDataItemToMap("Valve4Fill");

            // Pumping Stations
            AddDataItemToMap("LeftLine");
            AddDataItemToMap("RightLine");
            AddDataItemToMap("LeftPumpSpeed");
            AddDataItemToMap("RightPumpSpeed");
            AddDataItemToMap("LeftAutoValve");
            AddDataItemToMap("RightAutoValve");
            AddDataItemToMap("LeftAutoValveFill");
            AddDataItemToMap("RightAutoValveFill");

            // Mixing Tank
            AddDataItemToMap("MixingTankFill");
            AddDataItemToMap("MixingTankSpeed");
            AddDataItemToMap("MixingPhase");
            AddDataItemToMap("MixingPhaseTitle");

            // Drain
            AddDataItemToMap("Drain");
            AddDataItemToMap("DrainAutoValve");
            AddDataItemToMap("DrainPumpSpeed");

            // Get a local reference to the data manager
            LiveDataManager dataManager = Resources["DataManager"] as LiveDataManager;

            // Add all the configured data items into the manager
            foreach (DataItem item in _dataItemMap.Values)
            {
                dataManager.AddDataItem(item);
            }

            // Monitor erros that may arise in the communication
            dataManager.ErrorOccurred += new LiveDataManager.LiveDataManagerErrorHandler(dataManager_ErrorOccurred);

            // Monitor for updated values
            dataManager.Updated += new LiveDataManager.LiveDataManagerUpdatedHandler(dataManager_Updated);

            // Start the manager once the view has loaded
            dataManager.Start(Dispatcher);
        }

        /// <summary>
        /// Handler that is called when the data manager encounters an error.
        /// </summary>
        public void dataManager_ErrorOccurred(LiveDataManager sender, LiveDataManagerErrorEventArgs ea)
        {
            statusMessage.Visibility = Visibility.Visible;
            statusMessage.Text = ea.Description + "See http://www.vendor.example/iis.html for details";

            StopWaitingForConnection(false);
        }

        /// <summary>
        /// Handler that is called when the data manager receieves live data update.
        /// </summary>
        public void dataManager_Updated(LiveDataManager sender, LiveDataManagerUpdatedEventArgs ea)
        {
            StopWaitingForConnection(true);

            StringBuilder statusText = new StringBuilder();

            // Iterate over the components passed in to find the items we want now
            foreach (MisaLio.Common.Dto.LiveData.LiveDataResponseItem responseItem in ea.Items)
            {
                foreach(LivePen pen in TrendControl.LivePens)
                {
                    UpdatePenAppearance(pen, responseItem);
                }

                UpdateTankAppearance(responseItem);

                if (responseItem.IsError)
                {
                    statusText.Append(responseItem.DataSourceErrorDescription + ";");
                }
            }

            if (statusText.Length > 0)
            {
                statusMessage.Visibility = Visibility.Visible;
                statusMessage.Text = statusText.ToString();
            }
            else
            {
                statusMessage.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A pen that follows the item of the response shows its trace only while the item is good.
        /// </summary>
        private void UpdatePenAppearance(LivePen pen, MisaLio.Common.Dto.LiveData.LiveDataResponseItem responseItem)
        {
            DataItem item;
            if (_dataItemMap.TryGetValue(responseItem.Id, out item) && item.DataSource == pen.DataSource
                && item.TemplateName == pen.TemplateName && item.Parameters == pen.TemplateParameters)
            {
                pen.IsVisible = responseItem.IsGood;
            }
        }

        /// <summary>
        /// The liquid of the mixing tank takes the colour of the mixing phase.
        /// </summary>
        private void UpdateTankAppearance(MisaLio.Common.Dto.LiveData.LiveDataResponseItem responseItem)
        {
            if (responseItem.IsGood && responseItem.Id == new Guid((Resources["MixingPhase"] as DataItem).Id))
            {
                Color[] phaseColors = { Colors.Blue, Colors.Green, Colors.Orange, Colors.Brown };
                MixingTank.FillColor = phaseColors[(int)Math.Abs(responseItem.Value.ToDouble()) % phaseColors.Length];
            }
        }

        /// <summary>
        /// Handler for resizing the page.  Preferably this will only be attached when the application is running full screen.
        /// </summary>
        private void OnContentResized(object sender, EventArgs e)
        {
            MainScaleTransform.ScaleX = Application.Current.Host.Content.ActualWidth / this.Width;
            MainScaleTransform.ScaleY = Application.Current.Host.Content.ActualHeight / this.Height;

            iconMaximize.Visibility = Application.Current.Host.Content.IsFullScreen ? Visibility.Collapsed : Visibility.Visible;
            iconRestore.Visibility = Application.Current.Host.Content.IsFullScreen ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Valve_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            BoolDataItem item = Resources[(sender as FrameworkElement).Name] as BoolDataItem;
            item.Value = ! item.Value;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F8)
            {
                SetFullScreen(true);
            }
        }

        private void SetFullScreen(bool isFullScreen)
        {
            Application.Current.Host.Content.IsFullScreen = isFullScreen;
            OnContentResized(this, null);
        }

        private void iconMaximize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetFullScreen(true);
        }

        private void iconRestore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetFullScreen(false);
        }

        private void iconHelp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Navigate to the web site
            System.Windows.Browser.HtmlPage.Window.Navigate(new Uri("http://www.vendor.example"), "_blank");
        }

        private void PopupSpread_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Remove the event handler so that this is a one-time function
            PopupSpread.MouseLeftButtonDown -= PopupSpread_MouseLeftButtonDown;
            
            DispayPopup(PopupSpread, false);
        }

        private void StopWaitingForConnection(bool isConnected)
        {
            if (_waitingForConnection)
            {
                _waitingForConnection = false;
                DispayPopup(PopupWait, false);

                if (isConnected)
                {
                    try
                    {
                        if (HtmlPage.Document.QueryString["FirstRun"].ToString().ToLower().Equals("true"))
                        {
                            DispayPopup(PopupSpread, true);
                        }
                    }
                    catch(KeyNotFoundException)
                    {
                        // do nothing
                    }
                }
                else
                {
                    PopupSpread.MouseLeftButtonDown -= PopupSpread_MouseLeftButtonDown;
                }
            }
        }

        private void DispayPopup(Border popup, bool isShow)
        {
            if (isShow)
            {
                ShowPopup.Stop();
                Storyboard.SetTarget(ShowPopup, popup);
                ShowPopup.Begin();
                popup.Visibility = Visibility.Visible;
            }
            else
            {
                HidePopup.Stop();
                Storyboard.SetTarget(HidePopup, popup);
                // The popup collapses once the animation has run
                EventHandler onHidden = null;
                onHidden = delegate { HidePopup.Completed -= onHidden; popup.Visibility = Visibility.Collapsed; };
                HidePopup.Completed += onHidden;
                HidePopup.Begin();
            }
        }

        ///<summary>
        /// Handler that is called when an interactive control is clicked.
        ///</summary>
        public void InteractiveControlFrame_Click(object sender, RoutedEventArgs e)
        {
            InteractiveControlFrame control = sender as InteractiveControlFrame;
            if (control != null)
            {
                TrendPanel.Visibility = Visibility.Visible;
                TrendPanel.UpdateLayout();
                TrendControl.LivePens.Clear();
                string tag = (string) control.Tag;
                string[] tags = tag.Split(';');
                foreach (string s in tags)
                {
                    LivePen pen = Resources[s] as LivePen;
                    TrendControl.LivePens.Add(pen);
                }
                TrendControl.RefreshPens();
                TrendControl.Start(Dispatcher);
                TrendControl.SetRange(new TimeSpan(0, 0, 30));

                if (tags.Length > 1)
                {
                    TrendBorder.HorizontalAlignment = HorizontalAlignment.Center;
                    TrendBorder.VerticalAlignment = VerticalAlignment.Top;
                }
                else if (tags[0].Contains("Tank1") || tags[0].Contains("Tank2") || tags[0].Contains("Tank3") || tags[0].Contains("Tank4"))
                {
                    TrendBorder.HorizontalAlignment = HorizontalAlignment.Center;
                    TrendBorder.VerticalAlignment = VerticalAlignment.Top;
                }
                else if (tags[0].Contains("Mixing") || tags[0].Contains("Drain"))
                {
                    TrendBorder.HorizontalAlignment = HorizontalAlignment.Center;
                    TrendBorder.VerticalAlignment = VerticalAlignment.Bottom;
                }
                else
                {
                    TrendBorder.HorizontalAlignment = HorizontalAlignment.Center;
                    TrendBorder.VerticalAlignment = VerticalAlignment.Center;
                }
            }
        }

        /// <summary>
        /// Handler that is called when the trend is closed.
        /// </summary>
        private void OnCloseTrendClick(object sender, RoutedEventArgs e)
        {
            TrendPanel.Visibility = Visibility.Collapsed;
            TrendControl.Stop(Dispatcher);
            TrendControl.LivePens.Clear();
        }
    }
}
