using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Windows.Threading;
using MisaLio.Client.Data;
using MisaLio.Client.Data.HistoryReaderSoapWebService;
using MisaLio.Common.Dto.History;

namespace MisaLio.Client.Trend
{
    [DesignTimeVisible(false)]
    public class HistoricalPenPanel : UserControl, IPenEditor
    {
        #region Public Constants

        /// <summary>
        /// WCF Operation Timeout
        /// </summary>
        private const int proxyTimeout = 30; // seconds

        #endregion // Public Constants
        #region Private Data

        private ServiceSoapClient proxy;

        private Dispatcher dispatcher;

        #endregion // Private Data
        #region Constructors/Destructors

        public HistoricalPenPanel()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(HistoricalPenPanel_Loaded);
            this._quickFilterBox.QuickFilterChanged += new QuickFilterBox.OnQuickFilterChanged(UpdateQuickFilter);
        }

        #endregion // Constructors/Destructors
        #region Data Service Event Hanlders

        /// <summary>
        /// Set up a reference to the proxy of the history reader service,
        /// unless there is no root visual or the designer is running.
        /// </summary>
        private void HistoricalPenPanel_Loaded()
        {
            DependencyObject root = Application.Current.RootVisual;
            if (root == null || DesignerProperties.GetIsInDesignMode(Application.Current.RootVisual))
            {
                // No proxy at design time.
                this.proxy = null;
                return;
            }

            if (this.proxy == null)
            {
                try
                {
                    this.proxy = new ServiceSoapClient(
                                Strings.strMisaLioHistoryReaderWebServiceEndpoint);
                    this.proxy.InnerChannel.OperationTimeout =
                        TimeSpan.FromSeconds(proxyTimeout);
                    this.proxy.GetDataPointTopologyCompleted += new EventHandler<GetDataPointTopologyCompletedEventArgs>(proxy_GetDataPointTopologyCompleted);
                }
                catch (Exception excep)
                {
                    // this can fail  in designer context
                    this.dispatcher.BeginInvoke(delegate {
                        this.PopulatePenTree(null, Strings.strUnableToConnectToWebService + excep.Message);
                    });
                }
            }
        }

        /// <summary>
        /// Cache the dispatcher and request a list of all data point
        /// definitions from the Historical Data Service.
        /// </summary>
        /// <param name="sender">The initiator of the loaded event.</param>
        /// <param name="e">The routed event arguments.</param>
        void HistoricalPenPanel_Loaded(object sender, RoutedEventArgs e)
        {
            this.dispatcher = Parent.Dispatcher;
            HistoricalPenPanel_Loaded();
            if (this.proxy != null)
            {
                try
                {
                    this.proxy.GetDataPointTopologyAsync();
                }
                catch (Exception excep)
                {
                    this.dispatcher.BeginInvoke(delegate
                    {
                        this.PopulatePenTree(null, Strings.strUnknownWebServiceException + excep.Message);
                    });
                }
            }
        }

        /// <summary>
        /// Event handler for the Get Data Point Toplogy method of the proxy.
        /// </summary>
        /// <param name="sender">The originator of the event</param>
        /// <param name="e">The Get Data Point arguments.</param>
        void proxy_GetDataPointTopologyCompleted(object sender, GetDataPointTopologyCompletedEventArgs e)
        {
            string message = string.Empty;
            AreaDefinitionItemList areaDefinitionItemList = null;
            if (e == null || e.Error != null)
            {
                message = e.Error != null ? e.Error.Message : Strings.strUnknownOrMissingParameter;
            }
            else
            {
                areaDefinitionItemList = new AreaDefinitionItemList();
                if (e.Result == 0)
                {
                    if (e.definitionBytes != null)
                    {
                        areaDefinitionItemList.Deserialize(e.definitionBytes);
                    }
                    else
                    {
                        message = Strings.strFailedToReadDefinitions;
                    }
                }
                else
                {
                    message = string.Format(Strings.strDataPointTopologyError, LocalizedStrings.HistoryReaderStatusToString(e.Result));
                }
            }
            this.dispatcher.BeginInvoke(delegate {
                this.PopulatePenTree(areaDefinitionItemList, message);
            });
        }

        #endregion // Data Service Event Hanlders
        #region Class Helpers

