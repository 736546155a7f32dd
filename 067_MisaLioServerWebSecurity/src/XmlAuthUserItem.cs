using System.Xml.Serialization;

namespace MisaLio.Server.WebSecurity {
	///<summary>Parameters for the XML format of a user item in an XML authorization config</summary>
	public class XmlAuthUserItem {
		[XmlAttributeAttribute("userName")]
		public string UserName;
	}
}
