using System.Xml.Serialization;

namespace MisaLio.Server.WebSecurity {
	///<summary>Parameters for the XML format of a live data source in an XML authorization config</summary>
	public class XmlAuthLiveDataSource {
		[XmlAttributeAttribute("name")]
		public string Name;
		[XmlArray(ElementName = "readRoles")]
		[XmlArrayItem(typeof(XmlAuthRoleItem), ElementName = "role")]
		public XmlAuthRoleItem[] ReadRoleItems;
		[XmlArray(ElementName = "writeRoles")]
		[XmlArrayItem(typeof(XmlAuthRoleItem), ElementName = "role")]
		public XmlAuthRoleItem[] WriteRoleItems;
		
	}
	
}