        /// <summary>
        /// Populate the Data Point topology tree.
        /// </summary>
        private void PopulatePenTree(AreaDefinitionItemList dataPointTopology, string message)
        {
            TextBlock messageBlock = this.LoadingMessage;
            messageBlock.Text = message;

            if (string.IsNullOrEmpty(message))
            {
                messageBlock.Visibility = Visibility.Collapsed;
            }
            else
            {
                messageBlock.Visibility = Visibility.Visible;
            }

            // Clear out existing tree contents.
            DataPointHierarchyItemCollection penCollection = (DataPointHierarchyItemCollection)
                this.Resources["PenCollection"];
            penCollection.Clear();

            if (dataPointTopology != null)
            {
                // Populate tree with copy we received, which is an
                // event arg intending for single thread access(ownership).
                foreach (AreaDefinitionItem item in dataPointTopology)
                {
                    penCollection.Add(new DataPointHierarchyItem(item));
                }
            }
        }

        /// <summary>
        /// Select the data point hierarchy item 'denoted' by the given 
        /// data point id.
        /// </summary>
        private void SelectDataPoint(Guid dataPointId)
        {
            // Locate data point in pen collection.
            DataPointHierarchyItemCollection penCollection = (DataPointHierarchyItemCollection)
                this.Resources["PenCollection"];

            List<DataPointHierarchyItem> path = new List<DataPointHierarchyItem>();
            if (FindDataPoint(dataPointId, path, penCollection))
            {
                TreeViewItem parentItem = null;

                // Traverse list of data point hierarchy items to open all necessary tree items
                // and select the data point.
                foreach (DataPointHierarchyItem item in path)
                {
                    TreeViewItem treeViewItem;
                    if (parentItem == null)
                    {
                        treeViewItem =
                            this._treeView.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                    }
                    else
                    {
                        treeViewItem =
                            parentItem.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                    }

                    // If visible though not in container, thats weird!
                    if (treeViewItem == null)
                    {
                        break;
                    }

                    // Expand parent, to avoid caching issues.
                    treeViewItem.IsExpanded = true;
                    parentItem = treeViewItem;

                    // Ensure UI widget is updated by tree containment.
                    this._treeView.UpdateLayout();

                    if (item.IsDataPoint)
                    {
                        treeViewItem.IsSelected = true;
                    }
                }

                // Ensure UI widget is updated by tree selection.
                this._treeView.UpdateLayout();
            }
        }

        private bool FindDataPoint(Guid dataPointId, List<DataPointHierarchyItem> path,
            DataPointHierarchyItemCollection parentItems)
        {
            foreach (DataPointHierarchyItem item in parentItems)
            {
                bool isDP = item.IsDataPoint;
                if (isDP)
                {
                    bool isMatched = dataPointId == item.Id;
                    if (isMatched)
                    {
                        path.Add(item);
                        return true;
                    }
                    continue;
                }
                else
                {
                    path.Add(item);
                }
                if (FindDataPoint(dataPointId, path, item.Items))
                {
                    return true;
                }
                else
                {
                    path.RemoveAt(path.Count - 1);
                }
            }
            return false;
        }

