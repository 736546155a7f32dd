/*
 * Hides the Menu and MenuItem controls from the designer toolbox by giving them the
 * ToolboxBrowsableAttribute.No attribute. The builder's constructor registers these attributes,
 * and RegisterMetadata creates that builder and calls CreateTable each time its property is read.
 */
using System;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Metadata;
using Microsoft.Windows.Design.PropertyEditing;
using MisaLio.Client.Navigation;
using Microsoft.Windows.Design.Interaction;

namespace MisaLio.Client.Controls.Navigation.Design
{
    internal class RegisterMetadata : IProvideAttributeTable
    {
        public AttributeTable AttributeTable
        {
            get
            {
                var builder = new ControlsAttributeTableBuilder();
                return builder.CreateTable();
            }
        }
    }

    class ControlsAttributeTableBuilder : AttributeTableBuilder
    {
        public ControlsAttributeTableBuilder()
        {
			AddTypeAttributes(typeof(Menu), 
                new Attribute[] { ToolboxBrowsableAttribute.No }
            );

			AddTypeAttributes(typeof(MenuItem),
                new Attribute[] { ToolboxBrowsableAttribute.No }
            );
        }

        void AddTypeAttributes(Type type, params Attribute[] attribs)
        {
            // The attributes are not attached here; a callback is registered that adds them to the
            // given type when the table's attributes for that type are built.
            base.AddCallback(type, builder => builder.AddCustomAttributes(attribs));
        }

    }

}
