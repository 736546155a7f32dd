/*
 * Supplies design-time metadata to the WPF designer, hiding the listed controls from the toolbox
 * and showing LivePen and HistoricalPen. RegisterMetadata's AttributeTable getter builds a
 * ControlsAttributeTableBuilder and returns the table it creates. The builder's constructor
 * registers one callback per type, and each callback attaches that type's attributes when the
 * designer asks for its metadata.
 */
using System;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Metadata;

namespace MisaLio.Client.Trend.Design
{
    internal class RegisterMetadata : IProvideAttributeTable
    {
        public AttributeTable AttributeTable
        {
            get
            {
                // A new builder is made on every get, so each access registers all callbacks again
                // and returns its own table.
                var builder = new ControlsAttributeTableBuilder();
                return builder.CreateTable();
            }
        }
    }

    class ControlsAttributeTableBuilder : AttributeTableBuilder
    {
        public ControlsAttributeTableBuilder()
        {
            AddTypeAttributes(typeof(ChartPanel), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(ChartsPanel), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(HistoricalPenPanel), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(LivePenPanel), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(MessagePanel), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(PenLegend), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(PenPanel), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(PensPanel), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(QuickFilterBox), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(SpotMarker), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(TrendChart), ToolboxBrowsableAttribute.No);

            AddTypeAttributes(typeof(ColorPicker), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(ColorSlider), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(ColorWheel), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(DataPointIcon), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(TrendScroller), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(Pen), ToolboxBrowsableAttribute.No);
            // Only these two types get Yes, so they are the entries from this table that the
            // toolbox lists.
            AddTypeAttributes(typeof(LivePen), ToolboxBrowsableAttribute.Yes);
            AddTypeAttributes(typeof(HistoricalPen), ToolboxBrowsableAttribute.Yes);
            AddTypeAttributes(typeof(CalendarPanel), ToolboxBrowsableAttribute.No);
        }
        /// <summary>
        /// Every call here passes exactly one attribute, but params lets a type take several in one
        /// call.
        /// </summary>
        private void AddTypeAttributes(Type type, params Attribute[] attribs)
        {
            // The lambda captures attribs and runs later, when the designer builds metadata for
            // the type, not during this constructor.
            AddCallback(type, builder =>
            {
                builder.AddCustomAttributes(attribs);
            });


        }
    }
}