        /// <summary>
        /// Process Selected Item change in the data point topology tree.
        /// </summary>
        /// <param name="sender">The initiator of the selectioned changed.</param>
        /// <param name="e">The routed property changed event arguments.</param>
        private void _treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            HistoricalPen historicalPen = this.DataContext as HistoricalPen;
            DataPointHierarchyItem item = e.NewValue as DataPointHierarchyItem;
            if (item == null || historicalPen == null)
            {
                return;
            }
            if (item.IsDataPoint)
            {
                historicalPen.Id = item.Id.ToString();
                historicalPen.Description = item.Title;
                SelectMessage.Text = string.Empty;
                SelectMessage.Visibility = Visibility.Collapsed;
            }
            else
            {
                SelectMessage.Text = Strings.strSelectDataPointDefinition;
                SelectMessage.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Updates QuickFilter properties.
        /// </summary>
        private void UpdateQuickFilter(string quickFilter)
        {
            foreach (var item in this._treeView.Items)
            {
                DataPointHierarchyItem rootItem = (DataPointHierarchyItem)item;
                var treeItem = this._treeView.ItemContainerGenerator.ContainerFromItem(rootItem) as TreeViewItem;
                UpdateQuickFilter(rootItem, treeItem, quickFilter);
            }
        }

        private bool UpdateQuickFilter(DataPointHierarchyItem item, TreeViewItem treeItem, string quickFilter)
        {
            bool childFound = false;
            treeItem.IsExpanded = true;
            treeItem.UpdateLayout();
            if (item.Items != null)
            {
                foreach (var childItem in item.Items)
                {
                    TreeViewItem treeChild = treeItem.ItemContainerGenerator.ContainerFromItem(childItem) as TreeViewItem;
                    if (UpdateQuickFilter(childItem, treeChild, quickFilter))
                    {
                        childFound = true;
                    }
                }
            }

            if (String.IsNullOrEmpty(quickFilter))
            {
                treeItem.Visibility = Visibility.Visible;
                treeItem.IsExpanded = false;
                return true;
            }

            treeItem.IsExpanded = childFound;

            if (!childFound)
            {
                childFound = item.Title.IndexOf(quickFilter, StringComparison.InvariantCultureIgnoreCase) != -1;
            }
            treeItem.Visibility = childFound ? Visibility.Visible : Visibility.Collapsed;

            return childFound;
        }

        #endregion // Class Helpers
        #region IPenEditor Interface

        /// <summary>
        /// Configures the panel to display the given pen.
        /// </summary>
        /// <param name="pen">A copy we can mutate.</param>
        public Pen SetDataContext(Pen pen)
        {
            // Type specific handling.
            HistoricalPen ourPen = pen as HistoricalPen;
            if (ourPen == null)
            {
                this.DataContext = null;
                this.Visibility = Visibility.Collapsed;
                return null;
            }

            // Make deep copy used in panel configration.
            HistoricalPen penCopy = new HistoricalPen(ourPen);

            // Initialize message display state.
            SelectMessage.Text = string.Empty;
            SelectMessage.Visibility = Visibility.Collapsed;

            // Update view/model binding.
            this.DataContext = penCopy;
            this.Visibility = Visibility.Visible;

            // If a pen is already constructed & selected, find the 
            // corresponding data point toplogy entry to show tree state.
            if (ourPen.Id != null)
            {
                this.SelectDataPoint(new Guid(ourPen.Id));
            }
            return penCopy;
        }

        /// <summary>
        /// Applies a modified pen to an existing pen.
        /// </summary>
        /// <param name="oldPen">Replacement recipient.</param>
        /// <param name="modifiedPen">Replacement contents.</param>
        /// <param name="existingPens">All existing pens for exlusions.</param>
        public bool Apply(Pen oldPen, Pen modifiedPen, PenCollection existingPens)
        {
            if (modifiedPen.Id == null)
            {
                SelectMessage.Text = Strings.strSelectDataPointDefinition;
                SelectMessage.Visibility = Visibility.Visible;
                return false;
            }
            foreach (Pen pen in existingPens)
            {
                if (pen is HistoricalPen)
                {
                    HistoricalPen historicalPen = pen as HistoricalPen;
                    if (historicalPen != oldPen &&
                        historicalPen.Id != null &&
                        historicalPen.Id.ToUpper().Equals(modifiedPen.Id.ToUpper()))
                    {
                        SelectMessage.Text = Strings.strDataPointAlreadyUsed;
                        SelectMessage.Visibility = Visibility.Visible;
                        return false;
                    }
                }
            }
            oldPen.Id = modifiedPen.Id;
            (oldPen as HistoricalPen).Description = modifiedPen.Description;
            return true;
        }

        #endregion // IPenEditor Interface
        #region Autogenerated Code

        /// <summary>
        /// The QuickFilter search privider
        /// </summary>
        internal QuickFilterBox _quickFilterBox;

        /// <summary>
        /// The TreeView containing the hierarchical list of area definition items
        /// </summary>
        internal TreeView _treeView;

        /// <summary>
        /// The text block to display loading pen panel errors.
        /// </summary>
        internal TextBlock LoadingMessage;

        /// <summary>
        /// The text block to display pendpoint selection errors.
        /// </summary>
        internal TextBlock SelectMessage;

        private bool _contentLoaded;

        [DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("/MisaLio.Client.Trend;component/HistoricalPenPanel.xaml", UriKind.Relative));
            this._quickFilterBox = (QuickFilterBox)this.FindName("_quickFilterBox");
            this._treeView = (TreeView)this.FindName("_treeView");
            this.LoadingMessage = (TextBlock)this.FindName("LoadingMessage");
            this.SelectMessage = (TextBlock)this.FindName("SelectMessage");
        }

        #endregion // Autogenerated Code
    }

    /// <summary>
    /// Provide link from one pen to another, decoupling data binding issues
    /// in Designer dragging.
    /// </summary>
    [DesignTimeVisible(false)]
    public class PenLegendReference
    {
        #region Public Semantic Methods

        /// <summary>
        /// Gets/sets pen reference.
        /// </summary>
        public Pen Pen
        {
            get; set;
        }

        public PenLegendReference(Pen pen)
        {
            this.Pen = pen;
        }

        #endregion // Public Semantic Methods
    }
}
