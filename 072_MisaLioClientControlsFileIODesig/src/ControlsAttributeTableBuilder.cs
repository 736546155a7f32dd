/*
 * Builds designer metadata that hides FilePanel from the toolbox by attaching
 * ToolboxBrowsableAttribute.No through a callback the designer runs on request.
 */
namespace MisaLio.Client.Controls.FileIO.Design
{
	using System;
	using Microsoft.Windows.Design.Metadata;
	using Microsoft.Windows.Design;
  
	/// <summary>
	/// ¥‰Åq Metadata.
	/// </summary>
	class ControlsAttributeTableBuilder : AttributeTableBuilder
	{
	  
		#region Constructor
	  
		/// <summary>
		/// Constructor.
		/// </summary>
		public ControlsAttributeTableBuilder()
		{
			AddTypeAttributes(typeof(MisaLio.Client.FileIO.FilePanel), ToolboxBrowsableAttribute.No);
		}
	  
		#endregion
	    
		#region Helpers
	  
		/// <summary>
		/// Add attribute.
		/// </summary>
		private void AddTypeAttributes(Type type, params Attribute[] attribs)
		{
			AddCallback(
				type,
				delegate(AttributeCallbackBuilder builder) {
					// The delegate captures attribs, so the same attributes are applied each time
					// the designer invokes this callback for the type.
					builder.AddCustomAttributes(attribs);
				}
			);
		}
	  
		#endregion
	
	}

}
