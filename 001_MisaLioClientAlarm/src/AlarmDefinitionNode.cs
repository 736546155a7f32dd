/*
 * Builds a leaf tree node from an AlarmDefinitionItem, taking its description as title and its Id
 * as id.
 */
namespace MisaLio.Client.Alarm
{
    using System.Windows;

    using MisaLio.Common.Dto.Alarm;

    /// <summary>
    /// Alarm node that holds a reference to an alarm for the 
    /// AlarmSetup model tree.
    /// </summary>
    public class AlarmDefinitionNode : GenericNode
    { 
        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmDefinitionNode"/> class.
        /// </summary>
        /// <param name="alarmDefinitionItem">The alarm item that will be
        /// tied to the node.</param>
        public AlarmDefinitionNode(AlarmDefinitionItem alarmDefinitionItem)
        {
            this._title = alarmDefinitionItem.Description;
            this._id = alarmDefinitionItem.Id;
            // _nodes stays null, which the tree walks in ShelvingPanel take to mean the node has
            // no children.
            this.Visibility = Visibility.Visible;
        }
    }
}
