/*
 * Lets the user pick alarm groups from a tree of alarm areas loaded from a SOAP web service, and
 * reports the chosen group IDs through an event. When the panel is loaded it creates the SOAP
 * client once and starts an asynchronous topology request. The completion handler deserializes the
 * returned bytes and posts, through the captured dispatcher, a rebuild of the tree collection kept
 * in the control's resources. Show marks groups selected from a serialized ID list and reveals the
 * panel together with a "ModalFog" border in the parent Grid. OK collects the selected IDs, raises
 * SubscriptionUpdated and hides the panel, while Cancel only hides it. The quick-filter box drives
 * a recursive pass that expands or collapses tree containers according to whether their titles
 * match.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MisaLio.Common;
using MisaLio.Common.Dto.Alarm;
using MisaLio.Client.Alarm.AlarmSoapWebService;

namespace MisaLio.Client.Alarm
{
    /// <summary>
    /// Carries the alarm group IDs selected when OK is pressed to SubscriptionUpdated subscribers;
    /// the list may be empty.
    /// </summary>
    public class SubscriptionUpdatedEventArgs: EventArgs
    {
        SerializableGuidList alarmGroupIds;

        public SerializableGuidList AlarmGroupIds
        {
            get { return alarmGroupIds; }
            set { alarmGroupIds = value; }
        }
    }

    public class SubscriptionPanel : UserControl
    {
        /// <summary>
        /// Raised only from OnOk, and only when at least one handler is attached.
        /// </summary>
        public event SubscriptionUpdatedHandler SubscriptionUpdated;

        /// <summary>
        /// Endpoint configuration name passed to the ServiceSoapClient constructor.
        /// </summary>
        const string _serviceClientNameFromEndpoint = "alarmWebService";
        /// <summary>
        /// Becomes the OperationTimeout of the client's inner channel, so each call may take up to
        /// 30 seconds.
        /// </summary>
        const int _operationTimeoutSec = 30;
        private bool _contentLoaded;
        private ServiceSoapClient _alarmSoapClient = null;
        /// <summary>
        /// Captured in the Loaded handler so the topology completion can be marshalled back before
        /// UI elements are touched.
        /// </summary>
        private System.Windows.Threading.Dispatcher _dispatcher;

        internal System.Windows.Controls.Border _controlRootBorder;
        internal QuickFilterBox _quickFilterBox;
        internal System.Windows.Controls.TreeView _treeView;
        internal System.Windows.Controls.TextBlock Message;
        internal System.Windows.Controls.Button _clearButton;
        internal System.Windows.Controls.Button _okButton;
        internal System.Windows.Controls.Button _cancelButton;

        /// <summary>
        /// Creates the client at most once. With no root visual, or in design mode, the client is
        /// left null so Loaded sends no request. If construction throws, the error is shown in
        /// Message with an empty tree and the client stays null.
        /// </summary>
        private void ClientConstructor()
        {
            if (Application.Current.RootVisual == null || System.ComponentModel.DesignerProperties.GetIsInDesignMode(Application.Current.RootVisual))
            {
                _alarmSoapClient = null;
                return;
            }
            if (_alarmSoapClient == null)
            {
                try
                {
                    _alarmSoapClient = new ServiceSoapClient(_serviceClientNameFromEndpoint);
                    _alarmSoapClient.InnerChannel.OperationTimeout = new TimeSpan(0, 0, _operationTimeoutSec);
                    // Subscribed only here, and this runs only while the field is still null, so
                    // the handler is attached once.
                    _alarmSoapClient.GetAlarmTopologyCompleted += new EventHandler<GetAlarmTopologyCompletedEventArgs>(ClientGetAlarmTopologyCompleted);
                }
                catch (Exception exc)
                {
                    ShowAlarmHierarchy(null, Strings.strAlarmSoapWebServiceLicenseProblem + exc.Message);
                }
            }
        }

        public SubscriptionPanel()
        {
            // Must run first because it assigns _quickFilterBox, which is used two lines later.
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(SubscriptionPanel_Loaded);
            _quickFilterBox.QuickFilterChanged += new  QuickFilterBox.OnQuickFilterChanged(QuickFilterMatch);
            _quickFilterBox.Title = Strings.strQuickSearch;
        }

        /// <summary>
        /// alarmGroupIds is a serialized SerializableGuidList. Groups listed in it are selected and
        /// every other group is deselected. The parent must be a Grid holding an element named
        /// "ModalFog".
        /// </summary>
        public void Show(string alarmGroupIds)
        {
            SerializableGuidList groupIds = new SerializableGuidList();
            groupIds.Deserialize(alarmGroupIds);
            AlarmHierarchyItemCollection topology = this.Resources[AlarmHierarchyItemCollection.THIS_NAME] as AlarmHierarchyItemCollection;
            foreach (AlarmHierarchyItem topologyItem in topology) {
                SearchForAlarmGroup(topologyItem, groupIds);
            }
            Border modalFog = (this.Parent as Grid).FindName("ModalFog") as Border;
            modalFog.Visibility = Visibility.Visible;
            // Show this control.
            this.Visibility = Visibility.Visible;
        }

        private void Hide()
        {
            // Hide this control.
            Border modalFog = (this.Parent as Grid).FindName("ModalFog") as Border;
            modalFog.Visibility = Visibility.Collapsed;
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only nodes flagged IsAlarmGroup get IsSelected set, and their children are never
        /// visited. Example: with ids {A} and groups A and B under one area, A ends up selected and
        /// B deselected.
        /// </summary>
        private void SearchForAlarmGroup(AlarmHierarchyItem item, SerializableGuidList ids)
        {
            if (item.IsAlarmGroup)
            {
                item.IsSelected = ids.Contains(item.Id);
            }
            else
            {
                foreach (AlarmHierarchyItem subItem in item.Items)
                {
                    SearchForAlarmGroup(subItem, ids);
                }
            }
        }

        /// <summary>
        /// Changes selection only; nothing is reported unless OK is pressed afterwards.
        /// </summary>
        private void OnClearAll(object sender, RoutedEventArgs e)
        {
            AlarmHierarchyItemCollection topology = this.Resources[AlarmHierarchyItemCollection.THIS_NAME] as AlarmHierarchyItemCollection;
            // Deselect all alarm groups by matching them against an empty list.
            SerializableGuidList alarmGroupIds = new SerializableGuidList();
            foreach (AlarmHierarchyItem topologyItem in topology)
            {
                SearchForAlarmGroup(topologyItem, alarmGroupIds);
            }
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            AlarmHierarchyItemCollection topology = this.Resources[AlarmHierarchyItemCollection.THIS_NAME] as AlarmHierarchyItemCollection;
            // Get a list of all alarm hierarchy items to be updated.
            SerializableGuidList alarmGroupIds = new SerializableGuidList();
            foreach (AlarmHierarchyItem topologyItem in topology)
            {
                GetAlarmGroups(topologyItem, alarmGroupIds);
            }
            // Pass this update to the caller.
            if (SubscriptionUpdated != null)
            {
                SubscriptionUpdatedEventArgs subscriptionUpdatedEventArgs = new SubscriptionUpdatedEventArgs();
                subscriptionUpdatedEventArgs.AlarmGroupIds = alarmGroupIds;
                SubscriptionUpdated(this, subscriptionUpdatedEventArgs);
            }
            Hide();
        }

        /// <summary>
        /// Walks non-group nodes and appends the Id of each selected alarm group. An Id already in
        /// the list is skipped, so a group reached twice is reported once.
        /// </summary>
        private void GetAlarmGroups(AlarmHierarchyItem item, SerializableGuidList ids)
        {
            if (item.IsAlarmGroup)
            {
                if (item.IsSelected && !ids.Contains(item.Id))
                    ids.Add(item.Id);
            }
            else
            {
                foreach (AlarmHierarchyItem subItem in item.Items)
                {
                    GetAlarmGroups(subItem, ids);
                }
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void SubscriptionPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Must be set before the request starts, because the completion handler posts through
            // it.
            _dispatcher = this.Parent.Dispatcher;
            ClientConstructor();
            if (_alarmSoapClient == null)
                return;
            try {
                // The result arrives in ClientGetAlarmTopologyCompleted. An exception thrown here
                // is shown as text with an empty tree.
                _alarmSoapClient.GetAlarmTopologyAsync();
            } catch (Exception exc) {
                ShowAlarmHierarchy(null, Strings.strCannotGetAlarmTopology + ": " + exc.ToString());
            }
        }

        /// <summary>
        /// Picks one outcome in order: transport error, nonzero service status (turned into text by
        /// MuxStatusToString), deserialization of topologyBytes, or no bytes at all. The UI update
        /// is then posted through the dispatcher instead of running on the calling thread.
        /// </summary>
        private void ClientGetAlarmTopologyCompleted(object sender, GetAlarmTopologyCompletedEventArgs e)
        {
            string errorMessage = null;
            AreaDefinitionItemList topologyItemList = null;
            if (e == null || e.Error != null) {
                errorMessage = (e.Error != null) ? e.Error.Message : Strings.strZeroGroupsConfigured;
            } else if (e.Result != 0) {
                errorMessage = Strings.strCannotGetAlarmTopology + ": " + LocalizedStrings.MuxStatusToString(e.Result);
            } else if (e.topologyBytes != null) {
                try
                {
                    topologyItemList = new AreaDefinitionItemList();
                    topologyItemList.Deserialize(e.topologyBytes);
                    // The empty list is still passed on, so the tree is cleared and the
                    // zero-groups message appears.
                    if (topologyItemList.Count == 0)
                    {
                        errorMessage = Strings.strZeroGroupsConfigured;
                    }
                }
                catch (Exception exc)
                {
                    errorMessage = Strings.strCannotGetAlarmPriorityConfiguration + ": " + exc.ToString();
                }
            } else {
                errorMessage = Strings.strZeroGroupsConfigured;
            }
            _dispatcher.BeginInvoke(delegate { this.ShowAlarmHierarchy(topologyItemList, errorMessage); });
        }

        /// <summary>
        /// A non-empty message replaces Message's text, and an empty one collapses Message. The
        /// tree collection is cleared and rebuilt with one root item per area.
        /// </summary>
        private void ShowAlarmHierarchy(AreaDefinitionItemList topologyItemList, string message)
        {
            if (!String.IsNullOrEmpty(message)) {
                Message.Text = message;
            } else {
                Message.Visibility = Visibility.Collapsed;
            }
            AlarmHierarchyItemCollection topology = this.Resources[AlarmHierarchyItemCollection.THIS_NAME] as AlarmHierarchyItemCollection;
            // A single dictionary is handed to every root item built during this rebuild.
            Dictionary<Guid, AlarmHierarchyItem> alarmGroups = new Dictionary<Guid, AlarmHierarchyItem>();
            topology.Clear();
            if (topologyItemList != null)
            {
                foreach (AreaDefinitionItem area in topologyItemList)
                {
                    topology.Add(new AlarmHierarchyItem(area, alarmGroups));
                }
            }
        }

        /// <summary>
        /// Runs on every filter change, starting from the container of each root item.
        /// </summary>
        private void QuickFilterMatch(string query)
        {
            // Sequentially through all alarm groups for a match.
            foreach (AlarmHierarchyItem item in _treeView.Items) {
                TreeViewItem tvi = _treeView.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                ProgressiveFilter(item, tvi, query);
            }
        }

        /// <summary>
        /// Post-order recursion: children are filtered first, and a node stays visible if its own
        /// title contains the query (invariant culture, case-insensitive) or if any descendant
        /// matched. The node is expanded and laid out before its children are looked up, because
        /// containers for collapsed nodes may not exist yet. Example: with query "pump", area
        /// "North" containing group "Pump 2" leaves "Pump 2" visible and "North" expanded and
        /// visible, even though "North" itself does not match.
        /// </summary>
        private bool ProgressiveFilter(AlarmHierarchyItem hierarchyItem, TreeViewItem treeViewItem, string query)
        {
            bool anySubItemMatches = false;
            treeViewItem.IsExpanded = true;
            treeViewItem.UpdateLayout();
            foreach (AlarmHierarchyItem subHierarchyItem in hierarchyItem.Items) {
                TreeViewItem subTreeViewItem = treeViewItem.ItemContainerGenerator.ContainerFromItem(subHierarchyItem) as TreeViewItem;
                if (ProgressiveFilter(subHierarchyItem, subTreeViewItem, query)) {
                    anySubItemMatches = true;
                }
            }
            // An empty query resets each node to visible and collapsed and counts it as a match.
            if (string.IsNullOrEmpty(query)) {
                treeViewItem.Visibility = Visibility.Visible;
                treeViewItem.IsExpanded = false;
                return true;
            } 
            treeViewItem.IsExpanded = anySubItemMatches;
            if (anySubItemMatches) {
                // Don't bother checking the current node for a match if any subnode has a match already.
            } else {
                // A node that matches only on its own title stays collapsed, since expansion shows
                // only descendant matches.
                anySubItemMatches = (hierarchyItem.Title.IndexOf(query, StringComparison.InvariantCultureIgnoreCase) != -1);
            }
            treeViewItem.Visibility = anySubItemMatches ? Visibility.Visible : Visibility.Collapsed;
            return anySubItemMatches;
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/MisaLio.Client.Alarm;component/SubscriptionPanel.xaml", System.UriKind.Relative));
            this._controlRootBorder = ((System.Windows.Controls.Border)(this.FindName("_controlRootBorder")));
            this._quickFilterBox = ((MisaLio.Client.Alarm.QuickFilterBox)(this.FindName("_quickFilterBox")));
            this._treeView = ((System.Windows.Controls.TreeView)(this.FindName("_treeView")));
            this.Message = ((System.Windows.Controls.TextBlock)(this.FindName("Message")));
            this._clearButton = ((System.Windows.Controls.Button)(this.FindName("_clearButton")));
            this._okButton = ((System.Windows.Controls.Button)(this.FindName("_okButton")));
            this._cancelButton = ((System.Windows.Controls.Button)(this.FindName("_cancelButton")));
        }
    }
}
