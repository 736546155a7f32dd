/*
 * Reads an authorization config from an XML file, validates it, and links each role reference in
 * live data sources, alarm groups and historical data points to its role object. LoadFromFile
 * first deserializes the file, then verifies the roles, then resolves references through
 * ResolveRoles. Any role name that doesn't match throws ArgumentException, so every role item in a
 * loaded config has its Role set. GetUserRoles later returns those same role objects, so callers
 * can match them by reference.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;

namespace MisaLio.Server.WebSecurity {
    [XmlRootAttribute(ElementName="xmlAuthorizationConfiguration", Namespace="http://MisaLio/XmlAuthorization.xsd", IsNullable=false)]
    public class XmlAuthConfiguration {
        [XmlArrayItem(typeof(XmlAuthRole),ElementName="role")]
        [XmlArray(ElementName="roles")]
        public XmlAuthRole[] Roles;
        [XmlArrayItem(typeof(XmlAuthLiveDataSource),ElementName="liveDataSource")]
        [XmlArray(ElementName="liveDataSources")]
        public XmlAuthLiveDataSource[] LiveDataSources;
        [XmlArrayItem(typeof(XmlAuthAlarmGroup),ElementName="alarmGroup")]
        [XmlArray(ElementName="alarmGroups")]
        public XmlAuthAlarmGroup[] AlarmGroups;
        [XmlArrayItem(typeof(XmlAuthHistoricalDataPoint), ElementName = "historicalDataPoint")]
        [XmlArray(ElementName = "historicalDataPoints")]
        public XmlAuthHistoricalDataPoint[] HistoricalDataPoints;

        public static XmlAuthConfiguration LoadFromFile(string filePath) {
        // ensure stream reader is closed
            XmlAuthConfiguration config;
            using (StreamReader s = new StreamReader(filePath)) {
                XmlSerializer serializer =
                    new XmlSerializer(typeof(XmlAuthConfiguration));
            // deserialize & cast to our type
                config = (XmlAuthConfiguration)serializer.Deserialize(s);
            // verify the config
                foreach (XmlAuthRole role in config.Roles) {
                    // Verify throws on an empty role name and replaces null Users with an empty
                    // array, so ResolveRoles and GetUserRoles can read Name and Users without null
                    // checks.
                    role.Verify();
                }
                foreach (XmlAuthLiveDataSource source in config.LiveDataSources) {
                    if (string.IsNullOrEmpty(source.Name))
                        throw new ArgumentException("XmlAuthConfiguration: empty live data source names not allowed");
                    // The ref parameter lets ResolveRoles replace a null array on the source
                    // object itself with an empty one, so later loops over these arrays need no
                    // null check.
                    ResolveRoles(ref source.ReadRoleItems, config.Roles);
                    ResolveRoles(ref source.WriteRoleItems, config.Roles);
                }
                // Missing alarmGroups or historicalDataPoints elements deserialize as null;
                // swapping in empty arrays lets the authorization provider loop over them
                // directly.
                if (config.AlarmGroups == null)
                    config.AlarmGroups = new XmlAuthAlarmGroup[0];
                if (config.HistoricalDataPoints == null)
                    config.HistoricalDataPoints = new XmlAuthHistoricalDataPoint[0];
                foreach (XmlAuthAlarmGroup alarmGroup in config.AlarmGroups) {
                    // ResolveId throws ArgumentException when the id attribute is not a GUID,
                    // which aborts the whole load.
                    alarmGroup.ResolveId();
                    ResolveRoles(ref alarmGroup.ReadRoleItems, config.Roles);
                    ResolveRoles(ref alarmGroup.AckRoleItems, config.Roles);
                }
                foreach (XmlAuthHistoricalDataPoint historicalDataPoint in config.HistoricalDataPoints) {
                    historicalDataPoint.ResolveId();
                    ResolveRoles(ref historicalDataPoint.ReadRoleItems, config.Roles);
                }
            }
            return config;
        }
        /// <summary>
        /// Names are matched ordinally and case-sensitively. The break adds a role only once, even
        /// if the user is listed twice in it. An unknown user gets an empty list.
        /// </summary>
        public List<XmlAuthRole> GetUserRoles(string userName) {
            List<XmlAuthRole> ret = new List<XmlAuthRole>();
            foreach (XmlAuthRole role in this.Roles) {
                foreach (XmlAuthUserItem user in role.Users) {
                    if (userName.Equals(user.UserName, StringComparison.Ordinal)) {
                        ret.Add(role);
                        break;
                    }
                }
            }
            return ret;
        }
        ///<summary>Ensure that each role referred to by a role item is present in the role list</summary>
        ///<remarks>Modifies the passed RoleItems in-place to refer directly to their roles as an optimization.</remarks>
        private static void ResolveRoles(ref XmlAuthRoleItem[] roleItems, XmlAuthRole[] roles) {
            if (roleItems == null)
                roleItems = new XmlAuthRoleItem[0];
            foreach (XmlAuthRoleItem roleItem in roleItems) {
                foreach (XmlAuthRole role in roles) {
                    // The first role with an ordinally equal name wins, so roleName "Ops" does not
                    // match a role named "ops".
                    if (role.Name.Equals(roleItem.RoleName, StringComparison.Ordinal)) {
                        roleItem.Role = role;
                        break;
                    }
                }
                // If no role matched, Role stays null and the load fails, naming the unresolved
                // role.
                if (roleItem.Role == null)
                    throw new ArgumentException("XmlAuthConfiguration: cannot resolve role " + roleItem.RoleName);
            }
        }
    }
}
