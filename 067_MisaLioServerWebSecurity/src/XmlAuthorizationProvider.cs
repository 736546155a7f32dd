/*
 * Works out which alarm groups, historical data points and live data sources a user may access,
 * using XML files under the common application data folder. Open must run before the Get methods.
 * It finds the user's organization in an optional organization map, picks that organization's file
 * or Default.xml, and loads it into _config. Each Get method collects the user's roles and returns
 * the ids or names of entries with at least one role item pointing at one of those roles. Close
 * does nothing.
 */
using System;
using System.Collections.Generic;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.WebSecurity {
	using System.IO;
	internal class XmlAuthorizationProvider : IAuthorizationProvider {
		private const string _xmlAuthFolderName = "XmlAuthorizationProvider";
		private const string _xmlAuthDefaultFileName = "Default.xml";
		private const string _xmlAuthOrgMapFileName = "_OrganizationMap.xml";
		private XmlAuthConfiguration _config;
		
		/// <summary>
		/// The map path is
		/// CommonApplicationData/MisaLio/XmlAuthorizationProvider/_OrganizationMap.xml. When the
		/// map file is absent, orgName stays empty and Default.xml is chosen.
		/// </summary>
		public void Open(string connectionString, string userName) {
			// find the org map config file
			string orgMapConfigPath =
				Path.Combine(
					Path.Combine(
						Path.Combine(Environment.GetFolderPath (Environment.SpecialFolder.CommonApplicationData), "MisaLio"),
						_xmlAuthFolderName),
					_xmlAuthOrgMapFileName);

			// map the user to an organization
			string orgName = string.Empty;
			if (!File.Exists(orgMapConfigPath)) {
				TraceUtil.Info("XmlAuthorizationProvider: cannot find organization map " + orgMapConfigPath + ", assuming no organization map involved");
			} else {
				XmlAuthOrganizationMap orgMap = XmlAuthOrganizationMap.LoadFromFile(orgMapConfigPath);
				XmlAuthOrg userOrg = orgMap.GetUserOrg(userName);
				// Once a map exists, a user in no organization does not fall back to Default.xml;
				// Open throws instead.
				if (userOrg == null)
					throw new InvalidProgramException("XmlAuthorizationProvider: cannot find organization for user " + userName);
				orgName = userOrg.Name;
			}

			// now based on the org name, find the appropriate config file and load it
			string xmlAuthConfigPath =
					Path.Combine(
						Path.Combine(Environment.GetFolderPath (Environment.SpecialFolder.CommonApplicationData), "MisaLio"),
						_xmlAuthFolderName);
			if (string.IsNullOrEmpty(orgName)) {
				xmlAuthConfigPath = Path.Combine(xmlAuthConfigPath, _xmlAuthDefaultFileName);
			}
			else {
				// remove any bogus filename chars from the org name
				string cleanFileName = orgName + ".xml";
				// Each invalid file-name character becomes "X", so an organization named "A/B"
				// loads "AXB.xml".
				foreach (char reserved in Path.GetInvalidFileNameChars()) {
					cleanFileName = cleanFileName.Replace(reserved.ToString(), "X");
				}
				xmlAuthConfigPath = Path.Combine(xmlAuthConfigPath, cleanFileName);
			}
				
			// The throw comes before the assignment, so a failed Open leaves any earlier _config
			// in place.
			if (!File.Exists(xmlAuthConfigPath))
				throw new InvalidProgramException("XmlAuthorizationProvider: cannot find config file " + xmlAuthConfigPath + " for user " + userName);
			// toss old config info and reload based on new file
			this._config = XmlAuthConfiguration.LoadFromFile(xmlAuthConfigPath);
		}
		
		public void Close() {
		}

		/// <summary>
		/// Contains compares by reference. This works because LoadFromFile set each role item's
		/// Role to the same XmlAuthRole instances that GetUserRoles returns.
		/// </summary>
		public IEnumerable<Guid> GetPrivilegeGuids(string userName, Privilege privilege) {
			List<XmlAuthRole> userRoles = _config.GetUserRoles(userName);
			List<Guid> ret = new List<Guid>();
			if (privilege == Privilege.AlarmRead || privilege == Privilege.AlarmAcknowledge) {
				XmlAuthRoleItem[] rolesToCheck;
				foreach (XmlAuthAlarmGroup alarmGroup in this._config.AlarmGroups) {
					// AlarmRead checks the read roles and AlarmAcknowledge checks the ack roles.
					// The break adds each group id once, even when several of the user's roles
					// match.
					rolesToCheck = (privilege == Privilege.AlarmRead) ? alarmGroup.ReadRoleItems : alarmGroup.AckRoleItems;
					foreach (XmlAuthRoleItem roleItem in rolesToCheck) {
						if (userRoles.Contains(roleItem.Role)) {
							ret.Add(alarmGroup.Id);
							break;
						}
					}
				}
			}
			else if (privilege == Privilege.HistoricalRead) {
				XmlAuthRoleItem[] rolesToCheck;
				foreach (XmlAuthHistoricalDataPoint historicalDataPoint in this._config.HistoricalDataPoints) {
					rolesToCheck = historicalDataPoint.ReadRoleItems;
					foreach (XmlAuthRoleItem roleItem in rolesToCheck) {
						if (userRoles.Contains(roleItem.Role)) {
							ret.Add(historicalDataPoint.Id);
							break;
						}
					}
				}
			} else {
				// Unsupported privileges are logged and get an empty result, not an exception.
				TraceUtil.Error("GetPrivilegeGuids: privilege {0} not supported", privilege);
			}
			return ret;
		}
		
		/// <summary>
		/// Same matching as GetPrivilegeGuids, but over live data sources, returning their names
		/// for DataRead or DataWrite.
		/// </summary>
		public IEnumerable<string> GetPrivilegeStrings(string userName, Privilege privilege) {
			List<XmlAuthRole> userRoles = _config.GetUserRoles(userName);
			List<string> ret = new List<string>();
			if (privilege == Privilege.DataRead || privilege == Privilege.DataWrite) {
				XmlAuthRoleItem[] rolesToCheck;
				foreach (XmlAuthLiveDataSource liveDataSource in this._config.LiveDataSources) {
					rolesToCheck = (privilege == Privilege.DataRead) ? liveDataSource.ReadRoleItems : liveDataSource.WriteRoleItems;
					foreach (XmlAuthRoleItem roleItem in rolesToCheck) {
						if (userRoles.Contains(roleItem.Role)) {
							ret.Add(liveDataSource.Name);
							break;
						}
					}
				}
			}
			else {
				TraceUtil.Error("GetPrivilegeStrings: privilege {0} not supported", privilege);
			}
			return ret;
		}
	}
}
