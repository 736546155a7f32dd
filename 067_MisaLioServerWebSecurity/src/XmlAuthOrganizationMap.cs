using System;
using System.Xml.Serialization;
using System.IO;

namespace MisaLio.Server.WebSecurity {
	///<summary>The Xml authorization organization map is used to assign each user to one organization</summary>
	/// Each organization gets an XML authorization config file.
	[XmlRootAttribute(ElementName="xmlAuthorizationOrganizationMap", Namespace="http://MisaLio/XmlAuthorizationOrganizationMap.xsd", IsNullable=false)]
	public class XmlAuthOrganizationMap {		
		[XmlArray(ElementName="organizations")]
		[XmlArrayItem(typeof(XmlAuthOrg),ElementName="organization")]
		public XmlAuthOrg[] Organizations;
		
		///<summary>Load a configuration from disk</summary>
		public static XmlAuthOrganizationMap LoadFromFile(string filePath) {
			// ensure stream reader gets closed
			XmlAuthOrganizationMap config;
			using (StreamReader s = new StreamReader(filePath)) {
				XmlSerializer serializer =
					new XmlSerializer(typeof(XmlAuthOrganizationMap));
		    	// deserialize & cast to our type
				config = (XmlAuthOrganizationMap)serializer.Deserialize(s);
		    	// verify the config
	    		foreach (XmlAuthOrg org in config.Organizations) {
					org.Verify();
				}
			}
			return config;
		}
		///<summary>Find the org to which the given user is a member, or null if not found.</summary>
		public XmlAuthOrg GetUserOrg(string userName) {
			foreach (XmlAuthOrg org in this.Organizations) {
				foreach (XmlAuthUserItem user in org.Users) {
					if (userName.Equals(user.UserName, StringComparison.Ordinal)) {
						return org;
					}
				}
			}
			return null;
		}
	}
}
