/*
 * Hands the designer the attribute table; each read of the property builds a new builder and
 * table, and nothing is cached.
 */
namespace MisaLio.Client.Controls.FileIO.Design
{
	using Microsoft.Windows.Design.Metadata;
	using Microsoft.Windows.Design;
  
	/// <summary>
	/// ¥‰Åq Metadata.
	/// </summary>
	class RegisterMetadata : IProvideAttributeTable
	{
		#region IProvideAttributeTable
	  
		public AttributeTable AttributeTable {
			get {
				ControlsAttributeTableBuilder builder = new ControlsAttributeTableBuilder();
				return(builder.CreateTable());
			}
		}
	  
		#endregion
	}

}
