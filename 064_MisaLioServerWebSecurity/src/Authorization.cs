/*
 * Decides which ids a user may reach for one privilege. The constructor reads the
 * authorizationProviderConfig section group and picks the provider entry named by
 * activeAuthorizationProvider. After checking the identity, it takes the user's ids from the web
 * cache or from a provider created by reflection and copies them into a lookup map. Status and the
 * map are fixed once construction ends, and IsAllowed only reads them. Each caught failure is
 * traced and returns before any status is assigned, so the status stays at its zero value,
 * AllRestricted, and access is denied.
 */
using System;
using System.Web;
using System.Xml.Serialization;
using System.Collections.Generic;

using System.Configuration;
using System.Security.Principal;
using System.Web.Caching;

using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.WebSecurity 
{
	/// <summary>
	/// Represents authorization status
	/// </summary>
	public enum AuthorizationStatus
	{
		/// <summary>
		/// Only three distinct values exist. AllRestricted is zero, so a new Authorization is in
		/// this state until the constructor assigns another.
		/// </summary>
		AllRestricted,
		AllAllowed,
		SomeAllowed,
		/// <summary>
		/// Every later member is an alias that shares an underlying value, so a comparison with
		/// AllRestricted also matches NotAuthenticated, Missing or NotSet.
		/// </summary>
		NoPrivilege = AllRestricted,
		Missing = AllRestricted,
		NotSet = AllRestricted,
		NotAuthenticated = AllRestricted,
		AuthorizationStatus_PermissionsError = AllRestricted,
		AllowedForGivenGroups = SomeAllowed,
		OK = SomeAllowed,
		Enabled = SomeAllowed,
		Authenticated = SomeAllowed,
		Disabled = AllAllowed,
		AuthorizationStatus_AllAccess = AllAllowed
	}

	public class Authorization<T>
	{
		AuthorizationStatus _status;
		/// <summary>
		/// Stays null until at least one id arrives. The bool value is always true, and only the
		/// keys matter.
		/// </summary>
		Dictionary<T, bool> _allowedMap;

		/// <summary>
		/// Authorization Status
		/// </summary>
		public AuthorizationStatus Status
		{
			get { return _status; }
		}

		/// <summary>
		/// Returns true if given id is allowed
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public bool IsAllowed(T id) 
		{
            // Status is checked before the map: AllRestricted denies and AllAllowed grants without
            // looking at the id, and only SomeAllowed consults the map.
            if (_status == AuthorizationStatus.AllRestricted)
                return false;
            if (_status == AuthorizationStatus.AllAllowed)
                return true;
			if (_allowedMap == null)
				return false;
            else
				return _allowedMap.ContainsKey(id);
		}

		/// <summary>
		/// Returns null when there is no authorizationProviderConfig group, and only the group's
		/// first section is read. Throws when the active provider name is empty or matches no entry
		/// name under case-sensitive ordinal comparison.
		/// </summary>
		IAuthorizationProviderConfigurationElement 
			GetAuthorizationProviderElement(Configuration configuration)
		{
			ConfigurationSectionGroup group =
				configuration.GetSectionGroup("authorizationProviderConfig");
			if (group == null)
				return null;

			IAuthorizationProviderConfigurationSection
				section = (IAuthorizationProviderConfigurationSection)
				group.Sections[0];

			if (section.ActiveAuthorizationProvider == null ||
				section.ActiveAuthorizationProvider.Length == 0)
				throw new ArgumentException(
					"activeAuthorizationProvider attribute cannot be empty");
			
			foreach (IAuthorizationProviderConfigurationElement element in 
				section.AuthorizationProviders)
			{
				if (element.Name.Equals(section.ActiveAuthorizationProvider,
					StringComparison.Ordinal))
					return element;

			}
			throw new ArgumentException("Authorization provider " + 
				section.ActiveAuthorizationProvider + " not found");
		}

		public Authorization(IIdentity identity, Privilege privilege, 
			Configuration config, Cache cache)
		{
			IAuthorizationProviderConfigurationElement element =
				null;
			try
			{
				element = GetAuthorizationProviderElement(config);
			}
			catch(Exception e)
			{
				TraceUtil.Error("Authorization({0}): cannot get authorization provider element. {1}", privilege, e.Message);
				return;
			}
			if (element == null)
			{
                // With no configuration group at all there is no restriction, and every id is
                // allowed.
                _status = AuthorizationStatus.AllAllowed;
				return;
			}

			if (identity == null || string.IsNullOrEmpty(identity.Name))
			{
				TraceUtil.Info("Authorization({0}): user identity name is empty", privilege);
                _status = AuthorizationStatus.AllRestricted;
				return;
			}

			if (!identity.IsAuthenticated)
			{
				TraceUtil.Info("Authorization({0}): user {1} not authenticated", 
					privilege, identity.Name);
                _status = AuthorizationStatus.AllRestricted;
				return;
			}

			IEnumerable<T> enumerable = null;
			// One cache entry exists per pair of user name and privilege, joined by an underscore.
			string key = string.Format("{0}_{1}", identity.Name, privilege);
			if (element.AllowCaching)
				enumerable = cache[key] as IEnumerable<T>;

			// A cached list skips provider creation, Open and Close entirely. A cache miss, or
			// caching turned off, goes to the provider.
			if (enumerable == null)
			{
				IAuthorizationProvider provider = null;
				try
				{
					// The text before the first comma is the assembly name and the text after it
					// is the type name. For example, "Lib.Auth,Lib.Auth.DbProvider" loads
					// Lib.Auth.DbProvider from assembly Lib.Auth, and anything after a second
					// comma is ignored.
					string assembly = element.Type.Split(',')[0];
					string type = element.Type.Split(',')[1];

					provider = Activator.CreateInstance(type, assembly).Unwrap() as 
						IAuthorizationProvider;
				}
				catch(Exception e)
				{
					TraceUtil.Error("Authorization({0}): cannot instantiate authentication provider. {1}", 
						privilege, e.Message);
					return;
				}
				try
				{
					provider.Open(	
						element.ConnectionString,
						identity.Name);
				}
				catch(Exception e)
				{
					TraceUtil.Error("Authorization({0}): authorization provider {1} open failed. {2}",
						privilege, element.Type, e.Message);
					return;
				}			
				try
				{
					// T decides which provider call is made. Any T other than string or Guid ends
					// construction with access restricted.
					if (typeof(T) == typeof(string))
						enumerable = provider.GetPrivilegeStrings(identity.Name, privilege) as IEnumerable<T>;
					else if (typeof(T) == typeof(Guid))
						enumerable = provider.GetPrivilegeGuids(identity.Name, privilege) as IEnumerable<T>;
					else
					{
						TraceUtil.Error("Authorization({0}): string or guid id expected", privilege);
						return;
					}
					// The list is cached exactly as the provider returned it, before it is
					// enumerated below.
					if (element.AllowCaching)
						cache[key] = enumerable;
				}
				catch(Exception e)
				{
					TraceUtil.Error("Authorization({0}): authorization provider {1} get provileges failed. {2}",
						privilege, element.Type, e.Message);
					return;
				}			
				finally
				{
					// Runs after the privilege lookup whether it succeeds, throws, or returns
					// because T is unsupported.
					provider.Close();
				}
			}
			// Duplicate ids are traced and skipped, so the map holds each id once.
			foreach (T xid in enumerable)
			{
				if (_allowedMap == null)
					_allowedMap = new Dictionary<T, bool>();
				
				if (_allowedMap.ContainsKey(xid))
				{
					TraceUtil.Warning("Authorization({0}): duplicate id {1} found", privilege, xid);
					continue;
				}
				_allowedMap.Add(xid, true);
			}
			// An empty list leaves the status at AllRestricted, so a user with no ids is denied
			// rather than granted everything.
			if (_allowedMap != null && _allowedMap.Count > 0)
			{
				TraceUtil.Verbose("Authorization({0}): {1} ids, access may be granted to some entities", 
					privilege, _allowedMap.Count);
				_status = AuthorizationStatus.SomeAllowed;
			}
		}
	}
}
