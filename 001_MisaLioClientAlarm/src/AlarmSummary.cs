/*
 * Shows a live alarm list that a 250 ms DispatcherTimer keeps in step with a SOAP alarm service
 * through a state machine: fetch priority levels, build the shared priority map, fetch definitions
 * for the subscribed groups, then poll for updates with a checkpoint and merge them. Async service
 * callbacks only store results and move the state holder, and the next tick does the work. Merged
 * items live in a per-alarm, per-threshold dictionary, and a filtered ObservableCollection wrapped
 * in a PagedCollectionView feeds the grid. Filters, view settings and subscriptions persist
 * through ConfigFileManager, while shelving, acking and menus act on the grid's items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.ServiceModel;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using MisaLio.Common;
using System.ComponentModel;
using MisaLio.Common.Dto.Alarm;
using MisaLio.Client.Alarm.AlarmSoapWebService;
using System.Windows.Data;
using MisaLio.Client.Navigation;
using MisaLio.Client.FileIO;
using System.IO;

namespace MisaLio.Client.Alarm
{
	public partial class AlarmSummary : UserControl
	{
		/// <summary>
		/// Every event of this control passes the control itself as sender plus a typed argument
		/// object.
		/// </summary>
		public delegate void AlarmSummaryUpdatedHandler(AlarmSummary sender, AlarmSummaryUpdatedEventArgs ea);
		public delegate void AlarmSummaryErrorHandler(AlarmSummary sender, AlarmSummaryErrorEventArgs ea);
	    public delegate void AlarmSummaryDataReceivedHandler(AlarmSummary sender, AlarmSummaryDataReceivedEventArgs ea);
	    public delegate void AlarmSummarySuccessfulOperationHandler(AlarmSummary sender, AlarmSummarySuccessfulOperationEventArgs ea);

        /// <summary>
        /// Occurs have any several error when send request to server.
        /// </summary>
        public event AlarmSummaryErrorHandler ErrorOccurred;

        /// <summary>
        /// Occurs when new update from Alarm data provider is received.
        /// </summary>
	    public event AlarmSummaryDataReceivedHandler DataReceived;

        /// <summary>
        /// Occurs when summary data has been updated.
        /// </summary>
	    public event AlarmSummaryUpdatedHandler Updated;

        /// <summary>
        /// Occurs when performed operation is successful.
        /// </summary>
	    public event AlarmSummarySuccessfulOperationHandler SuccessfullOperation;
        
	    /// <summary>
	    /// Name of the endpoint configuration passed to the generated ServiceSoapClient in Start;
	    /// the address comes from that configuration unless Start is given one.
	    /// </summary>
	    private const String ALARM_WEB_SERVICE_CONFIGURATION_ID = "alarmWebService";
		/// <summary>
		/// Applied as the client channel's OperationTimeout in Start, so a service call that hangs
		/// fails after 30 seconds.
		/// </summary>
		private const int ALARM_WEB_SERVICE_TIMEOUT_IN_S = 30;
	    private const String ALARM_CLIENT_CONFIGURATION_FOLDER = "MisaLioAlarm";
        /// <summary>
        /// The filter and view files sit directly in the control's configuration folder, while Cfg
        /// names the subfolder that holds saved subscription files.
        /// </summary>
        private const String ALARM_FILTERS_CONFIGURATION_FILENAME = "FiltersConfig.dat";
        private const String VIEW_CONFIGURATION_FILENAME = "ViewConfig.dat";
        private const String ALARM_ENTRY_CONFIGURATION_FILENAME = "Cfg";

        /// <summary>
        /// Bit flags combined in an item's State, for example 3 for active and acked or 5 for
        /// active and faulted; DELAYED marks an activation whose Delay has not yet elapsed.
        /// </summary>
        private const int ALARM_STATE_ACTIVE = 1;
        private const int ALARM_STATE_ACKED = 2;
        private const int ALARM_STATE_FAULTED = 4;
        private const int ALARM_STATE_DELAYED = 8;
		
		/// <summary>
		/// Backs the string Id property and seeds the per-control configuration folder name, so two
		/// controls with the same Id share filters, view and subscription files.
		/// </summary>
		Guid Id_;
	    /// <summary>
	    /// Set once, under lock(this), by the first LayoutUpdated, so filters, view and layout are
	    /// loaded a single time.
	    /// </summary>
	    private bool initialized_ = false;
        /// <summary>
        /// Fires OnTimerTick every 250 ms once Start runs; each tick stops it while working and
        /// restarts it at the end.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Raw events of the latest GetUpdates response; the completion callback fills it and
        /// MergeData empties it, both under a lock on this list.
        /// </summary>
        private AlarmEventList eventCollection = new AlarmEventList();
        /// <summary>
        /// Priority levels from the service; the ApplyPriorityLevels tick turns them into the
        /// shared PriorityMap, and they are also handed to the filter dialog.
        /// </summary>
        private PriorityLevelItemList priorityEventCollection = new PriorityLevelItemList();
        /// <summary>
        /// Alarm definitions for the subscribed groups; each new item is given this list, and the
        /// shelving panel gets the same object.
        /// </summary>
        private GroupDefinitionItemList definitionCollection = new GroupDefinitionItemList();
	    /// <summary>
	    /// True from the moment an ack request is sent until its AckCompleted callback runs; while
	    /// it is set, ticks leave the ack button disabled.
	    /// </summary>
	    private bool isAckingInProgress_ = false;
        /// <summary>
        /// Backing field of isSortOnTheFly; when true, MergeData refreshes the grid view after
        /// every merge so sorting follows new data.
        /// </summary>
        private bool filterOnTheFly_ = false;
	    /// <summary>
	    /// Holds the polling state; OnTimerTick reads and sets it under a lock on the holder, and
	    /// service callbacks move it forward or back.
	    /// </summary>
	    private AlarmStateHolder stateManager = new AlarmStateHolder();

	    /// <summary>
	    /// Items that pass the current filter, shelving and quick filter, wrapped by the grid's
	    /// PagedCollectionView; FillSortListWithDefinitionDetails replaces it with a new instance.
	    /// </summary>
	    private ObservableCollection<AlarmSummaryItem> alarmList = new ObservableCollection<AlarmSummaryItem>();

		/// <summary>
		/// Every known item, keyed first by alarm id and then by threshold index, whether shown or
		/// not; alarmList holds the ones that pass the filters.
		/// </summary>
		private Dictionary<Guid /*Device Guid*/, Dictionary<int /*ThresoldIndex*/, AlarmSummaryItem>>
			guidToItemDictionary = new Dictionary<Guid, Dictionary<int, AlarmSummaryItem>>();
        /// <summary>
        /// Filter used by IsFilterSatisfied; null means no primary filter, so only shelving and the
        /// quick filter apply.
        /// </summary>
        private AlarmFilter currentAlarmFilter_ = null;
        /// <summary>
        /// Saved filters keyed by title, so titles are unique and saving a filter under an existing
        /// title replaces the stored one.
        /// </summary>
        private Dictionary<String, AlarmFilter> alarmFilters_ = new Dictionary<string, AlarmFilter>();
		/// <summary>
		/// Gets or sets currently used user name for acking alarms.
		/// </summary>
		public String UserName { get; set; }

		private AlarmSoapWebService.ServiceSoapClient client;
        /// <summary>
        /// Checkpoint from the last successful GetUpdates, sent with the next one; it is set to
        /// null on a transport error or a subscription change, so the next request carries none.
        /// </summary>
        private byte[] oldCheckPointBytes;
		/// <summary>
		/// Text from the quick filter box; while empty, every item that passes the primary filter
		/// and shelving is shown.
		/// </summary>
		private string quickFilterText_ = string.Empty;
	    /// <summary>
	    /// One set for both alarm ids and group ids: IsFilterSatisfied hides an item whose AlarmId
	    /// or GroupId is a key. Shelving code in this control stores 1 as the value.
	    /// </summary>
	    private Dictionary<Guid, int> shelveGuids_ = new Dictionary<Guid, int>();
        /// <summary>
        /// Dispatcher given to Start; callbacks post events through it, and while it is null those
        /// posted events are not raised.
        /// </summary>
        private Dispatcher dispatcher_;

		/// <summary>
		/// Gets or sets unique control identifier.
		/// </summary>
	    public string Id
	    {
            // Returns the Guid in its default hyphenated form; the setter needs a string the Guid
            // constructor can parse, or it throws.
            get { return Id_.ToString(); }
            set { Id_ = new Guid(value); }
	    }

        private bool isSortOnTheFly
        {
            get { return filterOnTheFly_; }

            // Turning it on refreshes the grid's view at once, so ItemsSource must already be a
            // PagedCollectionView; turning it off only stops the refresh after each merge.
            set { filterOnTheFly_ = value; if (filterOnTheFly_) { ((PagedCollectionView)_dataGrid.ItemsSource).Refresh(); } }
        }

        /// <summary>
        /// Serialized list of subscribed alarm group ids, sent with definition and update requests;
        /// while empty, the RequestDefinitions tick only logs a message and the state stays put.
        /// </summary>
        public String AlarmGroupIds { get; set; }

        /// <summary>
        /// Exposes the live shelving dictionary itself, so the shelving panel edits the same set
        /// that the filter reads.
        /// </summary>
        public Dictionary<Guid, int> ShelvedGuids { get { return shelveGuids_; } }

		#region Control construction and initialization.
		
		/// <summary>
        /// Intializes an instance of the AlarmSummary type.
		/// </summary>
		public AlarmSummary()
        {
            InitializeComponent();

            // Headers are set by column index, so indexes 0 to 6 must match the grid's column
            // order; CalculateItemsLayout later finds the message column by comparing its header
            // with strMessageHeader.
            _dataGrid.Columns[0].Header = Strings.strAckHeader;
            _dataGrid.Columns[1].Header = Strings.strStateHeader;
            _dataGrid.Columns[2].Header = Strings.strEventTimeHeader;
            _dataGrid.Columns[3].Header = Strings.strMessageHeader;
            _dataGrid.Columns[4].Header = Strings.strPriorityHeader;
            _dataGrid.Columns[5].Header = Strings.strGroupHeader;
            _dataGrid.Columns[6].Header = Strings.strShelveHeader;

            // The first LayoutUpdated does the one-time loading of filters, view and layout, while
            // every size change re-runs the sizing.
            LayoutUpdated += AlarmSummary_OnLayoutUpdated;
            SizeChanged += AlarmSummary_OnSizeChanged;

            _subscriptionConfigOpenPanel.FilePanelClosed += AlarmSummary_OnSubscriptionConfigOpenPanelClosed;
            _subscriptionConfigSavePanel.FilePanelClosed += AlarmSummary_OnSubscriptionConfigSavePanelClosed;
            _filterDialog.FilterChanged += AlarmSummary_OnFilterChanged;
            _quickFilterBox.QuickFilterChanged += AlarmSummary_OnQuickFilterChanged;
            _filterMenu.Edited += AlarmSummary_OnFilterEdited;
            _filterMenu.Deleted += AlarmSummary_OnFilterDeleted;

		    _filterMenu.Selected += AlarmSummary_OnFilterSelected;
		    _ackMenu.Selected += AlarmSummary_OnAckMenuSelected;
		    _alarmsMenu.Selected += AlarmSummary_OnAlarmsMenuSelected;
		    _viewMenu.Selected += AlarmSummary_OnViewMenuSelected;
		    _dataGrid.SelectionChanged += AlarmSummary_OnDataGridSelectionChanged;
		    _shelvingPanel.ShelvingUpdated += OnShelvingUpdated;
            _ackCommentBox.AckCommentEntered += AlarmSummary_OnAckCommentEntered;

		    // The control subscribes to its own events, so the status bar and message panel update
		    // whenever these events fire, alongside any outside subscribers.
		    Updated += AlarmSummary_OnUpdated;
		    ErrorOccurred += AlarmSummary_OnErrorOccurred;
		    DataReceived += AlarmSummary_OnDataReceived;
		    SuccessfullOperation += AlarmSummary_OnSuccessfullOperation;

            // The shade covers the control while a popup menu is open, and a click on it closes
            // every menu.
            _rootShade.MouseLeftButtonDown += AlarmSummary_OnMouseLeftButtonDown;
		    _subscriptionPanel.SubscriptionUpdated += AlarmSummary_OnSubscriptionUpdated;
        }

        /// <summary>
        /// Starts over after the group subscription changes: items and the shown list are cleared,
        /// zero counts are reported, the checkpoint is dropped and the state goes back to
        /// RequestDefinitions, so the next tick fetches definitions and then updates from scratch.
        /// Priority levels are not fetched again.
        /// </summary>
        private void AlarmSummary_OnSubscriptionUpdated(SubscriptionPanel sender, SubscriptionUpdatedEventArgs ea)
        {
            lock (guidToItemDictionary)
            {
                guidToItemDictionary.Clear();
            }

            lock (eventCollection)
            {
                lock (alarmList)
                {
                    alarmList.Clear();
                }

                if (Updated != null)
                {
                    // Reports all five counters as zero so the status bar clears right away.
                    Updated(this, new AlarmSummaryUpdatedEventArgs(0, 0, 0, 0, 0));
                }
            }

		    // The new group ids are serialized into AlarmGroupIds, which the following definition
		    // and update requests send.
		    string groupDefinitionIdList = ea.AlarmGroupIds.Serialize();
		    AlarmGroupIds = groupDefinitionIdList;
		    oldCheckPointBytes = null;
            lock (stateManager)
		    {
		        stateManager.CurrentState = AlarmStateHolder.AlarmState.RequestDefinitions;
		    }
        }

        /// <summary>
        /// Runs its body only on the first LayoutUpdated: the check and set of initialized_ happen
        /// together under lock(this), so later layout passes return at once.
        /// </summary>
        private void AlarmSummary_OnLayoutUpdated(object sender, EventArgs e)
        {
            lock (this)
            {
                if (initialized_)
                    return;

                initialized_ = true;
            }

            // Filters and view load before sizing, because LoadView can hide the message panel,
            // which changes the row heights AdjustSizes sets.
            LoadFilters();
            LoadView();
			CalculateItemsLayout();

			// The shelving panel gets the same definition list and shelving dictionary objects, so
			// its edits act on the set that IsFilterSatisfied reads.
			this._shelvingPanel.GroupDefinitions = definitionCollection;
            this._shelvingPanel.ShelvedGuids = shelveGuids_;

            AdjustSizes();
        }

        /// <summary>
        /// Re-lays out the panels and stretches the error cross over the whole control. With a
        /// 400x200 control and a 20x20 cross, ScaleX becomes 20 and ScaleY 10; heights of 20 or
        /// less leave the scale as it was.
        /// </summary>
        private void AlarmSummary_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustSizes();

            if (e.NewSize.Height > 20)
            {
                // Only a ScaleTransform is adjusted; any other RenderTransform leaves the cross
                // unscaled.
                ScaleTransform tScale = ErrorCross.RenderTransform as ScaleTransform;
                if (tScale != null)
                {
                    tScale.ScaleX = e.NewSize.Width / ErrorCross.Width;
                    tScale.ScaleY = e.NewSize.Height / ErrorCross.Height;
                }
            }
        }

		/// <summary>
		/// Fills rows in table and sets text string to descriptors.
		/// </summary>
		private void AdjustSizes()
		{
            // Skips sizing until the root grid is at least 20 by 20, which also covers the zero
            // sizes before the first layout.
            if (_rootGrid.ActualHeight < 20 || _rootGrid.ActualWidth < 20)
            {
                return;
            }
			
			//Resize background text.
			TextBlock tRootGrid = _rootGrid.FindName("firstLineOverlayBackgroundText") as TextBlock;

			// The background caption is created once and found by name afterwards, so repeated
			// calls only change its font size.
			if (tRootGrid == null)
			{
				tRootGrid = new TextBlock();
				tRootGrid.Text = "OnLine";
				tRootGrid.Name = "firstLineOverlayBackgroundText";
				tRootGrid.FontFamily = new FontFamily("Arial");
				tRootGrid.FontWeight = FontWeights.Bold;
				tRootGrid.Opacity = 0.4;
				tRootGrid.HorizontalAlignment = HorizontalAlignment.Center;
				tRootGrid.VerticalAlignment = VerticalAlignment.Center;
				tRootGrid.IsHitTestVisible = false;
				_rootGrid.Children.Add(tRootGrid);
			}

			// Caption height follows the control: a 600 px tall root grid gives a 200 px font.
			tRootGrid.FontSize = _rootGrid.ActualHeight / 3;

			//Resize panel.
			double tWidth = _rootGrid.ActualWidth - 4;
			// All stacked panels take the root width less 4, so with an 800 px root each is 796 px
			// wide.
			_dataGrid.Width = _menuPanel.Width = _alarmDetailPanel.Width = _messagePanel.Width = tWidth;
			// Row 1 is not set here; the detail and message rows collapse to 0 while their panels
			// are hidden.
			_panelGrid.RowDefinitions[0].Height = new GridLength(_menuPanel.ActualHeight);
			_panelGrid.RowDefinitions[2].Height = new GridLength(_alarmDetailPanel.Visible ? _alarmDetailPanel.Height : 0);
			_panelGrid.RowDefinitions[3].Height = new GridLength(_messagePanel.Visibility == Visibility.Visible ? _messagePanel.Height : 0);
			_panelGrid.RowDefinitions[4].Height = new GridLength(_statusPanel.ActualHeight);

            // Shadow-area panels are inset by 50 px in each direction when the root is larger than
            // 50: an 800x600 root gives 750x550 panels, while a 40 px tall root keeps the full 40
            // px height.
            int tHeightSeparation = 50;
	        int tTopThreshold = 50;

			//Resize panels inside the shadow area.
			_subscriptionPanel.Height =  _shelvingPanel.Height = (_rootGrid.ActualHeight > tTopThreshold) ? _rootGrid.ActualHeight - tTopThreshold : _rootGrid.ActualHeight;
			_subscriptionPanel.Width = _shelvingPanel.Width = (_rootGrid.ActualWidth > tHeightSeparation) ? _rootGrid.ActualWidth - tHeightSeparation : _rootGrid.ActualWidth;
		}

		#endregion

		#region Event handlers for menu area.

		/// <summary>
		/// Hide popup menu when mouse is clicked outside of the menu.
		/// </summary>
		private void AlarmSummary_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			//Hide popup menu and shadow.
            if (_viewMenu.Visibility == Visibility.Visible ||
                _ackMenu.Visibility == Visibility.Visible ||
                _alarmsMenu.Visibility == Visibility.Visible ||
                _filterMenu.Visibility == Visibility.Visible)
			{
				// All four menus are hidden, not just the visible one, so no menu stays open
				// behind the collapsed shade.
				_viewMenu.Hide();
                _ackMenu.Hide();
                _filterMenu.Hide();
                _alarmsMenu.Hide();

				_rootShade.Visibility = Visibility.Collapsed;
			}
        }
		
		/// <summary>
		/// Called after alarm has been selected in sortlist.
		/// </summary>
        private void AlarmSummary_OnDataGridSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            lock (alarmList)
            {
                // The detail panel binds to the single selected item, and gets null when nothing
                // is selected.
                _alarmDetailPanel.DataContext = _dataGrid.SelectedItem;
            }
        }
		
		/// <summary>
		/// Called after item has been shelved.
		/// </summary>
		public void OnShelvingUpdated()
		{
			// Shelving changes can hide or reveal many items, so the shown list and counters are
			// rebuilt from the full dictionary.
			FillSortListWithDefinitionDetails();
		}

		/// <summary>
		/// Callback for ack event.
		/// </summary>
		private void AlarmSummary_OnAckCompleted(object sender, AckCompletedEventArgs e)
		{
			// A transport error, a non-zero result code and success each end in one message:
			// errors go through LogErrorDescription, success through SuccessfullOperation posted
			// on the dispatcher.
			String tErrorString = null;

		    // Cleared before anything else, so the next timer tick re-enables the ack button
		    // whatever the outcome.
		    isAckingInProgress_ = false;
			if (e.Error != null)
			{
				tErrorString = e.Error.Message;
				// A missing exception message falls back to a generic ack-failure text.
				if (tErrorString == null)
				{
					tErrorString = Strings.strAckFailed + Strings.strWaitDataInfo;
				}
			}
			else if (e.Result == 0)
			{
                if (SuccessfullOperation != null && dispatcher_ != null)
                {
                    dispatcher_.BeginInvoke(SuccessfullOperation, this,
                        new AlarmSummarySuccessfulOperationEventArgs(Strings.strAlarmsAcknowledged));
                }
			}
			else
			{
				// Non-zero codes are turned into text by GetClientSideErrorString; for example 4
				// yields the service-not-available message.
				tErrorString = Strings.strAckFailed + Strings.strErrorCodeInfo + GetClientSideErrorString(e.Result);
			}

			if (!String.IsNullOrEmpty(tErrorString))
			{
				LogErrorDescription(tErrorString, true);
			}
		}

		/// <summary>
		/// Updates item with given Id with new event.
		/// </summary>
        private void UpdateItemWithId(AlarmSummaryItem item, AlarmEvent evt)
        {
            // Applies one event to an existing item by changing its State bits and its time, value
            // and message fields, then adds it to or removes it from alarmList by the filter.
            // Events other than Faulted and Removed must carry the item's own threshold index, or
            // it throws; MergeData sends those two to every threshold of an alarm, so only they
            // may differ.
            if (evt.EventType != AlarmEventType.Faulted
                && evt.EventType != AlarmEventType.Removed
                && evt.ThresholdIndex != item.ThresholdIndex)
            {
                throw new InvalidOperationException(ResourceStrings.LookupString(39788));
            }

        	switch (evt.EventType)
            {
                case AlarmEventType.Ack:
					// Ack only adds the ACKED bit: active 1 becomes 3, and the active, delayed and
					// faulted bits are untouched.
					item.State |= ALARM_STATE_ACKED;
					item.AckTime = evt.Timestamp.ToLocalTime();
                    item.UpdateTime = evt.Timestamp.ToLocalTime();
                    item.AckMessage = evt.Message;
                    item.AckedBy = evt.AckedBy;
					break;
                case AlarmEventType.ActiveEvent:
					// With a Delay, a new activation starts as DELAYED, and ActivateDelayedAlarms
					// sets ACTIVE once Delay seconds have passed after ActiveTime; an item already
					// active or delayed keeps those bits. Example: state 2 (acked, inactive) with
					// Delay 5 becomes 8, then 1 five seconds later.
					if (item.Delay != 0) 
					{
                        if ((item.State & ALARM_STATE_ACTIVE) != 0
                            || (item.State & ALARM_STATE_DELAYED) != 0)
                        {
							item.State &= ~ALARM_STATE_FAULTED & ~ALARM_STATE_ACKED;
                        }
                        else
                        {
                            item.State |= ALARM_STATE_DELAYED;
                            item.State &= ~ALARM_STATE_FAULTED & ~ALARM_STATE_ACKED;
                        }
					} 
					else 
					{
						// Without a Delay the alarm is active at once, and a fresh activation
						// drops earlier ack and fault, so 7 (active, acked, faulted) becomes 1.
						item.State |= ALARM_STATE_ACTIVE;
						item.State &= ~ALARM_STATE_FAULTED & ~ALARM_STATE_ACKED;
					}

                    // Non-negative event ids go to PrimaryActiveEventId and negative ones to
                    // SecondaryActiveEventId, and Ack later sends both back; for example 42 sets
                    // the primary id and -7 the secondary.
                    if (evt.AlarmEventId >= 0)
                    {
                        item.PrimaryActiveEventId = evt.AlarmEventId;
                    }
                    else
                    {
                        item.SecondaryActiveEventId = evt.AlarmEventId;
                    }
					// A new activation resets the inactive, ack and fault details, using
					// DateTime.MinValue and Double.MinValue as empty markers.
					item.ActiveTime = evt.Timestamp.ToLocalTime();
					item.UpdateTime = evt.Timestamp.ToLocalTime();
					item.ActiveTime = evt.Timestamp.ToLocalTime();
					item.InactiveTime = DateTime.MinValue;
					item.ActiveValue = evt.Value;
					item.InactiveValue = Double.MinValue;
					item.ActiveMessage = evt.Message;
                    item.AckTime = DateTime.MinValue;
                    item.FaultTime = DateTime.MinValue;
                    item.AckedBy = String.Empty;
                    item.AckMessage = String.Empty;
                    item.FaultMessage = String.Empty;
					break;
				case AlarmEventType.InactiveEvent:
					// Going inactive clears ACTIVE, DELAYED and FAULTED but keeps ACKED, so 3
					// (active and acked) becomes 2, and the fault details are cleared with them.
					item.State &= ~ALARM_STATE_ACTIVE & ~ALARM_STATE_DELAYED & ~ALARM_STATE_FAULTED;
					item.UpdateTime = evt.Timestamp.ToLocalTime();
                    item.FaultTime = DateTime.MinValue;
				    item.InactiveTime = evt.Timestamp.ToLocalTime();
					item.InactiveValue = evt.Value;
                    item.FaultMessage = String.Empty;
					break;
				case AlarmEventType.Faulted:
					// A fault only adds the FAULTED bit with its time and message; activity and
					// ack state stay as they were.
					item.State |= ALARM_STATE_FAULTED;
					item.UpdateTime = evt.Timestamp.ToLocalTime();
					item.FaultTime = evt.Timestamp.ToLocalTime();
                    item.FaultMessage = evt.Message;
					break;
				case AlarmEventType.Removed:
					// Removes the whole alarm id entry, with all its thresholds, from the master
					// dictionary; the item leaves alarmList below.
					lock (guidToItemDictionary)
					{
						guidToItemDictionary.Remove(item.AlarmId);
					}
					break;
                default:
					throw new InvalidOperationException("Unrecognized event type");
            }

            lock (alarmList)
            {
                // Removed items always leave the shown list; other items are removed when they no
                // longer pass the filter and added when they pass but are not yet listed, so no
                // item appears twice.
                if (!IsFilterSatisfied(item) || evt.EventType == AlarmEventType.Removed)
                {
                    alarmList.Remove(item);
                }
                else if (!alarmList.Contains(item))
                {
                    alarmList.Add(item);
                }
            }
        }

		/// <summary>
		/// Creates new item with given event.
		/// </summary>
		private void AddEventToNewItem(AlarmEvent evt)
        {
			// Only an ActiveEvent creates an item, and any other event for an unknown alarm or
			// threshold is dropped. The item is stored under its alarm id and threshold index and
			// listed only if it passes the filter.
			switch (evt.EventType)
			{
				case AlarmEventType.ActiveEvent:
					{
                        // MergeData calls this while holding the guidToItemDictionary lock, so the
                        // dictionary is changed here without locking again.
                        if (!guidToItemDictionary.ContainsKey(evt.AlarmId))
                        {
                            guidToItemDictionary.Add(evt.AlarmId, new Dictionary<int, AlarmSummaryItem>());
                        }

						Dictionary<int, AlarmSummaryItem> thresoldDictionary = guidToItemDictionary[evt.AlarmId];
						// A threshold that already has an item throws; MergeData only calls here
						// when the threshold is missing.
						if (thresoldDictionary.ContainsKey(evt.ThresholdIndex))
						{
							throw new InvalidOperationException("Can't find alarm source with specified ID");
						}
                        
						var newItem = new AlarmSummaryItem();

						// A new item starts with only the ACTIVE bit: an event with Value 12.5 and
						// Priority 3 gives Appearance.State 1, ActiveValue 12.5, InactiveValue
						// Double.MinValue and priority 3.
						newItem.Appearance.State = ALARM_STATE_ACTIVE;
						newItem.ActiveMessage = evt.Message;
						newItem.UpdateTime = evt.Timestamp.ToLocalTime();
						newItem.ActiveTime = evt.Timestamp.ToLocalTime();
						newItem.ActiveTime = evt.Timestamp.ToLocalTime();
						newItem.InactiveTime = DateTime.MinValue;
						newItem.ActiveValue = evt.Value;
						newItem.InactiveValue = Double.MinValue;
						newItem.Appearance.Priority = evt.Priority;
						newItem.ThresholdIndex = evt.ThresholdIndex;
						newItem.AlarmId = evt.AlarmId;
						newItem.GroupId = evt.GroupId;

                        if (evt.AlarmEventId >= 0)
                        {
                            newItem.PrimaryActiveEventId = evt.AlarmEventId;
                        }
                        else
                        {
                            newItem.SecondaryActiveEventId = evt.AlarmEventId;
                        }

					    // Passes the current definition list to the item before it is stored and
					    // filtered.
					    newItem.UpdateAlarmDefinition(definitionCollection);

					    thresoldDictionary.Add(evt.ThresholdIndex, newItem);

					    if (IsFilterSatisfied(newItem))
					    {
					        lock (alarmList)
					        {
					            alarmList.Add(newItem);
					        }
					    }
					}
					break;

				default:
					return;
			}
        }

        /// <summary>
        /// Checks whether the item passes the current filter, shelving and quick filter.
        /// </summary>
        private bool IsFilterSatisfied(AlarmSummaryItem item)
        {
            // Reads the field once into a local so the whole check runs against one filter even if
            // the field changes meanwhile.
            AlarmFilter tFilter = currentAlarmFilter_;
            if (tFilter != null)
            {
                // An acked item passes only when the filter admits acked items.
                if (item.Appearance.IsAcked && !tFilter.IsAcked)
                {
                    return false;
                }

                // Each flag admits one side of a state: an unacked item needs IsUnacked, an active
                // one IsActive, an inactive one IsInactive, a faulted one IsFaulted, a non-faulted
                // one IsValid, and its priority must be selected. Example: a filter with IsActive
                // set and IsInactive cleared hides every inactive item.
                if (!((item.Appearance.IsAcked || tFilter.IsUnacked)
                      && (!item.Appearance.IsActive || tFilter.IsActive)
                      && (item.Appearance.IsActive || tFilter.IsInactive)
                      && (!item.Appearance.IsFaulted || tFilter.IsFaulted)
                      && (item.Appearance.IsFaulted || tFilter.IsValid)
                      && tFilter.IsPriority(item.Appearance.Priority)))
                {
                    return false;
                }
            }

            // Shelving applies before the quick filter: an item is hidden when either its group id
            // or its alarm id is shelved.
            if (shelveGuids_.ContainsKey(item.GroupId) || shelveGuids_.ContainsKey(item.AlarmId))
            {
                return false;
            }

            // With an empty quick filter every remaining item passes; otherwise the text is
            // matched, ignoring case, against the label for the item's state, its active time, its
            // message and its priority title. Typing a part of the active label matches every
            // active item.
            if (quickFilterText_.Length == 0
                || (item.Appearance.IsActive && Strings.strActive.IndexOf(quickFilterText_, StringComparison.InvariantCultureIgnoreCase) != -1)
                || (!item.Appearance.IsActive && Strings.strInactive.IndexOf(quickFilterText_, StringComparison.InvariantCultureIgnoreCase) != -1))
            {
                return true;
            }

            // The time is formatted as short date, a looked-up separator and long time, so part of
            // a date or time can be matched as shown.
            if ((item.ActiveTime.ToShortDateString() + ResourceStrings.LookupString(39786) + item.ActiveTime.ToLongTimeString())
                    .IndexOf(quickFilterText_, StringComparison.InvariantCultureIgnoreCase) != -1)
            {
                return true;
            }

            if (item.ActiveMessage.IndexOf(quickFilterText_, StringComparison.InvariantCultureIgnoreCase) != -1)
            {
                return true;
            }

            // Priority titles come from the shared PriorityMap built on the ApplyPriorityLevels
            // tick.
            if (PriorityMap.Current.Titles[item.Priority].IndexOf(quickFilterText_, StringComparison.InvariantCultureIgnoreCase) != -1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Callback for priority level configuration update.
        /// </summary>
        private void AlarmSummary_OnGetPriorityConfigurationCompleted(object sender, GetPriorityConfigurationCompletedEventArgs e)
		{
            // On success with at least one level, it deserializes the levels, posts a success
            // message and advances to ApplyPriorityLevels, so the next tick builds the priority
            // map. Any error, missing payload or zero levels logs the error and moves the state
            // back to RequestPriorityLevels, so a later tick asks again.
            String tError = null;

            if (e.Error != null)
            {
                tError = e.Error.Message;
                if (tError == null)
                {
                    tError = Strings.strCannotGetAlarmPriorityConfiguration + Strings.strWaitDataInfo;
                }
            }
            else if (e.Result == 0)
            {
                if (e.priorityConfigBytes != null)
                {
                    try
                    {
                        // Deserialized under the same lock that OnGetPriorityConfigCompleted takes
                        // when reading the levels.
                        lock (priorityEventCollection)
                        {
                            priorityEventCollection.Deserialize(e.priorityConfigBytes);
                        }

                        if ((priorityEventCollection).Count == 0)
                        {
                            tError = Strings.strZeroPriorityLevelsConfigured;
                        }
                        else
                        {
                            if (SuccessfullOperation != null && dispatcher_ != null)
                            {
                                dispatcher_.BeginInvoke(SuccessfullOperation, 
                                    this, new AlarmSummarySuccessfulOperationEventArgs(Strings.strAlarmPriorityReceived));
                            }

                            stateManager.AdvanceState(AlarmStateHolder.AlarmState.ApplyPriorityLevels);
                        }
                    }
                    catch (Exception exception)
                    {
                        // A deserialization failure is caught and goes through the same
                        // log-and-retreat path as the other errors.
                        tError = Strings.strCannotDeserializeAlarmPriorityConfitugaration + exception.ToString();
                    }
                }
                else
                {
                    tError = Strings.strZeroPriorityLevelsConfigured;
                }
            }
            else
            {
                tError = Strings.strCannotGetAlarmPriorityConfiguration + Strings.strErrorCodeInfo + 
                    GetClientSideErrorString(e.Result);
            }

            if (!String.IsNullOrEmpty(tError))
            {
                LogErrorDescription(tError, true);
                stateManager.RetreatState(AlarmStateHolder.AlarmState.RequestPriorityLevels);
            }
		}

		/// <summary>
		/// Callback for alarm definition update.
		/// </summary>
		private void AlarmSummary_OnGetAlarmDefinitionsCompleted(object sender, GetAlarmDefinitionsCompletedEventArgs e)
        {
            // Same pattern for definitions: success with at least one definition advances to
            // DefinitionsReceived, and any failure logs and falls back to RequestDefinitions. The
            // success message carries the definition count, for example 12.
            String tError = null;

            if (e.Error != null)
            {
                tError = e.Error.Message;
                if (tError == null)
                {
                    tError = Strings.strCannotGetAlarmDefinitions + Strings.strWaitDataInfo;
                }
            }
            else if (e.Result == 0)
            {
                if (e.definitionBytes != null)
                {
                    try
                    {
                        lock (definitionCollection)
                        {
                            definitionCollection.Deserialize(e.definitionBytes);
                        }

                        if ((definitionCollection).Count == 0)
                        {
                            tError = Strings.strTheServiceDoesNotContainsDefinitions;
                        }
                        else
                        {
                            if (SuccessfullOperation != null && dispatcher_ != null)
                            {
                                dispatcher_.BeginInvoke(SuccessfullOperation, this, new
                                    AlarmSummarySuccessfulOperationEventArgs(String.Format(Strings.strAlarmDefinitionsReceived, (definitionCollection).Count)));
                            }

                            stateManager.AdvanceState(AlarmStateHolder.AlarmState.DefinitionsReceived);
                        }
                    }
                    catch (Exception exception)
                    {
                        tError = Strings.strCannotDeserializeAlarmSourcesDefinition + exception.ToString();
                    }
                }
                else
                {
                    tError = Strings.strTheServiceDoesNotContainsDefinitions;
                }
            }
            else
            {
                tError = Strings.strCannotGetAlarmDefinitions + Strings.strErrorCodeInfo + GetClientSideErrorString(e.Result);
            }

            if (!String.IsNullOrEmpty(tError))
            {
                LogErrorDescription(tError, true);
                stateManager.RetreatState(AlarmStateHolder.AlarmState.RequestDefinitions);
            }
		}

		/// <summary>
		/// Fills list box with definition details.
		/// </summary>
		private void FillSortListWithDefinitionDetails ()
		{
		    // Rebuilds the shown list from the full dictionary: items passing IsFilterSatisfied go
		    // into a new collection while active, acked and faulted counts are taken, and shelved
		    // items count as hidden whether they passed or not. The counts go out through Updated,
		    // and the grid gets a new view over the new collection.
		    int tWatchDog = 0, tActiveItems = 0, tAckedItems = 0, tFaultedItems = 0, tHiddenItems = 0;

			lock (guidToItemDictionary)
			{
			    // A new collection replaces the old one instead of being cleared, and the grid is
			    // rebound to it further down.
			    alarmList = new ObservableCollection<AlarmSummaryItem>();

			    lock (shelveGuids_)
			    {
				    lock (alarmList)
				    {
					    //Fill list box with definition details.
					    foreach (var dictionary in guidToItemDictionary.Values)
					    {
						    foreach(AlarmSummaryItem item in dictionary.Values)
						    {
							    if (IsFilterSatisfied(item))
							    {
								    alarmList.Add(item);

								    if (item.Appearance.IsActive)
								    {
									    ++tActiveItems;
								    }							
								    if (item.Appearance.IsAcked)
								    {
									    ++tAckedItems;
								    }
								    if (item.Appearance.IsFaulted)
								    {
									    ++tFaultedItems;
								    }
							    }

							    // Counted outside the filter test, because IsFilterSatisfied
							    // rejects shelved items and they would otherwise never be counted.
							    if (shelveGuids_.ContainsKey(item.GroupId) || shelveGuids_.ContainsKey(item.AlarmId))
							    {
								    ++tHiddenItems;
							    }
						    }
					    }
				    }
			    }

			    // The total is the number of shown items, not of all known items.
			    tWatchDog = alarmList.Count();
			}

			if (Updated != null)
			{
				Updated(this, new AlarmSummaryUpdatedEventArgs(tWatchDog,
					tActiveItems, tAckedItems, tFaultedItems, tHiddenItems));
			}

			//Refresh source box, keeping the current sort (by default by time).
			PagedCollectionView oldView = _dataGrid.ItemsSource as PagedCollectionView;
			// The old view's sort descriptions are copied onto the new view, so a column sort
			// survives a rebuild; with none, the list sorts by ActiveTime, newest first.
			PagedCollectionView newView = new PagedCollectionView(alarmList);
			_dataGrid.ItemsSource = newView;
			if (oldView != null && oldView.SortDescriptions.Count > 0)
				foreach (SortDescription sortDescription in oldView.SortDescriptions)
					newView.SortDescriptions.Add(sortDescription);
			else
				newView.SortDescriptions.Add(
					new SortDescription { PropertyName = "ActiveTime", Direction = ListSortDirection.Descending });

			// Set primary filter status text.
			if (currentAlarmFilter_ == null)
			{
				// The status line names the active filter, or is blank when none is set.
				_filterStatus.Text = string.Empty;
			}
			else
			{
				_filterStatus.Text = Strings.strFilterMenuButton + Strings.strColon + currentAlarmFilter_.Title;
			}
		}

		/// <summary>
		/// Callback for update event.
		/// </summary>
		private void AlarmSummary_OnGetUpdatesCompleted(object sender, GetUpdatesCompletedEventArgs e)
		{
			// On success, it stores the events and the new checkpoint, posts DataReceived with a
			// separate array of the events, and advances to UpdatesReceived so the next tick
			// merges. On any failure it logs and falls back to RequestUpdates.
			String tErrorString = null;

			if (e.Error != null)
			{
				tErrorString = e.Error.Message;
				if (tErrorString == null)
				{
					tErrorString = Strings.strCannotGetAlarmDataUpdates + Strings.strWaitDataInfo;
				}
				// A transport error drops the checkpoint, so the next request carries none.
				oldCheckPointBytes = null;
			}
			else
			{
				// Held while the events are stored, so MergeData, which takes the same lock, never
				// reads a half-filled list.
				lock (eventCollection)
				{
					if (e.Result == 0)
					{
						try
						{
							// The checkpoint is replaced only after the events deserialize, so a
							// broken response leaves the previous checkpoint for the retry.
							eventCollection.Deserialize(e.responseEventBytes);
							oldCheckPointBytes = e.checkPointsBytes;
							
							//Notify anybody who cares.						
							if (DataReceived != null && dispatcher_ != null)
							{
								// DataReceived gets its own array of AlarmEvent objects built from
								// the list, so handlers running later on the dispatcher still have
								// the events after MergeData clears eventCollection.
								AlarmEvent[] tEvents = new AlarmEvent[(eventCollection).Count];
								
								//copy collection.
								int tNewPosition = 0;
								foreach (var alarmEvent in (eventCollection))
								{
									tEvents[tNewPosition] = new AlarmEvent(alarmEvent);
									++tNewPosition;
								}
								
								//Call user callback.
								dispatcher_.BeginInvoke(DataReceived, this,
								    new AlarmSummaryDataReceivedEventArgs(tEvents));
							}

							stateManager.AdvanceState(AlarmStateHolder.AlarmState.UpdatesReceived);
						}
						catch (Exception exception)
						{
							tErrorString = Strings.strCannotDeserializeAlarmSummaryUpdate + exception.ToString();
						}
					}
					else
					{
						tErrorString = Strings.strCannotGetAlarmDataUpdates + Strings.strErrorCodeInfo + GetClientSideErrorString(e.Result);
					}
				}
			}

			if (!String.IsNullOrEmpty(tErrorString))
			{
				LogErrorDescription(tErrorString, true);
				stateManager.RetreatState(AlarmStateHolder.AlarmState.RequestUpdates);
			}
		}

		/// <summary>
		/// Converts error code to string with error description.
		/// </summary>
		private String GetClientSideErrorString(int result)
		{
			// Maps service result codes 3, 4, 5, 6 and 7 to their messages; callers treat 0 as
			// success, and any other code, such as 1 or 99, gets the unknown-error message.
			switch (result)
			{
				case 4:
					return Strings.strAlarmServiceNotAvailable;
				case 3:
					return Strings.strAlarmSoapWebServiceIsNotConfigured;
				case 5:
					return Strings.strCantGetDataFromAlarmService;
				case 6:
					return Strings.strAccessToAlarmSoapWebServiceIsDenied;
				case 7:
					return Strings.strAlarmSoapWebServiceLicenseProblem;
				default:
					return Strings.strUnknownAlarmSoapWebServiceError;
			}
		}

		/// <summary>
		/// Calls user callback to log operation failure.
		/// <param name="errorString">Description of the error.</param>
		/// <param name="periodic">If true error was caused by recurring data update.</param>
		/// </summary>
		private void LogErrorDescription(String errorString, Boolean periodic)
		{
			// Posts ErrorOccurred asynchronously through the dispatcher; with no handler attached,
			// or before Start sets the dispatcher, nothing is raised.
			AlarmSummaryErrorHandler tRestoreErrorHandler = ErrorOccurred;
			if (tRestoreErrorHandler != null && dispatcher_ != null)
			{
                dispatcher_.BeginInvoke(ErrorOccurred, this,
                    new AlarmSummaryErrorEventArgs(errorString, periodic));
			}
		}

		/// <summary>
		/// Drives the communication with the alarm service on each timer tick.
		/// </summary>
		private void OnTimerTick(object sender, EventArgs e)
		{
			// One step of the polling cycle per tick: request priority levels, wait, build the
			// priority map, request definitions, wait, request updates, wait, merge, and back to
			// requesting updates. Request steps set a Waiting state that ticks leave alone until
			// the service callback moves the holder on. The whole tick runs under the stateManager
			// lock with the timer stopped.
			lock (stateManager)
			{
				StopTimer();

				switch (stateManager.CurrentState)
				{
					case AlarmStateHolder.AlarmState.RequestPriorityLevels:
						OnGetPriorityConfigurationCall();
						// Set right after the async call, so later ticks wait instead of sending a
						// second request.
						stateManager.CurrentState = AlarmStateHolder.AlarmState.WaitingForPriorityLevels;
						break;
					case AlarmStateHolder.AlarmState.ApplyPriorityLevels:
						OnGetPriorityConfigCompleted();
						stateManager.CurrentState = AlarmStateHolder.AlarmState.RequestDefinitions;
						break;
					case AlarmStateHolder.AlarmState.RequestDefinitions:
						// Without subscribed groups no request is sent and the state stays
						// RequestDefinitions, so each tick logs the same message, passed with
						// DoNotLogDuplicates.
						if (!string.IsNullOrEmpty(AlarmGroupIds))
						{
							OnGetDefinitionCall();
							stateManager.CurrentState = AlarmStateHolder.AlarmState.WaitingForDefinitions;
							break;
						}
						_messagePanel.LogMessage(Strings.strZeroGroupsConfigured, LogType.DoNotLogDuplicates);
						break;
					case AlarmStateHolder.AlarmState.DefinitionsReceived:
						OnGetAlarmFilterCompleted();
						stateManager.CurrentState = AlarmStateHolder.AlarmState.RequestUpdates;
						break;
					case AlarmStateHolder.AlarmState.RequestUpdates:
						OnGetUpdatesCall();
						stateManager.CurrentState = AlarmStateHolder.AlarmState.WaitingForUpdates;
						break;
					case AlarmStateHolder.AlarmState.UpdatesReceived:
						// Merges the stored events, then returns to RequestUpdates so the next
						// tick polls again with the new checkpoint.
						MergeData();
						stateManager.CurrentState = AlarmStateHolder.AlarmState.RequestUpdates;
						break;
					// Waiting states do nothing; the matching completion callback advances or
					// retreats the state.
					case AlarmStateHolder.AlarmState.WaitingForPriorityLevels:
						break;
					case AlarmStateHolder.AlarmState.WaitingForDefinitions:
						break;
					case AlarmStateHolder.AlarmState.WaitingForUpdates:
						break;
					default:
						_messagePanel.LogMessage(ResourceStrings.LookupString(39313), LogType.DoNotLogDuplicates);
						break;
				}

				// The ack button comes back on the first tick after AckCompleted clears the flag.
				if (!isAckingInProgress_)
				{
					_ackButton.IsEnabled = true;
				}

				// Delay expiry is checked on every tick, whatever the state, so delayed alarms
				// turn active within about one 250 ms tick of their due time.
				ActivateDelayedAlarms();
				StartTimer();
			}
		}

		/// <summary>
		/// Activates delayed alarms whose delay has elapsed.
		/// </summary>
		private void ActivateDelayedAlarms()
		{
			// Items with a positive Delay whose DELAYED bit is set, and whose ActiveTime plus
			// Delay seconds has passed, switch from DELAYED to ACTIVE. Example: ActiveTime
			// 10:00:00, Delay 5, now 10:00:05, state 8 becomes 1. The changed items are collected
			// first, and the shown list is updated afterwards under its own lock.
			DateTime tNow = DateTime.Now;
			var tActivatedItems = new List<AlarmSummaryItem>();

			lock (guidToItemDictionary)
			{
				foreach (var dictionary in guidToItemDictionary.Values)
				{
					foreach (AlarmSummaryItem item in dictionary.Values)
					{
						if (item.Delay <= 0)
						{
							continue;
						}

						int tState = item.State;
						if ((tState & ALARM_STATE_DELAYED) != 0 && item.ActiveTime.AddSeconds(item.Delay) <= tNow)
						{
							item.State = (tState | ALARM_STATE_ACTIVE) & ~ALARM_STATE_DELAYED;
							tActivatedItems.Add(item);
						}
					}
				}
			}

			if (tActivatedItems.Count <= 0)
			{
				return;
			}

			lock (alarmList)
			{
				foreach (AlarmSummaryItem item in tActivatedItems)
				{
					// Activation can change whether an item passes the filter, for example with a
					// filter that hides active items, so each one is tested again.
					if (!IsFilterSatisfied(item))
					{
						alarmList.Remove(item);
					}
					else if (!alarmList.Contains(item))
					{
						alarmList.Add(item);
					}
				}
			}
		}

		/// <summary>
		/// Updates alarm status counters.
		/// </summary>
		private void AlarmSummary_OnUpdated(AlarmSummary sender, AlarmSummaryUpdatedEventArgs ea)
		{
			// Writes the counters to the status bar; the shelved counter and its label turn bold
			// when anything is hidden.
			_totalItems.Text = ea.TotalItems.ToString();
			_activeItems.Text = ea.ActiveItems.ToString();
			_ackedItems.Text = ea.AckedItems.ToString();
			_faultedItems.Text = ea.FaultedItems.ToString();
			_shelvedItems.Text = ea.ShelvedItems.ToString();

		    _shelvedItemsTag.FontWeight= ea.ShelvedItems > 0 ? FontWeights.Bold : FontWeights.Normal;
		    _shelvedItems.FontWeight = ea.ShelvedItems > 0 ? FontWeights.Bold : FontWeights.Normal;
		}

        /// <summary>
        /// Applies every stored event to the item dictionary, updates the shown list and counters,
        /// then empties eventCollection. For a known alarm id, Faulted and Removed go to every
        /// threshold of that alarm and other events go to the matching threshold or a new item; for
        /// an unknown alarm id only an ActiveEvent creates an item.
        /// </summary>
        private void MergeData()
        {
            lock (eventCollection)
            {
                if (eventCollection.Count > 0)
                {
                    int tWatchDog = 0, tActiveItems = 0, tAckedItems = 0, tFaultedItems = 0, tHiddenItems = 0;

                    lock (guidToItemDictionary)
                    {
                        foreach (var receivedItem in eventCollection)
                        {
                            if (guidToItemDictionary.ContainsKey(receivedItem.AlarmId))
                            {
                                Dictionary<int, AlarmSummaryItem> dictionary = guidToItemDictionary[receivedItem.AlarmId];
                                if (receivedItem.EventType == AlarmEventType.Faulted
                                    || receivedItem.EventType == AlarmEventType.Removed)
                                {
                                    foreach (var item in dictionary.Values)
                                    {
                                        UpdateItemWithId(item, receivedItem);
                                    }
                                    // Skips the threshold lookup, since the event has already been
                                    // applied to every threshold of this alarm.
                                    continue;
                                }

                                if (dictionary.ContainsKey(receivedItem.ThresholdIndex))
                                {
                                    UpdateItemWithId(dictionary[receivedItem.ThresholdIndex], receivedItem);
                                }
                                else
                                {
                                    AddEventToNewItem(receivedItem);
                                }
                            }
                            else
                            {
                                if (receivedItem.EventType == AlarmEventType.ActiveEvent)
                                {
                                    AddEventToNewItem(receivedItem);
                                }
                            }
                        }

                        lock (alarmList)
                        {
                            // Active, acked and faulted counts cover only the shown list.
                            foreach (var item in alarmList)
                            {
                                if (item.Appearance.IsActive)
                                {
                                    ++tActiveItems;
                                }
                                if (item.Appearance.IsAcked)
                                {
                                    ++tAckedItems;
                                }
                                if (item.Appearance.IsFaulted)
                                {
                                    ++tFaultedItems;
                                }
                                if (shelveGuids_.ContainsKey(item.GroupId) || shelveGuids_.ContainsKey(item.AlarmId))
                                {
                                    ++tHiddenItems;
                                }
                            }
                        }

                        // Shelved items in the full dictionary are added to the hidden count as
                        // well.
                        foreach (var dictionary in guidToItemDictionary.Values)
                        {
                            foreach (var item in dictionary.Values)
                            {
                                if (shelveGuids_.ContainsKey(item.GroupId) || shelveGuids_.ContainsKey(item.AlarmId))
                                {
                                    ++tHiddenItems;
                                }
                            }
                        }

                        tWatchDog = alarmList.Count;
                    }

                    if (Updated != null)
                    {
                        Updated(this, new AlarmSummaryUpdatedEventArgs(tWatchDog,
                            tActiveItems, tAckedItems, tFaultedItems, tHiddenItems));
                    }
                }

                // Cleared even when it was empty, so each response is merged only once.
                eventCollection.Clear();
            }

            //If filter on the fly is enabled we must refresh the list after each time we get updates.
            if (!filterOnTheFly_)
	            return;

	        ((PagedCollectionView)_dataGrid.ItemsSource).Refresh();
        }

	    #endregion

		#region Functions to start and stop timer

		/// <summary>
		/// Functions to calculate color from int.
		/// </summary>
		private void ConvertIntToARGB(int argb, out byte alpha, out byte red, out byte green, out byte blue)
		{
			// Splits a packed 32-bit colour into bytes with alpha in the highest byte: unchecked
			// 0xFF000000 gives alpha 255 and red, green and blue 0, an opaque black.
			alpha = (byte)((((uint)argb) >> 24) & 0xFF);	//Mask in case of signed int.
			red = (byte)((((uint)argb) >> 16) & 0xFF);
			green = (byte)((((uint)argb) >> 8) & 0xFF);
			blue = (byte)(argb & 0xFF);
		}
		/// <summary>
		/// Functions to calculate color from int.
		/// </summary>
		private Color ConvertIntToARGB(int argb)
		{
			byte alpha, red, green, blue;
			ConvertIntToARGB(argb, out alpha, out red, out green, out blue);

			return Color.FromArgb(alpha, red, green, blue);
		}

		/// <summary>
		/// Converts received priority configuration into priority mapping.
		/// </summary>
		private void OnGetPriorityConfigCompleted()
		{
            // Builds the shared PriorityMap once: if it already has titles, or no levels arrived,
            // it returns and the map is kept. Each level adds a background brush, a foreground
            // brush and a title under its Value.
            PriorityMap tPriorityMap = PriorityMap.Current;
            lock (tPriorityMap)
            {
			    if (tPriorityMap.Titles.Count != 0)
			    {
				    return;
			    }

                lock (priorityEventCollection)
                {
                    if (priorityEventCollection.Count <= 0)
                    {
                        return;
                    }

                    //Convert raw proirity configration received into priority mapping.
                    tPriorityMap.Clear();
                    foreach (var item in priorityEventCollection)
                    {
                        // A level with both colours 0 gets an opaque white background and an
                        // opaque black foreground, so it is not drawn fully transparent.
                        if (item.Background == 0 && item.Foreground == 0)
                        {
                            item.Background = unchecked((int)0xFFFFFFFF);
                            item.Foreground = unchecked((int)0xFF000000);
                        }

                        // An unnamed level uses its numeric value as its title, so 3 becomes "3".
                        if (string.IsNullOrEmpty(item.Name))
                        {
                            item.Name = item.Value.ToString();
                        }

                        tPriorityMap.BackgroundBrushes.Add(item.Value,
                            new SolidColorBrush(ConvertIntToARGB(item.Background)));
                        tPriorityMap.ForegroundBrushes.Add(item.Value,
                            new SolidColorBrush(ConvertIntToARGB(item.Foreground)));
                        tPriorityMap.Titles.Add(item.Value, item.Name);
                    }
                }
            }
		}

		/// <summary>
		/// Callback for alarm filtering completion (not used).
		/// </summary>
		private void OnGetAlarmFilterCompleted()
		{
		}

        /// <summary>
        /// Get a list of alarms' priority levels from alarm service.
        /// </summary>
		private void OnGetPriorityConfigurationCall()
        {
            // Logs that the request is under way, then starts the async call; the result arrives
            // in AlarmSummary_OnGetPriorityConfigurationCompleted.
            MessagePanel tLog = _messagePanel;
            String tLogString = Strings.strGettingPriorityConfiguration;
            LogType tLogType = LogType.DoNotLogDuplicates;
        	if (tLog != null)
				tLog.LogMessage(tLogString, tLogType);

            if(client != null)
			{
				try
				{
                    // Exceptions thrown while starting the call are logged here; later failures
                    // come back through the completion's Error.
                    client.GetPriorityConfigurationAsync();

				}
				catch (Exception e)
				{
                    LogErrorDescription(Strings.strCannotGetAlarmPriorityConfiguration
						+ Strings.strExceptionInfo + e.ToString(), true);
				}
			}
        }

        /// <summary>
        /// Get a list of alarms' definitions from alarm service.
        /// </summary>
        private void OnGetDefinitionCall()
        {
            MessagePanel tLog = _messagePanel;
            String tLogString = Strings.strGettingAlarmDefinitions;
            LogType tLogType = LogType.DoNotLogDuplicates;
            if (tLog != null)
                tLog.LogMessage(tLogString, tLogType);

            if (client != null)
            {
                try
                {
                    // Sends the serialized group id list, so only the definitions of subscribed
                    // groups come back.
                    client.GetAlarmDefinitionsAsync(AlarmGroupIds);
                }
                catch (Exception e)
                {
                    LogErrorDescription(Strings.strCannotGetAlarmDefinitions
                        + Strings.strExceptionInfo + e.ToString(), true);
                }
            }
        }

        /// <summary>
        /// Checks the alarm service for any new alarms.
        /// </summary>
        private void OnGetUpdatesCall()
		{
			if(client != null)
			{
				try
				{
					// A null checkpoint asks without one, as after Start or a subscription change;
					// otherwise the service gets the checkpoint from the last successful response.
					client.GetUpdatesAsync(AlarmGroupIds, oldCheckPointBytes);
				}
				catch (Exception e)
				{
					LogErrorDescription(Strings.strCannotGetAlarmDataUpdates
						+ Strings.strExceptionInfo + e.ToString(), true);
				}
			}

		}

		/// <summary>
		/// Starts timer interacting. Called after construction 
		/// or after Stop was called to resume downloats of updates.
		/// <param name="dispatcher>
		/// Dispatcher to use for interactions with alarm DataSource.
		/// </param>
		/// </summary>
		public void Start(Dispatcher dispatcher)
		{
			// Uses the endpoint address from the application configuration.
			Start(dispatcher, null);
		}

		/// <summary>
		/// Starts timer interacting. Called after construction or 
		/// after Stop was called to resume downloats of updates.
		/// </summary>
        /// <param name="dispatcher">
        /// Dispatcher to use for interactions with alarm DataSource.
		/// </param>
		/// <param name="remoteAddress">Location of the Alarm SoapWebService, if not provided
		/// alarm web client endpoint will be read from configuration of the application.
		/// </param>
		public void Start(Dispatcher dispatcher, string remoteAddress)
		{
		    // Keeps the dispatcher for posting events, resets the state machine to
		    // RequestPriorityLevels, builds a new service client, starts the 250 ms timer and
		    // binds the grid to a view over alarmList sorted by ActiveTime, newest first.
		    this.dispatcher_ = dispatcher;

			//Put state machine to first state.
		    lock (stateManager)
			{
				stateManager.CurrentState = AlarmStateHolder.AlarmState.RequestPriorityLevels;
			}

			//Make client for alarm web server.
			try
			{
			    // A given address overrides the configured one while keeping the endpoint
			    // configuration named by ALARM_WEB_SERVICE_CONFIGURATION_ID.
			    if (remoteAddress != null)
			    {
			        client = new AlarmSoapWebService.ServiceSoapClient(ALARM_WEB_SERVICE_CONFIGURATION_ID,
			                                                           remoteAddress);
			    }
			    else
			    {
			        client = new AlarmSoapWebService.ServiceSoapClient(ALARM_WEB_SERVICE_CONFIGURATION_ID);
			    }

			    ((System.ServiceModel.IContextChannel) client.InnerChannel).OperationTimeout =
			        new TimeSpan(0, 0, ALARM_WEB_SERVICE_TIMEOUT_IN_S);

				// Completions are hooked here and unhooked in Stop, and each Start makes a new
				// client.
				client.GetUpdatesCompleted += AlarmSummary_OnGetUpdatesCompleted;
				client.GetPriorityConfigurationCompleted += AlarmSummary_OnGetPriorityConfigurationCompleted;
				client.GetAlarmDefinitionsCompleted += AlarmSummary_OnGetAlarmDefinitionsCompleted;
				client.AckCompleted += AlarmSummary_OnAckCompleted;

			}
			catch (Exception e)
			{
				// When a handler is attached, the failure is posted and Start returns before the
				// timer starts.
				if (ErrorOccurred != null)
				{
					this.dispatcher_.BeginInvoke(ErrorOccurred, this,
                        new AlarmSummaryErrorEventArgs(Strings.strFailedToConfigureWebServiceClient + e.Message, false));
					return;
				}
			}

			//Start timer tick.
			lock (timer)
			{
				StopTimer();

				timer.Interval = TimeSpan.FromMilliseconds(250);
				// Removing the handler before adding it keeps a single Tick subscription when
				// Start runs more than once.
				timer.Tick -= OnTimerTick;
				timer.Tick += OnTimerTick;
				timer.Start();
			}

			// Bind to collection.
		    _dataGrid.ItemsSource = new PagedCollectionView(alarmList);

            //By default sort by time.
            ((PagedCollectionView)_dataGrid.ItemsSource).SortDescriptions.Add(
                new SortDescription { PropertyName = "ActiveTime", Direction = ListSortDirection.Descending });
		}

        private void AlarmSummary_OnSuccessfullOperation(AlarmSummary sender, AlarmSummarySuccessfulOperationEventArgs ea)
        {
            // Success messages are logged every time, duplicates included.
            _messagePanel.LogMessage(ea.Message, LogType.LogAlways);
        }

        /// <summary>
        /// Updates connection state after data received or cannot not get updates.
        /// </summary>
        private void AlarmSummary_OnErrorOccurred(AlarmSummary sender, AlarmSummaryErrorEventArgs ea)
        {
            // Switches the status to error and shows the cross; periodic errors use
            // DoNotLogDuplicates, so a poll failing every tick does not flood the message panel,
            // while one-off errors always log.
            _status.Text = Strings.strError;
            ErrorCross.Visibility = Visibility.Visible;

            _messagePanel.LogMessage(ea.Description, ea.IsPeriodic ? LogType.DoNotLogDuplicates : LogType.LogAlways);
        }

        private void AlarmSummary_OnDataReceived(AlarmSummary sender, AlarmSummaryDataReceivedEventArgs ea)
        {
            // Only the first response after an error, or the very first one, changes the status,
            // hides the error cross and logs that the server is online.
            if(String.CompareOrdinal(_status.Text, Strings.strOnlineStatus) != 0)
            {
                _status.Text = Strings.strOnlineStatus;
                ErrorCross.Visibility = Visibility.Collapsed;
                _messagePanel.LogMessage(Strings.strAlarmServerIsOnline, LogType.DoNotLogDuplicates);
            }
        }

    	private void StartTimer()
		{
            if (timer.IsEnabled)
			{
				return;
			}

            timer.Start();
		}
		
        /// <summary>
        /// Stop timer.
        /// </summary>
		private void StopTimer()
        {            
            if (timer.IsEnabled)
			{
                timer.Stop();
			}
        }

		/// <summary>
		/// Stops timer interacting. Called at control 
		/// destruction or to pause downloads of updates.
		/// </summary>
		public void Stop()
        {
			//Clean up handlers.
			if (client != null)
			{
				// With the completions unhooked, responses to calls already in flight no longer
				// reach this control or change its state.
				client.GetUpdatesCompleted -= AlarmSummary_OnGetUpdatesCompleted;
				client.GetAlarmDefinitionsCompleted -= AlarmSummary_OnGetAlarmDefinitionsCompleted;
				client.GetPriorityConfigurationCompleted -= AlarmSummary_OnGetPriorityConfigurationCompleted;
				client.AckCompleted -= AlarmSummary_OnAckCompleted;
			}

			//Stop timer tick.
			lock (timer)
			{
				StopTimer();
			}
        }

		private void CalculateItemsLayout()
        {
            // Gives the message column the width the other columns leave, less 20. Example: a 796
            // px grid whose other columns add up to 600 gives the message column 176; if the
            // result is 0 or less, the column keeps its width.
            double width = 0;
            DataGridColumn messageColumn = null;
            foreach (DataGridColumn dataGridColumn in _dataGrid.Columns)
            {
                // The message column is found by header text, so this relies on the header set in
                // the constructor.
                if (String.CompareOrdinal(dataGridColumn.Header as String, Strings.strMessageHeader) == 0)
                {
                    messageColumn = dataGridColumn;
                    continue;
                }

                width += dataGridColumn.Width.Value;
            }

            if (messageColumn != null)
            {
                double i = _dataGrid.Width - width - 20;
                if (i > 0)
                    messageColumn.Width = new DataGridLength(i);
            }
		}

		#endregion

        private void ShelveSelectedAlarms()
        {
            // Shelves the alarm id of each selected item; an already shelved id is reported
            // instead of added, and the list is rebuilt once at the end if anything changed.
            if (_dataGrid.SelectedItems == null || _dataGrid.SelectedItems.Count <= 0)
            {
                return;
            }

        	var tChangedItem = false;
        	foreach(AlarmSummaryItem item in _dataGrid.SelectedItems)
            {
				lock (shelveGuids_)
				{
					if (!shelveGuids_.ContainsKey(item.AlarmId))
					{
						// Only the alarm id is added, so other alarms of the same group stay
						// visible.
						shelveGuids_.Add(item.AlarmId, 1);
						tChangedItem = true;
					}
					else
					{
						_messagePanel.LogMessage(String.Format(Strings.strCannotAddAlarmAlreadyShelved, item.AlarmId), LogType.LogAlways);
					}
				}
            }

        	if (tChangedItem)
			{
                OnShelvingUpdated();
			}
        }

        private void Shelve(AlarmSummaryItem item)
        {
            //Store data gloabally for use in timer tick.
            bool tChangedItem = false;
            // Single-item version used by a row's shelve button, with the same duplicate check and
            // rebuild.
            lock (shelveGuids_)
            {
                if (!shelveGuids_.ContainsKey(item.AlarmId))
                {
                    shelveGuids_.Add(item.AlarmId, 1);
                    tChangedItem = true;
                }
                else
                {
                    _messagePanel.LogMessage(String.Format(Strings.strCannotAddAlarmAlreadyShelved, item.AlarmId), LogType.LogAlways);
                }
            }

            if (tChangedItem)
            {
                OnShelvingUpdated();
            }
        }

        private void Ack(AlarmSummaryItem item, String comment)
        {
            //Build collection with alarm.
            var pack = new AckSignalList();
            // The signal carries the alarm, group and threshold plus both active event ids
            // recorded by the last ActiveEvent.
            pack.Add(new AckSignal
            {
                AlarmId = item.AlarmId,
                GroupId = item.GroupId,
                PrimaryAckedAlarmEventId = item.PrimaryActiveEventId,
                SecondaryAckedAlarmEventId = item.SecondaryActiveEventId,
                ThresholdIndex = item.ThresholdIndex,
            });

            // The button stays disabled until AckCompleted clears the flag and a timer tick
            // re-enables it.
            isAckingInProgress_ = true;
            _ackButton.IsEnabled = false;
            //Call alarm source web service for ack.
            if (client != null)
            {
                client.AckAsync(pack.Serialize(), comment, UserName);
            }
        }

        private void AlarmSummary_OnAckCommentEntered(IList itemList, String comment)
        {
            // The cast selects the list overload, which sends all the given items in one request.
            Ack((IEnumerable)itemList, comment);
        }

        private void Ack(IEnumerable itemList, String comment)
        {
            //Build collection with list items.
            var pack = new AckSignalList();
			// Every element must be an AlarmSummaryItem, since the foreach casts each one; all go
			// in a single AckAsync request with the same comment and UserName.
			foreach (AlarmSummaryItem item in itemList)
            {
                pack.Add(new AckSignal
                             {
                                 AlarmId = item.AlarmId,
                                 GroupId = item.GroupId,
                                 PrimaryAckedAlarmEventId = item.PrimaryActiveEventId,
                                 SecondaryAckedAlarmEventId = item.SecondaryActiveEventId,
                                 ThresholdIndex = item.ThresholdIndex,
                             });
            }

            isAckingInProgress_ = true;
            _ackButton.IsEnabled = false;
            //Call alarm source web service for ack.
            if (client != null)
            {
                client.AckAsync(pack.Serialize(), comment, UserName);
            }
        }

        private void LoadFilterConfig(AlarmFilter filter)
        {
            // Hands the priority levels to the dialog only once, then opens it on a new
            // AlarmFilter: one titled with the placeholder text, or one built from the given
            // filter.
            if (!_filterDialog.IsPriorityLevelsInitialized)
            {
                _filterDialog.PriorityLevels = priorityEventCollection;
            }

            //Fill dialog with current filter or empty filter.
            if (filter == null)
            {
                _filterDialog.DataContext = new AlarmFilter(Strings.strEnterFilterName, priorityEventCollection);
            }
            else
            {
                _filterDialog.DataContext = new AlarmFilter(filter);
            }

            _filterDialog.Show();
        }

        private void AlarmSummary_OnFilterEdited(MenuItemDefinition item)
        {
            _filterMenu.Hide();
            // Opens the editor for the saved filter whose title matches the menu text.
            LoadFilterConfig(alarmFilters_[item.Text]);
        }

        private void AlarmSummary_OnFilterDeleted(MenuItemDefinition item)
        {
            _rootShade.Visibility = Visibility.Collapsed;

            _filterMenu.Hide();

            // The filter is removed and the filter file rewritten; the shown list is rebuilt only
            // when the deleted filter was the current one, which is then cleared.
            bool deleted = alarmFilters_.Remove(item.Text);
            
            SaveFilters();

            if (currentAlarmFilter_ == null || !currentAlarmFilter_.Title.Equals(item.Text))
                return;

            currentAlarmFilter_ = null;

            FillSortListWithDefinitionDetails();
        }

        private void AlarmSummary_OnQuickFilterChanged(string value)
        {
            // Every change of the quick filter text rebuilds the whole shown list.
            quickFilterText_ = value;
            FillSortListWithDefinitionDetails();
        }

        private bool AlarmSummary_OnFilterChanged(AlarmFilter filter)
        {
            // A filter saved under the placeholder title gets " 1" appended. A filter with the
            // same title replaces the stored one, the list is saved, the filter becomes current
            // and the shown list is rebuilt; the result is always true.
            if (string.CompareOrdinal(filter.Title, Strings.strEnterFilterName) == 0)
            {
                filter.Title = filter.Title + " 1";
            }

            if (alarmFilters_.ContainsKey(filter.Title))
            {
                alarmFilters_.Remove(filter.Title);
                alarmFilters_.Add(filter.Title, filter);
            }
            else
            {
                alarmFilters_.Add(filter.Title, filter);
            }

            SaveFilters();

            currentAlarmFilter_ = filter;

            FillSortListWithDefinitionDetails();

            return true;
        }

		private void OnShelveItemClick(object sender, RoutedEventArgs e)
		{
		    // The row's item is the button's DataContext; a click from anything else, or without
		    // an item, is ignored.
		    Button tButton = sender as Button;

		    AlarmSummaryItem item = tButton != null ? tButton.DataContext as AlarmSummaryItem : null;

		    if (item == null)
		    {
		        return;
		    }

		    Shelve(item);
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
		    // Acks the row's item with an empty comment.
		    Button tButton = sender as Button;

		    AlarmSummaryItem item = tButton != null ? tButton.DataContext as AlarmSummaryItem : null;

		    if (item == null)
		    {
		        return;
		    }

		    Ack(item, String.Empty);
		}

		private void OnDataGridKeyDown(object sender, KeyEventArgs e)
		{
            // Keys act only with a selection: A acks all selected items without a comment, B
            // shelves them, and other keys do nothing.
            AlarmSummaryItem item = _dataGrid.SelectedItem as AlarmSummaryItem;
            if (item == null)
            {
                return;
            }

			switch (e.Key)
			{
				case Key.A:
					Ack(_dataGrid.SelectedItems, String.Empty);
					break;
				case Key.B:
					ShelveSelectedAlarms();
					break;
			}
		}

        private String BuildConfigFolderName()
        {
            // Per-control folder name built from the first 8 characters of the Id Guid and its
            // hash code, so each Id has its own stored filters, view and subscriptions.
            return String.Format(ResourceStrings.LookupString(40006), Id_.ToString().Substring(0, 8), Id_.GetHashCode());
        }

        private String BuildSubscriptionConfigDirectory()
        {
            // Subscriptions are stored one level below the filter and view files, in the Cfg
            // folder.
            return System.IO.Path.Combine(ResourceStrings.LookupString(40016), BuildConfigFolderName(), ALARM_ENTRY_CONFIGURATION_FILENAME);
        }

        private void AlarmSummary_OnSubscriptionConfigOpenPanelClosed(FilePanel sender, FilePanelClosedEventArgs ea)
        {
            // Loads a saved subscription: the file holds two strings written by the save handler,
            // the group id list and then the shelved id list, read back in that order. The shelved
            // set is replaced, and the group list goes through the subscription-updated path,
            // which clears items and refetches definitions. An empty file name loads nothing.
            _rootShade.Visibility = Visibility.Collapsed;

            if (ea.FileName.Length <= 0)
                return;

            var idList = new SerializableGuidList();
            var hiddenList = new SerializableGuidList();

            try
            {
                var cfgManager = new ConfigFileManager(BuildSubscriptionConfigDirectory());
                byte[] buffer = cfgManager.LoadConfig(ea.FileName);

                using (var ms = new MemoryStream(buffer))
                {
                    using (var br = new BinaryReader(ms))
                    {
                        idList.Deserialize(br.ReadString());
                        hiddenList.Deserialize(br.ReadString());
                    }
                }

                _messagePanel.LogMessage(String.Format(Strings.strSubscriptionLoaded, idList.Count), LogType.LogAlways);
                _messagePanel.LogMessage(String.Format(Strings.strShelvedIdsLoaded, hiddenList.Count), LogType.LogAlways);

                lock (shelveGuids_)
                {
                    shelveGuids_.Clear();

                    foreach (var shelved in hiddenList)
                    {
                        // Loaded ids are stored with the value 1, as shelving elsewhere in this
                        // control does.
                        shelveGuids_.Add(shelved, 1);
                    }
                }

                var e = new SubscriptionUpdatedEventArgs();
                e.AlarmGroupIds = idList;
                // Called directly with a null sender to reuse the reset-and-refetch path.
                AlarmSummary_OnSubscriptionUpdated(null, e);
            }
            catch (FileNotFoundException)
            {
                // A missing file only logs that no subscription was loaded.
                _messagePanel.LogMessage(Strings.strNoSubscriptionLoaded, LogType.LogAlways);
            }
            catch (Exception e)
            {
                _messagePanel.LogMessage(Strings.strCannotLoadSubscription + Strings.strExceptionInfo + e.Message, LogType.LogAlways);
            }
        }

        private void AlarmSummary_OnSubscriptionConfigLoad()
        {
            // Shows the shade and opens the load panel on the same subscription folder the save
            // panel uses.
            _rootShade.Visibility = Visibility.Visible;
            _subscriptionConfigOpenPanel.Show(FilePanelType.Load,
                System.IO.Path.Combine(ResourceStrings.LookupString(40016), BuildConfigFolderName(), ALARM_ENTRY_CONFIGURATION_FILENAME));
        }

        private void AlarmSummary_OnSubscriptionConfigSavePanelClosed(FilePanel sender, FilePanelClosedEventArgs ea)
        {
            // Writes the current group id list and the shelved ids as two length-prefixed strings
            // with BinaryWriter, in the order the load handler reads them; an empty file name
            // writes nothing.
            _rootShade.Visibility = Visibility.Collapsed;

            if (ea.FileName.Length <= 0)
                return;

            var idList = new SerializableGuidList();
            idList.Deserialize(AlarmGroupIds);
            var hiddenList = new SerializableGuidList();

            lock (shelveGuids_)
            {
                foreach (Guid shelved in shelveGuids_.Keys)
                {
                    hiddenList.Add(shelved);
                }
            }

            try
            {
                ConfigFileManager cfgManager = new ConfigFileManager(BuildSubscriptionConfigDirectory());

                using (var ms = new MemoryStream())
                {
                    using (var bw = new BinaryWriter(ms))
                    {
                        bw.Write(idList.Serialize());
                        bw.Write(hiddenList.Serialize());

                        bw.Flush();

                        // The stream is flushed and rewound before the copy, so the buffer holds
                        // the whole stream; a 40-byte stream gives a 40-byte buffer.
                        var buffer = new byte[ms.Length];

                        ms.Seek(0, SeekOrigin.Begin);
                        ms.Read(buffer, 0, (int)ms.Length);

                        cfgManager.SaveConfig(ea.FileName, buffer);
                    }
                }

                _messagePanel.LogMessage(String.Format(Strings.strSubscriptionSaved, idList.Count), LogType.LogAlways);
                _messagePanel.LogMessage(String.Format(Strings.strShelvedIdsSaved, hiddenList.Count), LogType.LogAlways);
            }
            catch (Exception e)
            {
                _messagePanel.LogMessage(Strings.strCannotSaveSubscription + Strings.strExceptionInfo + e.Message, LogType.LogAlways);
            }
        }

        private void AlarmSummary_OnSubscriptionConfigSave()
        {
            _rootShade.Visibility = Visibility.Visible;
            _subscriptionConfigSavePanel.Show(FilePanelType.Save,
                System.IO.Path.Combine(ResourceStrings.LookupString(40016), BuildConfigFolderName(), ALARM_ENTRY_CONFIGURATION_FILENAME));
        }

        private void LoadView()
        {
            // Starts from a default ViewConfiguration, so a missing or unreadable file still
            // leaves settings to apply below, and only the outcome is logged.
            var viewConfigurationList = new ViewConfiguration();
            try
            {
                var cfgManager = new ConfigFileManager(System.IO.Path.Combine(ResourceStrings.LookupString(40016), BuildConfigFolderName()));
                viewConfigurationList.Deserialize(cfgManager.LoadConfig(VIEW_CONFIGURATION_FILENAME));

                _messagePanel.LogMessage(Strings.strViewConfigurationLoaded, LogType.LogAlways);
            }
            catch (FileNotFoundException)
            {
                _messagePanel.LogMessage(Strings.strNoViewConfigurationLoaded, LogType.LogAlways);
            }
            catch (Exception e)
            {
                _messagePanel.LogMessage(Strings.strCannotLoadViewConfiguration + Strings.strExceptionInfo + e.Message, LogType.LogAlways);
            }

            // Set through the property, so loading with sort on the fly enabled refreshes the
            // grid's view immediately.
            isSortOnTheFly = viewConfigurationList.IsSortOnTheFly;
            _alarmDetailPanel.DefinitionDetails.Visibility = viewConfigurationList.IsAlarmDefinition ? Visibility.Visible : Visibility.Collapsed;
            _alarmDetailPanel.StateDetails.Visibility = viewConfigurationList.IsAlarmState ? Visibility.Visible : Visibility.Collapsed;
            _alarmDetailPanel.AckDetails.Visibility = viewConfigurationList.IsAlarmAck ? Visibility.Visible : Visibility.Collapsed;
            _messagePanel.Visibility = viewConfigurationList.IsMessagePanel ? Visibility.Visible : Visibility.Collapsed;
        }

        private void SaveView()
        {
            // Captures the sort flag and panel visibilities and writes them to the view file;
            // failures are only logged.
            var viewConfigurationList = new ViewConfiguration
                                     {
                                         IsSortOnTheFly = isSortOnTheFly,
                                         IsAlarmDefinition = _alarmDetailPanel.DefinitionDetails.Visibility == Visibility.Visible,
                                         IsAlarmState = _alarmDetailPanel.StateDetails.Visibility == Visibility.Visible,
                                         IsAlarmAck = _alarmDetailPanel.AckDetails.Visibility == Visibility.Visible,
                                         IsMessagePanel = _messagePanel.Visibility == Visibility.Visible
                                     };

            try
            {
                var cfgManager = new ConfigFileManager(System.IO.Path.Combine(ResourceStrings.LookupString(40016), BuildConfigFolderName()));
                cfgManager.SaveConfig(VIEW_CONFIGURATION_FILENAME, viewConfigurationList.Serialize());

                _messagePanel.LogMessage(Strings.strViewConfigurationSaved, LogType.LogAlways);
            }
            catch (Exception e)
            {
                _messagePanel.LogMessage(Strings.strCannotSaveViewConfiguration + Strings.strExceptionInfo + e.Message, LogType.LogAlways);
            }
        }

        private void LoadFilters()
        {
            // On a missing or unreadable file the list stays empty, so the stored filters end up
            // cleared.
            var filterList = new AlarmFilterList();
            try
            {
                var cfgManager = new ConfigFileManager(System.IO.Path.Combine(ResourceStrings.LookupString(40016), BuildConfigFolderName()));
                filterList.Deserialize(cfgManager.LoadConfig(ALARM_FILTERS_CONFIGURATION_FILENAME));

                _messagePanel.LogMessage(String.Format(Strings.strAlarmFiltersLoaded, filterList.Count), LogType.LogAlways);
            }
            catch (FileNotFoundException)
            {
                _messagePanel.LogMessage(Strings.strNoAlarmFiltersLoaded, LogType.LogAlways);
            }
            catch (Exception e)
            {
                _messagePanel.LogMessage(Strings.strCannotLoadAlarmFilters + Strings.strExceptionInfo + e.Message, LogType.LogAlways);
            }

            lock (alarmFilters_)
            {
                alarmFilters_.Clear();

                foreach (var filter in filterList)
                {
                    alarmFilters_.Add(filter.Title, filter);
                }
            }
        }

        private void SaveFilters()
        {
            // Writes every stored filter to the filter file; called after each add, replace or
            // delete.
            var filterList = new AlarmFilterList();
            lock (alarmFilters_)
            {
                foreach (AlarmFilter filter in alarmFilters_.Values)
                {
                    filterList.Add(filter);
                }
            }

            try
            {
                var cfgManager = new ConfigFileManager(System.IO.Path.Combine(ResourceStrings.LookupString(40016), BuildConfigFolderName()));
                cfgManager.SaveConfig(ALARM_FILTERS_CONFIGURATION_FILENAME, filterList.Serialize());

                _messagePanel.LogMessage(String.Format(Strings.strAlarmFiltersSaved, filterList.Count), LogType.LogAlways);
            }
            catch (Exception e)
            {
                _messagePanel.LogMessage(Strings.strCannotSaveAlarmFilters + Strings.strExceptionInfo + e.Message, LogType.LogAlways);
            }
        }

		private bool ShowMenu(Button sender, Menu menu)
		{
			// Returns false when the menu is already open, so callers skip rebuilding it.
			// Otherwise the menu is placed 4 px below the button in the coordinates of the menu's
			// parent Canvas: a button 24 px tall puts the menu top 28 px below the button top.
			if (menu.Visibility == Visibility.Visible)
			{
				return false;
			}

			// The menu's parent must be a Canvas, since Canvas.Top and Canvas.Left position it.
			GeneralTransform tTransform = sender.TransformToVisual(menu.Parent as Canvas);
			Point tPoint = tTransform.Transform(new Point(0, sender.ActualHeight + 4));

		    menu.SetValue(Canvas.TopProperty, tPoint.Y);
		    menu.SetValue(Canvas.LeftProperty, tPoint.X);
			
			_rootShade.Visibility = Visibility.Visible;

			return true;
		}

        private void OnDetailsButtonClick(object sender, RoutedEventArgs e)
        {
            if (!ShowMenu(_viewButton, _viewMenu))
            {
                return;
            }

            // Entries are matched back by their text in AlarmSummary_OnViewMenuSelected, so the
            // texts here and there must stay the same; check marks reflect the current settings.
            var tMenuList = new List<MenuItemDefinition>
                 	{
                 		new MenuItemDefinition
                 			{
                 				IsChecked = isSortOnTheFly,
                 				IsEditable = false,
                 				Text = Strings.strSortOnTheFly,
                 			},
                 		new MenuItemDefinition
                 			{
                 				IsSeparator = true,
                 			},
                 		new MenuItemDefinition
                 			{
                 				IsChecked = _alarmDetailPanel.DefinitionDetails.Visibility == Visibility.Visible,
                 				IsEditable = false,
                 				Text = Strings.strShowAlarmDefinitionDetails,
                 			},
                 		new MenuItemDefinition
                 			{
                 				IsChecked = _alarmDetailPanel.StateDetails.Visibility == Visibility.Visible,
                 				IsEditable = false,
                 				Text = Strings.strShowAlarmStateDetails,
                 			},
                 		new MenuItemDefinition
                 			{
                 				IsChecked = _alarmDetailPanel.AckDetails.Visibility == Visibility.Visible,
                 				IsEditable = false,
                 				Text = Strings.strShowAlarmAckDetails,
                 			},
                 		new MenuItemDefinition
                 			{
                 				IsSeparator = true,
                 			},
                 		new MenuItemDefinition
                 			{
                 				IsChecked = _messagePanel.Visibility == Visibility.Visible,
                 				IsEditable = false,
                 				Text = Strings.strShowMessagePanel,
                 			},
                 	};

            _viewMenu.MenuItemDefinitions = tMenuList;
            _viewMenu.Show();
        }

        private void OnShelvingButtonClick(object sender, RoutedEventArgs e)
        {
            if (!ShowMenu(_alarmsButton, _alarmsMenu))
            {
                return;
            }

            // Entries are routed by their text in AlarmSummary_OnAlarmsMenuSelected; the
            // separators carry no text.
            var tMenuList = new List<MenuItemDefinition>
                 	{
                 		new MenuItemDefinition
                 			{
                 				IsChecked = false,
                 				IsEditable = false,
                 				Text = Strings.strOrganizeSubscriptions,
                 			},
                 		new MenuItemDefinition
                 			{
                 				IsSeparator = true,
                 			},

                 		new MenuItemDefinition
                 			{
                 				IsChecked = false,
                 				IsEditable = false,
                 				Text = Strings.strShelveSelected,
                 			},
                 		new MenuItemDefinition
                 			{
                 				IsChecked = false,
                 				IsEditable = false,
                 				Text = Strings.strOrganizeShelving,
                 			},

                 		new MenuItemDefinition
                 			{
                 				IsSeparator = true,
                 			},

                 		new MenuItemDefinition
                 			{
                 				IsChecked = false,
                 				IsEditable = false,
                 				Text = Strings.strLoadConfiguration,
                 			},
                 		new MenuItemDefinition
                 			{
                 				IsChecked = false,
                 				IsEditable = false,
                 				Text = Strings.strSaveConfiguration,
                 			},
                 	};

            _alarmsMenu.MenuItemDefinitions = tMenuList;
            _alarmsMenu.Show();
        }

	    private void AlarmSummary_OnViewMenuSelected(MenuItemDefinition e)
	    {
	        // Toggles the setting matching the item text; any other item returns without saving.
	        // Each change is saved and the layout adjusted, since showing or hiding the message
	        // panel changes row heights.
	        _rootShade.Visibility = Visibility.Collapsed;

            if (string.CompareOrdinal(e.Text, Strings.strSortOnTheFly) == 0)
            {
                isSortOnTheFly = !isSortOnTheFly;
            }
            else if (string.CompareOrdinal(e.Text, Strings.strShowAlarmDefinitionDetails) == 0)
            {
                _alarmDetailPanel.DefinitionDetails.Visibility =
                    _alarmDetailPanel.DefinitionDetails.Visibility == Visibility.Visible
                    ? Visibility.Collapsed : Visibility.Visible;
            }
            else if (string.CompareOrdinal(e.Text, Strings.strShowAlarmStateDetails) == 0)
            {
                _alarmDetailPanel.StateDetails.Visibility =
                    _alarmDetailPanel.StateDetails.Visibility == Visibility.Visible
                    ? Visibility.Collapsed : Visibility.Visible;
            }
            else if (string.CompareOrdinal(e.Text, Strings.strShowAlarmAckDetails) == 0)
            {
                _alarmDetailPanel.AckDetails.Visibility =
                    _alarmDetailPanel.AckDetails.Visibility == Visibility.Visible
                    ? Visibility.Collapsed : Visibility.Visible;
            }
            else if (string.CompareOrdinal(e.Text, Strings.strShowMessagePanel) == 0)
            {
                _messagePanel.Visibility =
                    _messagePanel.Visibility == Visibility.Visible
                    ? Visibility.Collapsed : Visibility.Visible;
            }
            else 
                return;

            SaveView();

            AdjustSizes();
	    }

	    private void OnFilterButtonClick(object sender, RoutedEventArgs e)
        {
            if (!ShowMenu(_filterButton, _filterMenu))
            {
                return;
            }

            // One editable entry per saved filter, checked when it is the current filter, followed
            // by the add-filter entry.
            var tMenuList = new List<MenuItemDefinition>();
            foreach (String tKey in alarmFilters_.Keys)
            {
                AlarmFilter tItem = alarmFilters_[tKey];
                tMenuList.Add(new MenuItemDefinition
								{
									IsChecked = currentAlarmFilter_ == tItem,
									IsEditable = true,
									Text = tItem.Title,
								});
            }

            tMenuList.Add(new MenuItemDefinition
            				{
            					IsChecked = false,
            					IsEditable = false,
            					Text = Strings.strAddFilter,
            				});

            _filterMenu.MenuItemDefinitions = tMenuList;
            _filterMenu.Show();
        }
        private void OnAckButtonClick(object sender, RoutedEventArgs e)
        {
            if (!ShowMenu(_ackButton, _ackMenu))
            {
                return;
            }

            // Four ack choices, routed by their text in AlarmSummary_OnAckMenuSelected.
            var tMenuList = new List<MenuItemDefinition>
                 	{
                 		new MenuItemDefinition
                 			{
                 				IsChecked = false,
                 				IsEditable = false,
                 				Text = Strings.strAckSelected,
                 			},
                 		new MenuItemDefinition
                 			{
                 				IsChecked = false,
                 				IsEditable = false,
                 				Text = Strings.strAckSelectedWithComment,
                 			},
                 		new MenuItemDefinition
                 			{
                 				IsChecked = false,
                 				IsEditable = false,
                 				Text = Strings.strAckAll,
                 			},
                 		new MenuItemDefinition
                 			{
                 				IsChecked = false,
                 				IsEditable = false,
                 				Text = Strings.strAckAllWithComment,
                 			},
                 	};

            _ackMenu.MenuItemDefinitions = tMenuList;
            _ackMenu.Show();
        }

		private void AlarmSummary_OnFilterSelected(MenuItemDefinition e)
		{
            _rootShade.Visibility = Visibility.Collapsed;

			// The add entry opens the filter editor on a new filter; any other entry toggles that
			// filter, so picking the checked one clears the filter and picking another makes it
			// current.
			if (e.Text.Equals(Strings.strAddFilter, StringComparison.Ordinal))
			{
				LoadFilterConfig(null);
				return;
			}

            AlarmFilter tCurrentFilter = alarmFilters_[e.Text];
            currentAlarmFilter_ = e.IsChecked ? null : tCurrentFilter; // Un-check => set to null.
            FillSortListWithDefinitionDetails();
		}

        private void AlarmSummary_OnAckMenuSelected(MenuItemDefinition e)
		{
            _rootShade.Visibility = Visibility.Collapsed;

            // Selected acks use the grid's selected items; all acks use its ItemsSource, the view
            // over the shown list, so filtered-out and shelved items are not acked. The comment
            // variants open the comment box, whose entry later calls Ack.
            if (string.CompareOrdinal(e.Text, Strings.strAckSelected) == 0)
            {
                Ack(_dataGrid.SelectedItems, String.Empty);
                return;
            }

            if (string.CompareOrdinal(e.Text, Strings.strAckAll) == 0)
            {
                Ack(_dataGrid.ItemsSource, String.Empty);
            }

		    if (string.CompareOrdinal(e.Text, Strings.strAckSelectedWithComment) == 0)
		    {
                _ackCommentBox.Show(_dataGrid.SelectedItems);
                return;
		    }
            
            if (string.CompareOrdinal(e.Text, Strings.strAckAllWithComment) == 0)
            {
                _ackCommentBox.Show(_dataGrid.ItemsSource);
                return;
            }
		}

        private void AlarmSummary_OnAlarmsMenuSelected(MenuItemDefinition e)
        {
            _rootShade.Visibility = Visibility.Collapsed;

            // Routes each alarms-menu entry by its text to the subscription panel, the
            // subscription save or load panel, the shelving panel or ShelveSelectedAlarms.
            if (string.CompareOrdinal(e.Text, Strings.strOrganizeSubscriptions) == 0)
            {
                _subscriptionPanel.Show(AlarmGroupIds);
                return;
            }

            if (string.CompareOrdinal(e.Text, Strings.strSaveConfiguration) == 0)
            {
                AlarmSummary_OnSubscriptionConfigSave();
                return;
            }
            
            if (string.CompareOrdinal(e.Text, Strings.strLoadConfiguration) == 0)
            {
                AlarmSummary_OnSubscriptionConfigLoad();
                return;
            }

            if (string.CompareOrdinal(e.Text, Strings.strOrganizeShelving) == 0)
            {
                _shelvingPanel.Show();
                return;
            }

            if (string.CompareOrdinal(e.Text, Strings.strShelveSelected) == 0)
            {
                ShelveSelectedAlarms();
                return;
            }
        }
	}
}
