/*
 * Supplies design-time metadata for the alarm client controls to the WPF designer. The designer
 * reads the AttributeTable property, which builds the table from ControlsAttributeTableBuilder,
 * whose constructor marks several controls as not browsable in the toolbox.
 */
namespace MisaLio.Client.Alarm.Design
{
    using System;
    using Microsoft.Windows.Design;
    using Microsoft.Windows.Design.Features;
    using Microsoft.Windows.Design.Metadata;
    using Microsoft.Windows.Design.Model;
    using Microsoft.Windows.Design.PropertyEditing;
    using Microsoft.Windows.Design.Policies;
    using Microsoft.Windows.Design.Interaction;

    /// <summary>
    /// Registers design-time metadata
    /// </summary>
    class RegisterMetadata: IProvideAttributeTable
    {
        /// <summary>
        /// Gets the AttributeTable
        /// </summary>
        /// <returns>The <see cref="Microsoft.Windows.Design.Metadata.AttributeTable"/></returns>
        public AttributeTable AttributeTable
        {
            get
            {
                // A new builder is created on every read, so each access yields a separately built
                // table.
                ControlsAttributeTableBuilder builder = new ControlsAttributeTableBuilder();
                return builder.CreateTable();
            }
        }
    }

    class ControlsAttributeTableBuilder: AttributeTableBuilder
    {
        /// <summary>
        /// To hide another control from the toolbox, add a matching AddTypeAttributes call here.
        /// </summary>
        public ControlsAttributeTableBuilder()
        {                           
            // hide controls so that they don't appear in toolbox            
            AddTypeAttributes(typeof(AckCommentBox), ToolboxBrowsableAttribute.No);            
            AddTypeAttributes(typeof(AlarmDetailPanel), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(AlarmFilterDialog), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(AlarmGroupIcon), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(AlarmIcon), ToolboxBrowsableAttribute.No);            
            AddTypeAttributes(typeof(MessagePanel), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(QuickFilterBox), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(ShelvingPanel), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(SubscriptionPanel), ToolboxBrowsableAttribute.No);
        }

        private void AddTypeAttributes(Type type, params Attribute[] attribs)
        {
            // The attributes are attached through a callback registered for the type rather than
            // added directly; the lambda captures the params array.
            AddCallback(type, builder => builder.AddCustomAttributes(attribs));
        }
    }    
}
