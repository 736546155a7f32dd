/*
 * Lets an operator choose which alarm groups and alarms are shelved. Show builds a fresh two-level
 * tree from GroupDefinitions and checks each node whose id is already a key of ShelvedGuids. The
 * checkboxes then edit IsChecked directly, and the quick filter hides and expands tree containers
 * once its text settles. OK copies every node's checked state into ShelvedGuids, hides the panel
 * and raises ShelvingUpdated. Cancel only hides, and Clear All only unchecks, so nothing reaches
 * the dictionary until OK.
 */
namespace MisaLio.Client.Alarm
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    using MisaLio.Common.Dto.Alarm;

    /// <summary>
    /// Alarm selection panel that resides in AlarmsEventsConfigurationNotification.
    /// </summary>
    [System.ComponentModel.DesignTimeVisibleAttribute(false)]
    public partial class ShelvingPanel : UserControl
    {       
        // Nodes that are defined as the top level contain all of the definitions 
        // for a current group.
        private List<GroupDefinitionNode> _nodes = new List<GroupDefinitionNode>();

        /// <summary>
        /// Invoked with no arguments, so listeners must read ShelvedGuids themselves.
        /// </summary>
        private ShelvingUpdatedHandler _shelvingUpdatedEvent;

        /// <summary>
        /// Event handler that fires when alarm ShelvingUpdatedHandler changes.
        /// </summary>
        public event ShelvingUpdatedHandler ShelvingUpdated
        {
            add
            {
                this._shelvingUpdatedEvent += value;
            }
            remove
            {
                this._shelvingUpdatedEvent -= value;
            }
        }

        /// <summary>
        /// Gets or sets the defined groups list.
        /// </summary>
        public GroupDefinitionItemList GroupDefinitions
        {
            get { return this._groupDefinitions; }
            set { this._groupDefinitions = value; }
        }

        private GroupDefinitionItemList _groupDefinitions;

        /// <summary>
        /// Gets or sets the shelved Guids.
        /// </summary>
        public Dictionary<System.Guid, int> ShelvedGuids
        {
            get { return this._shelvedGuids; }
            set { this._shelvedGuids = value; }
        }

        /// <summary>
        /// Group ids and alarm ids share this dictionary; the code tests only keys, and every entry
        /// it adds gets the value 1.
        /// </summary>
        private Dictionary<System.Guid, int> _shelvedGuids;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShelvingPanel"/> class.
        /// </summary>
        public ShelvingPanel()
        {
            this.InitializeComponent();
            this._quickFilterBox.QuickFilterChanged += this.quickFilterBox_QuickFilterChanged;
        }

        /// <summary>
        /// Shows this instance.
        /// </summary>
        public void Show()
        {
            // Clear out any nodes we already have
            this._nodes.Clear();

            // Set the root doc items for the tree (will contain child objects
            // for each defined group)
            this._treeView.ItemsSource = null;

            // GroupDefinitions and ShelvedGuids must both be set before Show. A group's check
            // comes from its own GroupId alone, so a group can be checked while none of its alarms
            // are.
            foreach (GroupDefinitionItem groupDefinitionItem in this.GroupDefinitions)
            {
                GroupDefinitionNode documentItemNode = new GroupDefinitionNode(groupDefinitionItem);
                documentItemNode.IsChecked = this.ShelvedGuids.ContainsKey(groupDefinitionItem.GroupId);
                foreach (AlarmDefinitionItem alarmDefinitionItem in groupDefinitionItem.AlarmDefinitions)
                {
                    AlarmDefinitionNode node = new AlarmDefinitionNode(alarmDefinitionItem);
                    node.IsChecked = this.ShelvedGuids.ContainsKey(alarmDefinitionItem.Id);
                    documentItemNode.AddNode(node);
                }

                this._nodes.Add(documentItemNode);
            }

            // _nodes is always the same list instance, so ItemsSource was nulled above;
            // reassigning it makes the tree regenerate its items.
            this._treeView.ItemsSource = this._nodes;

            // Putting the placeholder back lets the next tick clear any filter left from the
            // previous showing.
            this._quickFilterBox.Reset();

            ((Border)(this.Parent as Grid).FindName("_border") as Border).Visibility = Visibility.Visible;
            // Show and Hide both need the panel's parent to be a Grid holding an element named
            // _border, which is shown and hidden along with the panel.
            this.Visibility = Visibility.Visible;
            this._quickFilterBox.Title = Strings.strQuickSearch;
        }

        /// <summary>
        /// Handles the quick filter being changed.
        /// </summary>
        /// <param name="quickFilter">The quick filter string.</param>
        private void quickFilterBox_QuickFilterChanged(string quickFilter)
        {
            // Passes each top-level item's generated container so the overload can expand it and
            // reach the children.
            foreach (GenericNode node in this._treeView.Items)
            {
                var g = this._treeView.ItemContainerGenerator.ContainerFromItem(node) as TreeViewItem;
                this.quickFilterBox_QuickFilterChanged(node, g, quickFilter);
            }
        }

        /// <summary>
        /// Returns whether this node or any descendant stays visible. With filter "temp", group
        /// "Boiler" holding alarm "High Temp" returns true through its child, so the group is shown
        /// and expanded. A group whose own title matches but no child does stays shown, collapsed,
        /// with its children hidden.
        /// </summary>
        private bool quickFilterBox_QuickFilterChanged(GenericNode item, TreeViewItem view, string filter)
        {
            bool found = false;

            // Expand so that the child containers get generated
            view.IsExpanded = true;
            // Forces the child TreeViewItems to be generated now, so ContainerFromItem below can
            // return them.
            view.UpdateLayout();

            // Do recursion for any children that have children
            if (item.Nodes != null)
            {
                foreach (GenericNode childItem in item.Nodes)
                {
                    TreeViewItem childView = view.ItemContainerGenerator.ContainerFromItem(childItem) as TreeViewItem;
                    if (this.quickFilterBox_QuickFilterChanged(childItem, childView, filter))
                    {
                        found = true;
                    }
                }
            }

            // An empty filter still walks the whole tree above, then shows and collapses every
            // container.
            if (string.IsNullOrEmpty(filter))
            {
                view.Visibility = Visibility.Visible;
                view.IsExpanded = false;
                return true;
            }

            view.IsExpanded = found;
            if (!found)
            {
                // no children matched, check without filter and see if the parent should be found
                found = !(item.Title.IndexOf(filter, System.StringComparison.InvariantCultureIgnoreCase) == -1);
            }

            // Only the container's Visibility changes; the node's own Visibility property is left
            // as it was.
            view.Visibility = found ? Visibility.Visible : Visibility.Collapsed;
            return found;
        }

        /// <summary>
        /// Called when Ok is selected
        /// </summary>
        /// <param name="sender">The instance of the caller.</param>
        /// <param name="e">Event arguments.</param>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            // populate our lists
            this.UpdateShelvedIds(this._nodes);

            // The dictionary is updated before Hide and before listeners are told, so handlers see
            // the new set.
            this.Hide();
            if (this._shelvingUpdatedEvent != null)
            {
                this._shelvingUpdatedEvent();
            }
        }

        /// <summary>
        /// Called when Cancel is selected
        /// </summary>
        /// <param name="sender">The instance of the caller.</param>
        /// <param name="e">Event arguments.</param>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Unsaved checkbox edits are dropped because the next Show rebuilds every node from
            // ShelvedGuids.
            this.Hide();
        }

        private void Hide()
        {
            // Hide the selection panel.
            ((Border)(this.Parent as Grid).FindName("_border") as Border).Visibility = Visibility.Collapsed;
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Called when user wishes to clear all of the defined shelving settings.
        /// </summary>
        /// <param name="sender">The instance of the caller.</param>
        /// <param name="e">Event arguments.</param>
        private void OnClearAll(object sender, RoutedEventArgs e)
        {
            // The ids leave ShelvedGuids only if the user then presses OK.
            this.ClearAllIds(this._nodes);
        }

        /// <summary>
        /// Clear all overrides for the passed list recursively.
        /// </summary>
        /// <param name="list">List of nodes.</param>
        private void ClearAllIds(IEnumerable list)
        {
            foreach (GenericNode node in list)
            {
                node.IsChecked = false;
                if (node.Nodes != null)
                {
                    this.ClearAllIds(node.Nodes);
                }
            }
        }

        /// <summary>
        /// Update the shelved Ids in the dictionary.
        /// </summary>
        /// <param name="list">The list of Ids to update.</param>
        private void UpdateShelvedIds(IEnumerable list)
        {
            // Edits the assigned dictionary in place: checked ids are added once, unchecked ids
            // are removed, and keys not in the tree are kept.
            foreach (GenericNode node in list)
            {
                if (node.IsChecked)
                {
                    if (!this.ShelvedGuids.ContainsKey(node.Id))
                    {
                        this.ShelvedGuids.Add(node.Id, 1);
                    }
                }
                else
                {
                    // Remove if exists.
                    if (this.ShelvedGuids.ContainsKey(node.Id))
                    {                        
                        this.ShelvedGuids.Remove(node.Id);
                    }
                }

                if (node.Nodes != null)
                {
                    this.UpdateShelvedIds(node.Nodes);
                }
            }
        }
    }
}
