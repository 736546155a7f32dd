using System;
using System.Xml.Serialization;

namespace MisaLio.Server.WebSecurity {
	
	///<summary>Parameters for the XML format of a named alarm group in an XML authorization config</summary>
	public class XmlAuthAlarmGroup {
		[XmlAttributeAttribute("id")]
		public string IdString;
		[NonSerializedAttribute()]
		public System.Guid Id;
		[XmlArrayItem(typeof(XmlAuthRoleItem), ElementName = "role")]
		[XmlArray(ElementName = "readRoles")]
		public XmlAuthRoleItem[] ReadRoleItems;
		[XmlArrayItem(typeof(XmlAuthRoleItem), ElementName = "role")]
		[XmlArray(ElementName = "ackRoles")]
		public XmlAuthRoleItem[] AckRoleItems;
		
		///<summary>Interpret the IdString as a GUID</summary>
		public void ResolveId() {
			// convert to a GUID
			try {
				this.Id = new System.Guid(this.IdString);
			}
			catch (System.Exception) {
				// if not a valid hex GUID then it's an invalid alarm id
				throw new System.ArgumentException(string.Format("{0} is not a valid alarm id", this.IdString));
			}
		}
	}
}
