/*
 * Builds a live-data demo page for two data sources, "BacnetIpDemo01" and "BacnetIpDemo02". When
 * the page loads, it fills each grid with data items, registers every item with the shared
 * "DataManager" resource, and binds a display control to the item's Value and a Wireframe to its
 * Status. It then starts the manager with the page's Dispatcher. The manager's events update an
 * error line and a tag-update rate computed over a rolling window of recent updates. Input grids
 * show 100 read-only tags, and output grids show 5 editable tags starting at a random index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using MisaLio.Client.Data;
using MisaLio.Common.Dto.LiveData;

namespace MisaLio.Client.BacnetProviderDemo
{
    /// <summary>
    /// Chooses which DataItem subclass and which control a cell gets; any other value makes the
    /// populate loops skip that tag through continue.
    /// </summary>
    public enum TagType : byte
    {
        Double = 0,
        Bool = 1,
        Uint = 2,
    };

    /// <summary>
    /// One entry per Updated event: the UTC time it was received and how many items it carried.
    /// </summary>
    public struct UpdateInfo
    {
        public DateTime Timestamp;
        public int Count;
    }

    public partial class MainPage : UserControl
    {
        /// <summary>
        /// 100 tags in 5 columns fill the 20 rows that PopulateInputGrid hard-codes (100 / 5 = 20).
        /// </summary>
        private const int InputTagCount = 100;
        private const int InputTagsInRow = 5;

        private const int OutputTagCount = 5;
        private const int OutputTagsInRow = 5;

        /// <summary>
        /// Size of the sliding window of Updated events; the rate is shown only once the window is
        /// full.
        /// </summary>
        private const int UpdateQueueSize = 50;

        private Random _rnd = new Random();
        /// <summary>
        /// Counts consecutive Updated events that carried no items; any non-empty update resets it
        /// to 0.
        /// </summary>
        private int _zeroUpdatesCount = 0;

        public MainPage()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(MainPage_Loaded);
        }

        #region Queue to keep track of updates as received

        /// <summary>
        /// Sliding window of recent updates, oldest first, holding at most UpdateQueueSize entries.
        /// </summary>
        private Queue<UpdateInfo> _updates = new Queue<UpdateInfo>();

        #endregion

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // All data items are created and registered with the manager here, before the Start
            // call below.
            PopulateInputGrid(AiGrid01, TagType.Double, "BacnetIpDemo01", "analogInput");
            PopulateInputGrid(BiGrid01, TagType.Bool, "BacnetIpDemo01", "binaryInput");
            PopulateInputGrid(MsiGrid01, TagType.Uint, "BacnetIpDemo01", "multiStateInput");
            PopulateOutputGrid(AoGrid01, TagType.Double, "BacnetIpDemo01", "analogOutput");
            PopulateOutputGrid(BoGrid01, TagType.Bool, "BacnetIpDemo01", "binaryOutput");
            PopulateOutputGrid(MsoGrid01, TagType.Uint, "BacnetIpDemo01", "multiStateOutput");
            PopulateOutputGrid(AvGrid01, TagType.Double, "BacnetIpDemo01", "analogValue");
            PopulateOutputGrid(BvGrid01, TagType.Bool, "BacnetIpDemo01", "binaryValue");

            PopulateInputGrid(AiGrid02, TagType.Double, "BacnetIpDemo02", "analogInput");
            PopulateInputGrid(BiGrid02, TagType.Bool, "BacnetIpDemo02", "binaryInput");
            PopulateInputGrid(MsiGrid02, TagType.Uint, "BacnetIpDemo02", "multiStateInput");
            PopulateOutputGrid(AoGrid02, TagType.Double, "BacnetIpDemo02", "analogOutput");
            PopulateOutputGrid(BoGrid02, TagType.Bool, "BacnetIpDemo02", "binaryOutput");
            PopulateOutputGrid(MsoGrid02, TagType.Uint, "BacnetIpDemo02", "multiStateOutput");
            PopulateOutputGrid(AvGrid02, TagType.Double, "BacnetIpDemo02", "analogValue");
            PopulateOutputGrid(BvGrid02, TagType.Bool, "BacnetIpDemo02", "binaryValue");

            (Resources["DataManager"] as LiveDataManager).Id = Guid.NewGuid().ToString();
            (Resources["DataManager"] as LiveDataManager).Updated += OnUpdateReceived;
            (Resources["DataManager"] as LiveDataManager).ErrorOccurred += OnErrorOccurred;
            (Resources["DataManager"] as LiveDataManager).Start(Dispatcher);
        }

        /// <summary>
        /// Shows the manager's error description in the shared ErrorMessage line; the next
        /// non-empty update clears it.
        /// </summary>
        private void OnErrorOccurred(LiveDataManager sender, LiveDataManagerErrorEventArgs ea)
        {
            ErrorMessage.Text = ea.Description;
        }

        private void OnUpdateReceived(LiveDataManager sender, LiveDataManagerUpdatedEventArgs ea)
        {
            // A null Items list is reported but returns before anything is enqueued, so it does
            // not affect the rate.
            if (ea.Items == null)
            {
                ErrorMessage.Text = "No updates received";
                return;
            }

            int updatesCount = ea.Items.Count();
            if (updatesCount > 0)
            {
                ErrorMessage.Text = string.Empty;
                _zeroUpdatesCount = 0;
            }
            else
            {
                // The warning appears only from the fifth consecutive empty update: the first four
                // leave the text unchanged, and the fifth replaces it.
                if (++_zeroUpdatesCount > 4)
                {
                    ErrorMessage.Text = "Zero updates received. Please make sure that BACnet simulators for BacnetIpDemo01 and BacnetIpDemo02 are running. See help ('BACnet Provider Demo' section) or 'Program Files\\MisaLio\\Demo\\BacnetSimulator\\Readme.txt' for details.";
                }
            }

            // Save update info for monitoring purpose
            _updates.Enqueue(new UpdateInfo() { Timestamp = DateTime.UtcNow, Count = ea.Items.Count() });
            // Trims the window after each enqueue, so the 51st entry pushes out the oldest one.
            if (_updates.Count > UpdateQueueSize)
                _updates.Dequeue();

            // Update monitoring info on UI
            if (_updates.Count < UpdateQueueSize)
                UpdateRate.Text = "collecting data...";
            else
            {
                // The interval runs from the oldest to the newest timestamp in the full window.
                var startTime = _updates.Peek().Timestamp;
                var interval = _updates.ElementAt(_updates.Count - 1).Timestamp - startTime;

                // Items stamped with the start time are left out because they arrived at the start
                // of the interval. For example, 50 updates of 10 items each, one second apart,
                // give count 490 over 49 s, which is 10 per second.
                int count = 0;
                foreach (var item in _updates)
                    if (item.Timestamp != startTime)
                        count += item.Count;

                // The cast to int truncates the fractional part of the rate.
                UpdateRate.Text = ((int)(count / interval.TotalSeconds)).ToString() + " tag updates per sec";
            }
        }

        /// <summary>
        /// Lays out a 20×5 grid of read-only cells for tags 0–99. Each cell holds an index label, a
        /// value control bound OneWay to the item's Value, and a Wireframe bound to the item's
        /// Status.
        /// </summary>
        private void PopulateInputGrid(Grid grid, TagType tagType, string dataSource, string template)
        {
            int rows = 20;

            // Fill rows
            grid.RowDefinitions.Clear();
            for (int i = 0; i < rows; i++)
            {
                // Every row gets the same star height (100 / 20 = 5), so the rows share the height
                // equally.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(InputTagCount / rows, GridUnitType.Star) });
            }

            // Fill columns
            grid.ColumnDefinitions.Clear();
            for (int i = 0; i < InputTagsInRow; i++)
            {
                // Each column gets 20*, so the five columns have equal widths.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
            }

            for (int i = 0; i < InputTagCount; i++)
            {
                StackPanel stackPanel = new StackPanel() { Orientation = Orientation.Horizontal };
                // Tag i goes to row i / 5 and column i % 5, so tag 37 lands in row 7, column 2.
                stackPanel.SetValue(Grid.RowProperty, i / InputTagsInRow);
                stackPanel.SetValue(Grid.ColumnProperty, i % InputTagsInRow);
                grid.Children.Add(stackPanel);

                TextBlock tagIndex = new TextBlock();
                tagIndex.Text = i.ToString() + ": ";
                tagIndex.Width = 30;
                tagIndex.TextAlignment = TextAlignment.Right;
                stackPanel.Children.Add(tagIndex);

                DataItem dataItem;

                // Double and Uint cells show "n/a" until the first Value arrives. Bool cells use a
                // BinaryButton that cannot be clicked and starts as Unknown.
                switch (tagType)
                {
                    case TagType.Double:
                        {
                            dataItem = new DoubleDataItem();
                            AddDataItem(dataItem, dataSource, template, i);

                            TextBlock value = new TextBlock();
                            value.Text = "n/a";
                            value.TextAlignment = TextAlignment.Right;
                            AddValueDataBinding(value, dataItem, BindingMode.OneWay, TextBlock.TextProperty);
                            stackPanel.Children.Add(value);
                        }
                        break;
                    case TagType.Bool:
                        {
                            dataItem = new BoolDataItem();
                            AddDataItem(dataItem, dataSource, template, i);

                            BinaryButton value = new BinaryButton();
                            value.State = ButtonState.Unknown;
                            value.IsClickable = false;

                            AddValueDataBinding(value, dataItem, BindingMode.OneWay, BinaryButton.StateProperty);
                            stackPanel.Children.Add(value);
                        }
                        break;
                    case TagType.Uint:
                        {
                            dataItem = new UIntDataItem();
                            AddDataItem(dataItem, dataSource, template, i);

                            TextBlock value = new TextBlock();
                            value.Text = "n/a";
                            value.TextAlignment = TextAlignment.Right;
                            AddValueDataBinding(value, dataItem, BindingMode.OneWay, TextBlock.TextProperty);
                            stackPanel.Children.Add(value);
                        }
                        break;
                    default:
                        // An unknown tag type leaves only the label in the cell and adds no
                        // Wireframe.
                        continue;
                }

                // The Wireframe goes in the same cell as the stack panel. Because it is added
                // later, it is drawn on top of the stack panel.
                Wireframe yellowWireframe = new Wireframe();
                yellowWireframe.SetValue(Grid.RowProperty, i / InputTagsInRow);
                yellowWireframe.SetValue(Grid.ColumnProperty, i % InputTagsInRow);
                grid.Children.Add(yellowWireframe);

                Binding wireframeStatusBinding = new Binding();
                wireframeStatusBinding.Source = dataItem;
                wireframeStatusBinding.Path = new PropertyPath("Status");
                yellowWireframe.SetBinding(Wireframe.StatusProperty, wireframeStatusBinding);
            }
        }

        /// <summary>
        /// Builds one row of five editable cells bound TwoWay, for tag indices triggerTag through
        /// triggerTag + 4. Edits in the controls are written back to the data items.
        /// </summary>
        private void PopulateOutputGrid(Grid grid, TagType tagType, string dataSource, string template)
        {
            // Random.Next() is never negative, so the start index is 0–9; for example, 7 gives
            // tags 7–11. Each output grid draws its own start index.
            int triggerTag = _rnd.Next() % 10;

            int rows = 1;

            // Fill rows
            grid.RowDefinitions.Clear();
            for (int i = 0; i < rows; i++)
            {
                // With only one row, the star value does not matter; the single row takes all the
                // height.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(InputTagCount / rows, GridUnitType.Star) });
            }

            // Fill columns
            grid.ColumnDefinitions.Clear();
            for (int i = 0; i < OutputTagsInRow; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
            }

            for (int i = 0; i < OutputTagCount; i++)
            {
                StackPanel stackPanel = new StackPanel() { Orientation = Orientation.Horizontal };
                stackPanel.SetValue(Grid.RowProperty, i / OutputTagsInRow);
                stackPanel.SetValue(Grid.ColumnProperty, i % OutputTagsInRow);
                grid.Children.Add(stackPanel);

                TextBlock tagIndex = new TextBlock();
                // The label shows the actual tag index, not the cell's position.
                tagIndex.Text = (triggerTag + i).ToString() + ": ";
                tagIndex.Width = 30;
                tagIndex.TextAlignment = TextAlignment.Right;
                tagIndex.VerticalAlignment = VerticalAlignment.Center;
                stackPanel.Children.Add(tagIndex);

                DataItem dataItem;

                switch (tagType)
                {
                    case TagType.Double:
                        {
                            dataItem = new DoubleDataItem();
                            AddDataItem(dataItem, dataSource, template, triggerTag + i);

                            TextBox value = new TextBox();
                            // Output boxes start at "0" until the first Value arrives from the
                            // data item.
                            value.Text = "0";
                            value.TextAlignment = TextAlignment.Right;
                            value.Padding = new Thickness(0);
                            AddValueDataBinding(value, dataItem, BindingMode.TwoWay, TextBox.TextProperty);
                            stackPanel.Children.Add(value);
                        }
                        break;
                    case TagType.Bool:
                        {
                            dataItem = new BoolDataItem();
                            AddDataItem(dataItem, dataSource, template, triggerTag + i);

                            BinaryButton value = new BinaryButton();
                            value.State = ButtonState.Unknown;
                            // Unlike the input buttons, these buttons can be clicked, so the user
                            // can change the value; the TwoWay binding carries that change back to
                            // the data item.
                            value.IsClickable = true;

                            AddValueDataBinding(value, dataItem, BindingMode.TwoWay, BinaryButton.StateProperty);
                            stackPanel.Children.Add(value);
                        }
                        break;
                    case TagType.Uint:
                        {
                            dataItem = new UIntDataItem();
                            AddDataItem(dataItem, dataSource, template, triggerTag + i);

                            TextBox value = new TextBox();
                            value.Text = "0";
                            value.TextAlignment = TextAlignment.Right;
                            value.Padding = new Thickness(0);
                            AddValueDataBinding(value, dataItem, BindingMode.TwoWay, TextBox.TextProperty);
                            stackPanel.Children.Add(value);
                        }
                        break;
                    default:
                        continue;
                }

                Wireframe yellowWireframe = new Wireframe();
                yellowWireframe.SetValue(Grid.RowProperty, i / OutputTagsInRow);
                yellowWireframe.SetValue(Grid.ColumnProperty, i % OutputTagsInRow);
                grid.Children.Add(yellowWireframe);

                Binding wireframeStatusBinding = new Binding();
                wireframeStatusBinding.Source = dataItem;
                wireframeStatusBinding.Path = new PropertyPath("Status");
                yellowWireframe.SetBinding(Wireframe.StatusProperty, wireframeStatusBinding);
            }
        }

        /// <summary>
        /// Gives the item a fresh GUID id, its data source, its template name and a "tagIndex=N;"
        /// parameter string, for example "tagIndex=7;". It then stores the item in the page
        /// Resources under that id and registers it with the manager.
        /// </summary>
        private void AddDataItem(DataItem di, string dataSource, string template, int tagIdx)
        {
            di.Id = Guid.NewGuid().ToString();
            di.DataSource = dataSource;
            di.TemplateName = template;
            di.Parameters = String.Format("tagIndex={0};", tagIdx);

            // Resources.Add rejects duplicate keys; a new GUID for each item keeps the keys
            // distinct.
            Resources.Add(di.Id, di);

            (Resources["DataManager"] as LiveDataManager).AddDataItem(di);
        }

        /// <summary>
        /// Binds the control's dependency property to the item's Value using the given mode.
        /// </summary>
        private void AddValueDataBinding(FrameworkElement c, DataItem di, BindingMode bindingMode, DependencyProperty dp)
        {
            Binding binaryButtonStateBinding = new Binding();
            binaryButtonStateBinding.Source = di;
            binaryButtonStateBinding.Path = new PropertyPath("Value");
            binaryButtonStateBinding.Mode = bindingMode;

            // Use converter for binary data items
            if (c is BinaryButton)
            {
                // The BinaryToButtonStateConverter resource maps a bool Value to a ButtonState
                // and, for TwoWay bindings, maps it back; other controls bind without a converter.
                binaryButtonStateBinding.Converter = Resources["BinaryToButtonStateConverter"] as BinaryToButtonStateConverter;
            }
            
            c.SetBinding(dp, binaryButtonStateBinding);
        }
    }
}
