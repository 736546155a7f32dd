/*
 * Builds a top-level tree node from a GroupDefinitionItem, taking its description as title and its
 * GroupId as id.
 */
namespace MisaLio.Client.Alarm
{
    using System.Collections.ObjectModel;
    using System.Windows;

    using MisaLio.Common.Dto.Alarm;

    /// <summary>
    /// Group definition node that lists the different groups
    /// configured in the Alarms and Events section.
    /// </summary>
    public class GroupDefinitionNode : GenericNode
    { 
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupDefinitionNode"/> class.
        /// </summary>
        /// <param name="groupDefinitionItem">The group definition 
        /// item that will be associated with the node.</param>
        public GroupDefinitionNode(GroupDefinitionItem groupDefinitionItem)
        {
            this._title = groupDefinitionItem.Description;
            this._id = groupDefinitionItem.GroupId;
            this.Visibility = Visibility.Visible;
            // Creating the collection lets alarm nodes be added through AddNode; because it is
            // observable, the bound tree shows nodes added after binding.
            this._nodes = new ObservableCollection<GenericNode>();
        }
    }
}
