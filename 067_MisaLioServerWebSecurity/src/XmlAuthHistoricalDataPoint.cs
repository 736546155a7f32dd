using System;
using System.Xml.Serialization;

namespace MisaLio.Server.WebSecurity {

	///<summary>Parameters for the XML format of a historical data point in an XML authorization config</summary>
	public class XmlAuthHistoricalDataPoint {
		[XmlAttributeAttribute("id")]
		public string IdString;
		[NonSerializedAttribute()]
		public System.Guid Id;
		[XmlArray(ElementName = "readRoles")]
		[XmlArrayItem(typeof(XmlAuthRoleItem), ElementName = "role")]
		public XmlAuthRoleItem[] ReadRoleItems;
		
		///<summary>Interpret the IdString as a GUID</summary>
		public void ResolveId() {
			// convert to a GUID
			try {
				this.Id = new System.Guid(this.IdString);
			}
			catch (System.Exception) {
				// if not a valid hex GUID then it's an invalid historical data point id
				throw new System.ArgumentException(string.Format("{0} is not a valid historical data point id", this.IdString));
			}
		}
	}
}
