using System;
using System.Xml.Serialization;

namespace MisaLio.Server.WebSecurity {
	
	///<summary>Parameters for the XML format of an organization in an XML authorization org map</summary>
	public class XmlAuthOrg {
		[XmlAttributeAttribute("name")]
		public string Name;
		[XmlArrayItem(typeof(XmlAuthUserItem),ElementName="user")]
		[XmlArray(ElementName="users")]
		public XmlAuthUserItem[] Users;
		
		///<summary>Check that this organization's members are not bogus.</summary>
		public void Verify() {
			if (string.IsNullOrEmpty(Name))
				throw new ArgumentException("Empty organization names not allowed");
			if (this.Users == null)
				this.Users = new XmlAuthUserItem[0];
			foreach (XmlAuthUserItem user in this.Users) {
				if (string.IsNullOrEmpty(user.UserName))
					throw new ArgumentException("Empty user names not allowed");
			}
		}
	}
}
