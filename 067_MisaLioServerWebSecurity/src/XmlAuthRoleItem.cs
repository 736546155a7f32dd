using System.Xml.Serialization;

namespace MisaLio.Server.WebSecurity {
	///<summary>Parameters for the XML format of a role item in an XML authorization config</summary>
	public class XmlAuthRoleItem {
		[XmlAttributeAttribute("roleName")]
		public string RoleName;
		public XmlAuthRole Role;
	}
}
