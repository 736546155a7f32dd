/*
 * Exposes SOAP methods through which alarm clients fetch event updates, priority configuration,
 * alarm group definitions and the area topology, and acknowledge alarms. Each web method first
 * checks the license through the shared LicenseGate, then builds an Authorization from the caller
 * identity, the required privilege, the web configuration and the request cache. Only after both
 * checks pass is the call forwarded to a shared static Multiplexor, which receives this service as
 * its IConfigurator. When the caller may only see some groups, the serialized result is
 * deserialized, entries for disallowed groups are removed and the rest is reserialized. Results go
 * back as integer AlarmMuxResponseStatus codes, and caught exceptions are logged and mapped to a
 * generic failure code.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Configuration;
using System.Configuration;
using System.ComponentModel;
using MisaLio.Server;
using MisaLio.Server.Diagnostics;
using MisaLio.Server.WebSecurity;
using MisaLio.Server.Alarm;
using MisaLio.Server.AlarmSoapWebService;
using System.Web.Services.Protocols;
using MisaLio.Common.Dto.Alarm;


namespace MisaLio.Server.AlarmSoapWebService
{
    /// <summary>
    /// The Web Service class for subscription based alarm services
    /// </summary>
    [WebService(Namespace = "http://MisaLio.net/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class Service : System.Web.Services.WebService, IConfigurator
    {
        /// <summary>
        /// Static, so one Multiplexor is shared by every request in the application domain,
        /// whichever Service object serves it.
        /// </summary>
        private static Multiplexor multiplexor = new Multiplexor();
        private static Licensing.LicenseGate signer = new Licensing.LicenseGate();
        /// <summary>
        /// Static, so it is constructed once with the other static fields when the class is first
        /// used.
        /// </summary>
        private static TraceUtilInitializer tuInit = new TraceUtilInitializer("MisaLio.AlarmSoap");

        /// <summary>
        /// Opens the web configuration for the request path with the service file name removed; for
        /// example "/Alarm/AlarmService.asmx" is lowercased to "/alarm/alarmservice.asmx" and
        /// becomes "/alarm". Lowercasing first makes the replace match any casing, and it needs a
        /// live HTTP Context.
        /// </summary>
        public System.Configuration.Configuration GetConfiguration()
        {
            return WebConfigurationManager.OpenWebConfiguration(Context.Request.FilePath.ToLower().Replace("/alarmservice.asmx", String.Empty));
        }

        #region Public Methods
        [WebMethod]
        public Int32 GetUpdates(string alarmGroupsString, out byte[] responseEventBytes, ref byte[] checkPointsBytes)
        {
            #region License check
            // The license is checked before any authorization work, and the out parameter must be
            // assigned on every early return.
            if (signer.CheckAccess(Context) != Licensing.LicenseGate.AccessStatus.Allowed)
            {
                responseEventBytes = null;
                return (Int32)AlarmMuxResponseStatus.NotLicensed;
            }
            #endregion

            // Any status other than NoPrivilege lets the call proceed; only AllowedForGivenGroups
            // causes the result to be filtered below.
            Authorization<Guid> authorization = new Authorization<Guid>(Context.User.Identity, Privilege.View, this.GetConfiguration(), Context.Cache);
            if (authorization.Status == AuthorizationStatus.NoPrivilege)
            {
                responseEventBytes = null;
                return (Int32)AlarmMuxResponseStatus.NoPrivilege;
            }

            try
            {
                // The checkpoints travel in both directions, so the multiplexor receives the
                // client's checkpoints and may hand back new ones in the same array reference.
                AlarmMuxResponseStatus ret = multiplexor.GetUpdates(alarmGroupsString, out responseEventBytes, ref checkPointsBytes, this);
                // Filtering runs only for a successful call by a caller restricted to some groups,
                // and only when there are event bytes to decode.
                if (ret == AlarmMuxResponseStatus.Ok && authorization.Status == AuthorizationStatus.AllowedForGivenGroups && responseEventBytes != null)
                {
                    AlarmEventList evts = new AlarmEventList();
                    evts.Deserialize(responseEventBytes);

                    // RemoveAll returns how many events it dropped; with 5 events of which 2
                    // belong to disallowed groups, cnt is 2 and 3 events remain.
                    int cnt = evts.RemoveAll(delegate(AlarmEvent item) { return !authorization.IsAllowed(item.GroupId); });
                    // The bytes are reserialized only when something was removed, otherwise the
                    // multiplexor's bytes go out unchanged.
                    if (cnt > 0)
                    {
                        TraceUtil.Info("GetUpdates removed {0} AlarmEvents to which caller has no access", cnt);
                        responseEventBytes = evts.Serialize();
                    }
                }
                return (Int32)ret;
            }
            catch (Exception e)
            {
                // Logs the whole exception text, stack trace included, rather than just the
                // message.
                TraceUtil.Info("GetUpdates failed: {0}", e.ToString());
                responseEventBytes = null;
                return (Int32)AlarmMuxResponseStatus.UnkownExeption;
            }
        }

        [WebMethod]
        public Int32 GetPriorityConfiguration(out byte[] priorityConfigBytes)
        {
            #region License check
            if (signer.CheckAccess(Context) != Licensing.LicenseGate.AccessStatus.Allowed)
            {
                priorityConfigBytes = null;
                return (Int32)AlarmMuxResponseStatus.NotLicensed;
            }
            #endregion
            
            const Privilege priv = Privilege.View;
            Authorization<Guid> authorization = new Authorization<Guid>(Context.User.Identity, priv, this.GetConfiguration(), Context.Cache);
            if (authorization.Status == AuthorizationStatus.NoPrivilege)
            {
                priorityConfigBytes = null;
                return (Int32)AlarmMuxResponseStatus.NoPrivilege;
            }

            try
            {
                // The priority configuration is returned as is, with no group filtering even for
                // restricted callers.
                return (Int32)multiplexor.GetPriorityConfiguration(out priorityConfigBytes, this);
            }
            catch (Exception e)
            {
                TraceUtil.Error("GetPriorityConfiguration failed: {0}", e.Message);
                priorityConfigBytes = null;
                return (Int32)AlarmMuxResponseStatus.UnkownExeption;
            }
        }

        [WebMethod]
        public Int32 Ack(byte[] ackSignalBytes, string message, string ackedBy)
        {
            #region License check
            if (signer.CheckAccess(Context) != Licensing.LicenseGate.AccessStatus.Allowed)
            {
                return (Int32)AlarmMuxResponseStatus.NotLicensed;
            }
            #endregion

            // Acknowledging needs the Acknowledge privilege rather than View.
            Authorization<Guid> authorization = new Authorization<Guid>(Context.User.Identity, Privilege.Acknowledge, this.GetConfiguration(), Context.Cache);
            AuthorizationStatus status = authorization.Status;

            // For restricted callers the signals are filtered before forwarding, so the
            // multiplexor only sees acknowledgements for allowed groups.
            if (status == AuthorizationStatus.AllowedForGivenGroups)
            {
                AckSignalList list = new AckSignalList();
                list.Deserialize(ackSignalBytes);

                int cnt = list.RemoveAll(delegate(AckSignal item) { return !authorization.IsAllowed(item.GroupId); });
                if (cnt > 0)
                {
                    TraceUtil.Info("Ack removed {0} AckSignals to which caller has no access", cnt);
                    ackSignalBytes = list.Serialize();
                }

                // If no signal is left, including when the list arrived empty, the call returns
                // NoPrivilege instead of forwarding an empty acknowledgement.
                if (list.Count == 0)
                {
                    TraceUtil.Info("Ack called with {0} AckSignals to which caller has no access", cnt);
                    return (Int32)AlarmMuxResponseStatus.NoPrivilege;
                }
            }
            else if (status == AuthorizationStatus.NoPrivilege)
            {
                // Any other status forwards the original bytes unfiltered.
                return (Int32)AlarmMuxResponseStatus.NoPrivilege;
            }
            

            try
            {
                return (Int32)multiplexor.Ack(ackSignalBytes, message, ackedBy, this);
            }
            catch (Exception e)
            {
                TraceUtil.Error("Ack failed: {0}", e.Message);
                return (Int32)AlarmMuxResponseStatus.UnkownExeption;            }
        }

        [WebMethod]
        public Int32 GetAlarmDefinitions(string groupsString, out byte[] definitionBytes)
        {
           
            #region License check
            if (signer.CheckAccess(Context) != Licensing.LicenseGate.AccessStatus.Allowed)
            {
                // Denials here return an empty array, while the catch block below returns null.
                definitionBytes = new byte[0];
                return (Int32)AlarmMuxResponseStatus.NotLicensed;
            }
            #endregion

            Authorization<Guid> authorization = new Authorization<Guid>(Context.User.Identity, Privilege.View, this.GetConfiguration(), Context.Cache);
            if (authorization.Status == AuthorizationStatus.NoPrivilege)
            {
                definitionBytes = new byte[0];
                return (Int32)AlarmMuxResponseStatus.NoPrivilege;
            }

            try
            {
                AlarmMuxResponseStatus ret = multiplexor.GetAlarmDefinitions(groupsString, out definitionBytes, this);
                // Same filtering as in GetUpdates, applied to group definitions.
                if (ret == AlarmMuxResponseStatus.Ok && authorization.Status == AuthorizationStatus.AllowedForGivenGroups && definitionBytes != null)
                {
                    GroupDefinitionItemList list = new GroupDefinitionItemList();
                    list.Deserialize(definitionBytes);

                    // remove groups with no access rights
                    int cnt = list.RemoveAll(delegate(GroupDefinitionItem item){ return !authorization.IsAllowed(item.GroupId); });
                    if (cnt > 0)
                    {
                        TraceUtil.Info("GetAlarmDefinitions removed {0} GroupDefinitionItems to which caller has no access", cnt);
                        definitionBytes = list.Serialize();
                    }
                }
                return (Int32)ret;
            }
            catch (Exception e)
            {
                TraceUtil.Error("GetAlarmDefinitions failed: {0}", e.Message);
                definitionBytes = null;
                return (Int32)AlarmMuxResponseStatus.UnkownExeption;
            }
        }

        [WebMethod]
        public Int32 GetAlarmTopology(out byte[] topologyBytes)
        {
            #region License check
            if (signer.CheckAccess(Context) != Licensing.LicenseGate.AccessStatus.Allowed)
            {
                topologyBytes = new byte[0];
                return (Int32)AlarmMuxResponseStatus.NotLicensed;
            }
            #endregion

            Authorization<Guid> authorization = new Authorization<Guid>(Context.User.Identity, Privilege.View, this.GetConfiguration(), Context.Cache);
            if (authorization.Status == AuthorizationStatus.NoPrivilege)
            {
                topologyBytes = new byte[0];
                return (Int32)AlarmMuxResponseStatus.NoPrivilege;
            }

            try
            {
                // The topology is a tree of areas, each holding alarm groups and child areas, so
                // it needs a recursive purge instead of a single RemoveAll.
                AlarmMuxResponseStatus ret = multiplexor.GetAlarmTopology(out topologyBytes, this);
                if (ret == AlarmMuxResponseStatus.Ok && authorization.Status == AuthorizationStatus.AllowedForGivenGroups && topologyBytes != null)
                {
                    AreaDefinitionItemList list = new AreaDefinitionItemList();
                    list.Deserialize(topologyBytes);

                    // remove groups with no access rights
                    int cnt = 0;
                    // Each top-level area is purged recursively and the counts of removed groups
                    // are summed.
                    foreach (AreaDefinitionItem a in list)
                    {
                        cnt += this.PurgeSubscriptionGroups(a, authorization);
                    }
                    // Top-level areas left with no groups and no child areas are then dropped.
                    // This removal is not counted in cnt, so an area that was empty from the start
                    // is only dropped from the output when some group was also removed.
                    list.RemoveAll(delegate(AreaDefinitionItem item) { return item.AlarmGroups.Count == 0 && item.Areas.Count == 0; });
                    // For example, a top-level area holding one disallowed group and no children
                    // gives cnt 1, the area is dropped and the list is reserialized.
                    if (cnt > 0)
                    {
                        TraceUtil.Info("GetAlarmTopology removed {0} GroupDefinitions to which caller has no access", cnt);
                        topologyBytes = list.Serialize();
                    }
                }
                return (Int32)ret;
            }
            catch (Exception e)
            {
                TraceUtil.Error("GetAlarmTopology failed: {0}", e.Message);
                // Unlike GetAlarmDefinitions, failures here return an empty array rather than
                // null.
                topologyBytes = new byte[0];
                return (Int32)AlarmMuxResponseStatus.UnkownExeption;
            }
        }

        #endregion

        /// <summary>
        /// Purges all AlarmGroups to which a user has no access.
        /// Empty subtrees are purged too.
        /// </summary>
        /// <returns>Number of removed GroupDefinitionItems</returns>
        private int PurgeSubscriptionGroups(AreaDefinitionItem area, Authorization<Guid> authorization)
        {
            // Counts removed groups across this area and all its descendants.
            int removed = 0;

            // remove groups w/o access  
            removed += area.AlarmGroups.RemoveAll(delegate(GroupDefinitionItem item) { return !authorization.IsAllowed(item.GroupId); });

            // At this point the count covers only this area's own groups, so each area logs just
            // its own removals.
            if (removed > 0)
                TraceUtil.Info("removed {0} groups with no access rights from area {1} (id={2})", removed, area.Name, area.Id);

            // propagate access rights to children
            foreach(AreaDefinitionItem a in area.Areas)
            {
                // Children are purged depth first, before the empty-area check below, so a child
                // emptied by its own purge is removed at this level. For example, if area A has
                // child B whose only group is disallowed, B loses that group, then B is removed
                // from A and the call returns 1. If A has no groups of its own either, its caller
                // removes A.
                removed += this.PurgeSubscriptionGroups(a, authorization);
            }

            // remove empty areas
            area.Areas.RemoveAll(delegate(AreaDefinitionItem item) { return item.AlarmGroups.Count == 0 && item.Areas.Count == 0;  });
            // Only removed groups are counted, not removed areas.
            return removed;
        }
    }
}
