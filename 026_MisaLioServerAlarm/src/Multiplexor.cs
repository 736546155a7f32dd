using System;
using System.Collections.Generic;
using System.Threading;
using System.ServiceModel;
using System.Configuration;

using MisaLio.Common;
using MisaLio.Common.Dto.Alarm;
using MisaLio.Server.ClientPool;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.Alarm
{
    /// <summary>
    /// Multiplexes alarm requests over the configured alarm partitions.
    /// </summary>
    public class Multiplexor
    {
        /// <summary>
        /// Retrieves the alarm priority configuration from
        /// the alarm servers.
        /// </summary>
        /// <param name="priorityConfigBytes">Out. Will contain the serialized alarm priority configuration.</param>
        /// <param name="configurator">the configuration</param>
        /// <returns>Status of the operation.</returns>
        public AlarmMuxResponseStatus GetPriorityConfiguration(out Byte[] priorityConfigBytes, IConfigurator configurator)
        {
            TopologyConfigurationSection alarmServersConfig =
                configurator.GetConfiguration().GetSection(ConfigurationConstants.AlarmTopologyServersSection) as TopologyConfigurationSection;

            if (alarmServersConfig == null)
            {
                TraceUtil.Error("Could not load alarm topology configuration");
                priorityConfigBytes = new Byte[0];
                return AlarmMuxResponseStatus.HostOfflineOrConfigurationError;
            }

            foreach (PartitionConfigurationElement partition in alarmServersConfig.AlarmPartitions)
            {
                String[] servers = { partition.PrimaryAlarmServer, partition.SecondaryAlarmServer };

                foreach (String server in servers)
                {
                    // one or the other can be empty if we have only primary or only secondary
                    // configured
                    if (server == null || server.Length == 0)
                        continue;

                    TraceUtil.Verbose("Retrieving priority config for partition {0} from server {1}",
                                      partition.Name, server);

                    ClientBase<IAlarmServer> serverProxy;
                    RequestStatusCodes result = m_proxyFactory.GetClient(server, out serverProxy);
                    if (result == RequestStatusCodes.Ok)
                    {
                        TraceUtil.Verbose("Successfully connected with partition {0}'s server {1}",
                                          partition.Name, server);

                        try
                        {
                            priorityConfigBytes = (serverProxy.InnerChannel as IAlarmServer).GetPriorityConfiguration();

                            return AlarmMuxResponseStatus.Ok;
                        }
                        catch (Exception ex)
                        {
                            TraceUtil.Warning("Communication error during priority configuration request for " +
                                              "partition {0} server {1}: {2}", 
                                              partition.Name, server, ex.Message);
                            continue;
                        }
                    }

                    TraceUtil.Warning("Could not connect with partition {0}'s server {1} -- RequestStatusCodes {2}",
                                      partition.Name, server, result.ToString());
                }
            }

            priorityConfigBytes = new Byte[0];
            return AlarmMuxResponseStatus.NoData;
        }


        /// <summary>
        /// Retrieves the alarm definitions based on the requested alarm groups from the alarm servers.
        /// </summary>
        /// <param name="alarmGroupsString">A serialized SerializableGuidList. The list of alarm groups
        /// for which to retrieve the alarm definitions from the configured alarm options.</param>
        /// <param name="definitionBytes">Out. Will contain the serialized alarm definitions.</param>
        /// <param name="configurator">Injected configurator object-model.</param>
        /// <returns>Status of the operation.</returns>
        public AlarmMuxResponseStatus GetAlarmDefinitions(String alarmGroupsString, out Byte[] definitionBytes, IConfigurator configurator)
        {
            TraceUtil.Verbose("Multiplexor.GetAlarmDefinitions – Beginning to acquire alarm definitions");

            #region Get topology configuration and make sure we have the alarm group/partition association

            // Get topology configuration -- we will need this in a bit
            TopologyConfigurationSection alarmServersConfig =
                configurator.GetConfiguration().GetSection(ConfigurationConstants.AlarmTopologyServersSection) as TopologyConfigurationSection;

            if (alarmServersConfig == null)
            {
                TraceUtil.Error("Could not load alarm topology configuration");
                definitionBytes = new Byte[0];
                return AlarmMuxResponseStatus.HostOfflineOrConfigurationError;
            }


            // Prepare list of the requested alarm groups
            SerializableGuidList requestedAlarmGroups = new SerializableGuidList();
            requestedAlarmGroups.Deserialize(alarmGroupsString);

            GroupDefinitionItemList responseGroupDefinitions = new GroupDefinitionItemList();


            // Sort the requested group by partition
            Dictionary<string, SerializableGuidList> requestedGroupsByPartition = new Dictionary<string, SerializableGuidList>();

            String partitionName;
            foreach (Guid alarmGroup in requestedAlarmGroups)
            {
                lock (m_alarmGroupPartitionAssociationDictionary)
                {
                    if (!m_alarmGroupPartitionAssociationDictionary.ContainsKey(alarmGroup))
                    {
                        try
                        {
                            // Update the group/partition association
                            RefreshAlarmGroupPartitionAssociation(configurator);
                        }
                        catch (Exception ex)
                        {
                            TraceUtil.Error("GetAlarmDefinitions: Failed to refresh \"Alarm Group -> Partition\" association: {0}", ex.Message);

                            definitionBytes = new Byte[0];
                            return AlarmMuxResponseStatus.HostOfflineOrConfigurationError;
                        }

                        if (!m_alarmGroupPartitionAssociationDictionary.ContainsKey(alarmGroup))
                        {
                            TraceUtil.Error("GetAlarmDefinitions: Alarm group {0} is not associated with any alarm partition", alarmGroup);

                            definitionBytes = new Byte[0];
                            return AlarmMuxResponseStatus.HostOfflineOrConfigurationError;
                        }
                    }

                    partitionName = m_alarmGroupPartitionAssociationDictionary[alarmGroup];
                }

                if (!requestedGroupsByPartition.ContainsKey(partitionName))
                    requestedGroupsByPartition.Add(partitionName, new SerializableGuidList());
                requestedGroupsByPartition[partitionName].Add(alarmGroup);
            }

            #endregion

            #region Go through the partitions and contact each corresponding alarm server

            // We have all the requested alarm groups as keys in the dictionary, and as values
            // we have the Guid lists of the requested alarm groups for this partition
            // If the key does not exist, it means we have not request any groups for that partition,
            // and we can skip it.
            foreach (PartitionConfigurationElement partition in alarmServersConfig.AlarmPartitions)
            {
                if (requestedGroupsByPartition.ContainsKey(partition.Name))
                {
                    // We need to contact this alarm partition

                    // First prepare the parameter 
                    String partitionSpecificGroupList = requestedGroupsByPartition[partition.Name].Serialize();

                    String[] servers = { partition.PrimaryAlarmServer, partition.SecondaryAlarmServer };

                    foreach (String server in servers)
                    {
                        // one or the other can be empty if we have only primary or only secondary
                        // configured
                        if (server == null || server.Length == 0)
                            continue;

                        TraceUtil.Verbose("Retrieving alarm definitions for partition {0} from server {1}",
                                          partition.Name, server);

                        ClientBase<IAlarmServer> serverProxy;
                        RequestStatusCodes result = m_proxyFactory.GetClient(server, out serverProxy);
                        if (result == RequestStatusCodes.Ok)
                        {
                            TraceUtil.Verbose("Successfully connected with partition {0}'s server {1}",
                                              partition.Name, server);

                            try
                            {
                                Byte[] responseDefinitionBytes = (serverProxy.InnerChannel as IAlarmServer)
                                    .GetAlarmDefinitions(partitionSpecificGroupList);

                                GroupDefinitionItemList partitionSpecificGroupDefinitions = new GroupDefinitionItemList();
                                partitionSpecificGroupDefinitions.Deserialize(responseDefinitionBytes);

                                responseGroupDefinitions.AddRange(partitionSpecificGroupDefinitions);

                                // We got what we came for, so we can exit the loop
                                break;
                            }
                            catch (Exception ex)
                            {
                                TraceUtil.Warning("GetAlarmDefinitions: Communication error during definition request for " +
                                                  "partition {0}, server {1}: {2}",
                                                  partition.Name, server, ex.Message);

                                // If there is still another chance to connect with a server, keep looping
                                if (String.CompareOrdinal(server, servers[servers.Length-1]) != 0)
                                    continue;
                                // otherwise report error and bail out
                                TraceUtil.Error("GetAlarmDefinitions: Could not successfully retrieve alarm definitions " +
                                                "from requested alarm partitions\". Bailing out!");

                                definitionBytes = new Byte[0];
                                return AlarmMuxResponseStatus.NoData;
                            }

                        }

                        TraceUtil.Warning("GetAlarmDefinitions: Could not connect with partition {0}'s server {1} -- RequestStatusCodes {2}",
                                          partition.Name, server, result.ToString());

                        // If there is still another chance to connect with a server, keep looping
                        if (String.CompareOrdinal(server, servers[servers.Length-1]) != 0)
                            continue;
                        // otherwise report error and bail out
                        TraceUtil.Error("GetAlarmDefinitions: Could not successfully retrieve alarm definitions " +
                                        "from requested alarm partitiones\". Bailing out!");
                        definitionBytes = new Byte[0];
                        return AlarmMuxResponseStatus.NoData;
                    }
                }
            }

            #endregion

            // if we got here, everything went well...
            definitionBytes = responseGroupDefinitions.Serialize();
            TraceUtil.Verbose("Multiplexor.GetAlarmDefinitions -- Successfully");
            return AlarmMuxResponseStatus.Ok;
        }

        /// <summary>
        /// Acknowledges the provided alarm events on the alarm servers.
        /// </summary>
        /// <param name="ackSignalBytes">A serialized AckSignalList. The list of alarm signals to acknowledge.</param>
        /// <param name="message">Additional message entered by the user.</param>
        /// <param name="ackedBy">String identifying who is processing the acknowledgment, typically the username.</param>
        /// <param name="configurator">The configurator (injected)</param>
        /// <returns>Status of the operation (Ok if successful).</returns>
        public AlarmMuxResponseStatus Ack(Byte[] ackSignalBytes, String message, String ackedBy, IConfigurator configurator)
        {
            // First get the alarm partition configuration to find out the alarm servers
            TopologyConfigurationSection alarmServersConfig =
                configurator.GetConfiguration().GetSection(ConfigurationConstants.AlarmTopologyServersSection) as TopologyConfigurationSection;

            if (alarmServersConfig == null)
            {
                TraceUtil.Error("Multiplexor.Ack: Could not load alarm topology configuration");
               return AlarmMuxResponseStatus.HostOfflineOrConfigurationError;
            }

            AckSignalList ackSignals = new AckSignalList();

            if (ackSignalBytes != null && ackSignalBytes.Length > 0)
                ackSignals.Deserialize(ackSignalBytes);


            Dictionary<String, AckSignalList> signalsByPartition = new Dictionary<string, AckSignalList>();

            String partitionName;
            foreach (AckSignal signal in ackSignals)
            {
                lock (m_alarmGroupPartitionAssociationDictionary)
                {
                    if (m_alarmGroupPartitionAssociationDictionary.ContainsKey(signal.GroupId))
                        partitionName = m_alarmGroupPartitionAssociationDictionary[signal.GroupId];
                    else
                    {
                        TraceUtil.Warning("Multiplexor.Ack: Alarm event with GroupId {0} and AlarmId {1} is not associated with " +
                                          "any alarm partition", signal.GroupId, signal.AlarmId);
                        return AlarmMuxResponseStatus.HostOfflineOrConfigurationError;
                    }
                }

                if (!signalsByPartition.ContainsKey(partitionName))
                    signalsByPartition.Add(partitionName, new AckSignalList());
                signalsByPartition[partitionName].Add(signal);
            }

            int totalAcknowledgements = 0;

            foreach (PartitionConfigurationElement partition in alarmServersConfig.AlarmPartitions)
            {
                if (!signalsByPartition.ContainsKey(partition.Name))
                    continue;

                int partitionAcknowledgements = 0;

                // We need to contact this alarm partition
                // First prepare the parameter 
                Byte[] ackedSignals = signalsByPartition[partition.Name].Serialize();


                String[] servers = { partition.PrimaryAlarmServer, partition.SecondaryAlarmServer };

                foreach (String server in servers)
                {
                    // one or the other can be empty if we have only primary or only secondary
                    // configured
                    if (server == null || server.Length == 0)
                        continue;

                    TraceUtil.Verbose("Multiplexor.Ack: Acknowledging alarms from partition {0} on server {1}",
                                      partition.Name, server);

                    ClientBase<IAlarmServer> serverProxy;
                    RequestStatusCodes result = m_proxyFactory.GetClient(server, out serverProxy);
                    if (result == RequestStatusCodes.Ok)
                    {
                        TraceUtil.Verbose("Newly connected with partition {0}'s server {1}",
                                          partition.Name, server);
                        try
                        {
                            int acknowledgements = (serverProxy.InnerChannel as IAlarmServer).Ack(ackedSignals, message, ackedBy);

                            if (acknowledgements > partitionAcknowledgements)
                                partitionAcknowledgements = acknowledgements;

                            continue;
                        }
                        catch (Exception ex)
                        {
                            TraceUtil.Warning("Multiplexor.Ack: Communication error during acknowledgment for partition {0} server {1}:  {2}",
                                              partition.Name, server, ex.Message);
                            continue;
                        }
                    }

                    TraceUtil.Warning("Multiplexor.Ack: Could not connect with partition {0}'s server {1} -- RequestStatusCodes {2}",
                                              partition.Name, server, result.ToString());
                }
                totalAcknowledgements += partitionAcknowledgements;

            }

            // Check if we have acknowledged everything
            if (totalAcknowledgements != ackSignals.Count)
            {
                TraceUtil.Error("Multiplexor.Ack: Could not acknowledge all requested alarms");
                return AlarmMuxResponseStatus.NoData;
            }


            TraceUtil.Verbose("Multiplexor.Ack -- Successful");
            return AlarmMuxResponseStatus.Ok;
        }

        /// <summary>
        /// Gets updates from the alarm servers.
        /// </summary>
        /// <param name="alarmGroupsString">A serialized SerializableGuidList. The list of alarm groups
        /// for which to retrieve the alarm updates from the configured alarm options.</param>
        /// <param name="responseEventBytes">Out. Will contain the serialized updates.</param>
        /// <param name="checkPointsBytes">In/Out. In: Optional. On initial update request any serialized check point if available or desired.
        /// Out: New check points serialized into AlarmCheckPointList for the updates with the last event fetched per check point.</param>
        /// <param name="configurator">Injected configurator object-model.</param>
        /// <returns>Status of the operation (Ok if successful).</returns>
        public AlarmMuxResponseStatus GetUpdates(String alarmGroupsString, out byte[] responseEventBytes, ref byte[] checkPointsBytes, IConfigurator configurator)
        {
            TraceUtil.Verbose("Multiplexor.GetUpdates -- ENTER");
            #region Get topology configuration and make sure we have the alarm group/partition association

            // Requests sent to the alarm servers, one per partition
            List<AlarmStatusAggregator> requestsToServers = new List<AlarmStatusAggregator>();

            // Sort the requested groups by partition
            Dictionary<string, SerializableGuidList> requestedGroupsByPartition = new Dictionary<string, SerializableGuidList>();

            SerializableGuidList requestedAlarmGroups = new SerializableGuidList();
            requestedAlarmGroups.Deserialize(alarmGroupsString);

            AlarmCheckPointList checkPointList = new AlarmCheckPointList();
            if (checkPointsBytes != null && checkPointsBytes.Length > 0)
                checkPointList.Deserialize(checkPointsBytes);

            // See if any alarm group is requested
            if (requestedAlarmGroups.Count == 0)
            {
                // No need to contact anything if no alarm group is requested
                AlarmEventList lEv = new AlarmEventList();
                responseEventBytes = lEv.Serialize();
                return AlarmMuxResponseStatus.Ok;
            }

            #region "Sort the requested alarm groups by partition"

            foreach (Guid alarmGroup in requestedAlarmGroups)
            {
                string partitionName;
                lock (m_alarmGroupPartitionAssociationDictionary)
                {
                    if (!m_alarmGroupPartitionAssociationDictionary.ContainsKey(alarmGroup))
                    {
                        try
                        {
                            // Update the group/partition association
                            RefreshAlarmGroupPartitionAssociation(configurator);
                        }
                        catch (Exception ex)
                        {
                            TraceUtil.Error("GetUpdates: Failed to refresh \"Alarm Group -> Partition\" association: {0}", ex.Message);

                            responseEventBytes = null;
                            return AlarmMuxResponseStatus.HostOfflineOrConfigurationError;
                        }

                        if (!m_alarmGroupPartitionAssociationDictionary.ContainsKey(alarmGroup))
                        {
                            TraceUtil.Error("GetUpdates: Alarm group {0} is not associated with any alarm partition", alarmGroup);

                            responseEventBytes = null;
                            return AlarmMuxResponseStatus.HostOfflineOrConfigurationError;
                        }
                        checkPointList.Clear();
                    }

                    partitionName = m_alarmGroupPartitionAssociationDictionary[alarmGroup];
                }

                if (!requestedGroupsByPartition.ContainsKey(partitionName))
                    requestedGroupsByPartition.Add(partitionName, new SerializableGuidList());
                requestedGroupsByPartition[partitionName].Add(alarmGroup);
            }
            #endregion

            #endregion

            #region Contact each corresponding alarm host
            TraceUtil.Verbose("Multiplexer.GetUpdates -- Creating requests to alarm servers");
            foreach (string partitionName in m_alarmPartitionHostDictionary.Keys)
            {
                // Skip partitions for which no alarm group was requested
                if (!requestedGroupsByPartition.ContainsKey(partitionName))
                    continue;

                // Find if we have any check points for this partition
                long primaryCheckPointEventID;
                long secondaryCheckPointEventID;

                AlarmCheckPoint checkPoint = checkPointList.FindByPartitionName(partitionName);
                if (checkPoint != null)
                {
                    primaryCheckPointEventID = checkPoint.PrimaryLastEventId;
                    secondaryCheckPointEventID = checkPoint.SecondaryLastEventId;
                }
                else
                {
                    TraceUtil.Info("GetUpdates: No check point found for partition {0}", partitionName);
                    primaryCheckPointEventID = 0L;
                    secondaryCheckPointEventID = long.MinValue;
                }

                // Find the servers for this partition and try each if needed
                string partitionSpecificGroupList = requestedGroupsByPartition[partitionName].Serialize();

                string primaryServer;
                string secondaryServer;
                lock (m_alarmPartitionHostDictionary)
                {
                    if (m_alarmPartitionHostDictionary.ContainsKey(partitionName))
                    {
                        primaryServer = m_alarmPartitionHostDictionary[partitionName].Name;
                        secondaryServer = m_alarmPartitionHostDictionary[partitionName].Alias;
                    }
                    else
                    {
                        TraceUtil.Error("GetUpdates: No partition / host(s) association found for partition {0}", partitionName);
                        responseEventBytes = null;
                        return AlarmMuxResponseStatus.HostOfflineOrConfigurationError;
                    }
                }


                AlarmStatusAggregator request = new AlarmStatusAggregator();
                request.ServerName = partitionName;

                // Create asynchronous requests to the primary and secondary servers configured for this partition
                // Note that in the event that one is null, we create an AlarmMuxRequest with a failed status, 
                // which will be identifyable after the loop below
                if (!String.IsNullOrEmpty(primaryServer))
                    request.PrimaryRequest = RequestingDataFromHost(primaryServer, partitionSpecificGroupList, primaryCheckPointEventID);
                else 
                    request.PrimaryRequest = new AlarmMuxRequest(RequestStatusCodes.UnableToCreateProxy, primaryServer);

                if (!String.IsNullOrEmpty(secondaryServer))
                    request.SecondaryRequest = RequestingDataFromHost(secondaryServer, partitionSpecificGroupList, secondaryCheckPointEventID);
                else
                    request.SecondaryRequest = new AlarmMuxRequest(RequestStatusCodes.UnableToCreateProxy, secondaryServer);

                requestsToServers.Add(request);
            }

            // Now we sent out all requests to the servers... we need to wait for them
            foreach (AlarmStatusAggregator request in requestsToServers)
            {
                if (request.PrimaryRequest.StatusCode == RequestStatusCodes.Pending)
                {
                    try
                    {
                        ThreadPool.QueueUserWorkItem(GetUpdatesResponseHandler, request.PrimaryRequest);
                    }
                    catch (Exception e)
                    {
                        TraceUtil.Error("GetUpdates failed while attempting to communciate with server {0}: {1}", request.ServerName, e.Message);
                    }
                }
                if (request.SecondaryRequest.StatusCode == RequestStatusCodes.Pending)
                {
                    try
                    {
                        ThreadPool.QueueUserWorkItem(GetUpdatesResponseHandler, request.SecondaryRequest);
                    }
                    catch (Exception e)
                    {
                        TraceUtil.Error("GetUpdates failed while attempting to communciate with server {0}: {1}", request.ServerName, e.Message);
                    }
                }
            }

            ManualResetEvent[] handles = new ManualResetEvent[requestsToServers.Count * 2];
            for (int i = 0; i < requestsToServers.Count; i++)
            {
                handles[i * 2] = requestsToServers[i].PrimaryRequest.CompletionEvent;
                handles[i * 2 + 1] = requestsToServers[i].SecondaryRequest.CompletionEvent;
            }

            DateTime start = DateTime.UtcNow;
            WaitHandle.WaitAll(handles, 10000, false);
            DateTime end = DateTime.UtcNow;

            TraceUtil.Verbose("GetUpdates -- WaitAll returned in {0} ms", end.Subtract(start).TotalMilliseconds);

            #endregion

            #region Process asynchronous responses and assemble response 
            AlarmMuxResponseStatus returnStatus = AlarmMuxResponseStatus.Ok;

            AlarmEventList responseAlarmEvents = new AlarmEventList();
            AlarmCheckPointList responseAlarmCheckPoints = new AlarmCheckPointList();

            foreach (AlarmStatusAggregator request in requestsToServers)
            {
                if (request.PrimaryRequest.Payload != null)
                {
                    AlarmEventList primaryEvents = new AlarmEventList();
                    primaryEvents.Deserialize(request.PrimaryRequest.Payload);
                    responseAlarmEvents.AddRange(primaryEvents);
                    TraceUtil.Verbose("GetUpdates -- Received {0} alarms from primary", primaryEvents.Count);
                }
                if (request.SecondaryRequest.Payload != null)
                {
                    AlarmEventList secondaryEvents = new AlarmEventList();
                    secondaryEvents.Deserialize(request.SecondaryRequest.Payload);
                    responseAlarmEvents.AddRange(secondaryEvents);
                    TraceUtil.Verbose("GetUpdates -- Received {0} alarms from secondary", secondaryEvents.Count);
                }
                AlarmMuxResponseStatus status = request.ResolveStatus();
                if (returnStatus == AlarmMuxResponseStatus.Ok && status != AlarmMuxResponseStatus.Ok)
                    returnStatus = status;

                // Build check point list for return
                responseAlarmCheckPoints.Add(
                    new AlarmCheckPoint()
                    {
                        PartitionName = request.ServerName,
                        PrimaryLastEventId = request.PrimaryRequest.RequestId,
                        SecondaryLastEventId = request.SecondaryRequest.RequestId,
                    });
                TraceUtil.Verbose("GetUpdates: New check point for partition {0}, primary {1} / secondary {2}", request.ServerName, request.PrimaryRequest.RequestId, request.SecondaryRequest.RequestId);
            }

            // Serialize the new check point list
            checkPointsBytes = responseAlarmCheckPoints.Serialize();

            // Make sure the result is sorted by timestamp
            responseAlarmEvents.Sort();
            responseEventBytes = responseAlarmEvents.Serialize();
            TraceUtil.Verbose("GetUpdates -- Returned {0} events in response", responseAlarmEvents.Count);

            return returnStatus;
            #endregion
        }




        /// <summary>
        /// Runs one GetUpdates request on a pool thread (Mono's WCF client cannot end an asynchronous call with a ref parameter).
        /// </summary>
        /// <param name="state">The AlarmMuxRequest</param>
        private static void GetUpdatesResponseHandler(object state)
        {
            AlarmMuxRequest transaction = (AlarmMuxRequest)state;
            
            try
            {
                transaction.Payload = transaction.AlarmServer.GetUpdates(transaction.ServerAddress, ref transaction.RequestId);
                transaction.StatusCode = RequestStatusCodes.CompletedSuccessfully;
            }
            catch (FaultException<ExceptionDetail> fex)
            {
                transaction.StatusCode = RequestStatusCodes.Exception;
                TraceUtil.Error("Fault Exception with server {0}: Message {1}", transaction.Message, fex.Message);
            }
            catch (Exception ex)
            {
                transaction.StatusCode = RequestStatusCodes.Exception;
                TraceUtil.Error("Exception in transaction to server {0}: Message {1}", transaction.Message, ex.Message);
            }
            finally
            {
                // Signal continuation of thread specific to this request
                transaction.CompletionEvent.Set();
            }
        }

        private AlarmMuxRequest RequestingDataFromHost(string serverName, string pSpecificGroupList, long pCheckPointEventID)
        {
            RequestStatusCodes result;
            ClientBase<IAlarmServer> proxy;
            AlarmMuxRequest desc;
            result = m_proxyFactory.GetClient(serverName, out proxy);
            if (result == RequestStatusCodes.Ok)
            {
                desc = new AlarmMuxRequest((proxy.InnerChannel as IAlarmServer), pSpecificGroupList, pCheckPointEventID, serverName);
            }
            else
            {
                desc = new AlarmMuxRequest(result, serverName);
            }
            return desc;
        }

        /// <summary>
        /// Refresh the dictionary mapping alarm groups to partition names by reading the alarm
        /// partition configuration data and reading all alarm groups from all configured partitions
        /// and storing them in the dictionary.
        /// </summary>
        private void RefreshAlarmGroupPartitionAssociation(IConfigurator configurator)
        {
            if (m_lastGroupRefresh.AddSeconds(10) > DateTime.Now)
                // We don't need to do this frequently
                return;

            TraceUtil.Verbose("Refreshing alarm group / partition association");

            TopologyConfigurationSection alarmServersConfig =
                configurator.GetConfiguration().GetSection(ConfigurationConstants.AlarmTopologyServersSection) as TopologyConfigurationSection;

            if (alarmServersConfig == null)
            {
                TraceUtil.Error("Could not load alarm topology configuration");
                return;
            }


            lock (m_alarmGroupPartitionAssociationDictionary)
            {
                m_alarmGroupPartitionAssociationDictionary.Clear();
                
                lock (m_alarmPartitionHostDictionary)
                {
                    m_alarmPartitionHostDictionary.Clear();

                    try
                    {
                        // Go through all partitions
                        foreach (PartitionConfigurationElement partition in alarmServersConfig.AlarmPartitions)
                        {
                            // Go through all areas associated with this partition
                            // After this we should have all the alarm group GUIDs associated with a partition name 
                            foreach (AreaConfigurationElement area in partition.Areas)
                            {
                                ProcessAreaConfiguration(area, partition.Name);
                            }
                            // Also take note of the servers for this partition
                            m_alarmPartitionHostDictionary.Add(partition.Name, new AlarmNamePair(partition.PrimaryAlarmServer, 
                                                                                                 partition.SecondaryAlarmServer));
                        }
                    }
                    catch (Exception e)
                    {
                        TraceUtil.Error("Unable to refresh alarm configuration. Exception caught with message {0}", e.ToString());
                    }
                }
            }
            
            m_lastGroupRefresh = DateTime.Now;
            TraceUtil.Verbose("Alarm group / partition association refreshed");
        }

        /// <summary>
        /// Processes a specific area in the alarm configuration data and stores the association of
        /// the alarm groups to the partition name the area is associated with.
        /// </summary>
        /// <param name="pArea">AreaConfigurationElement for the area from an AlarmHostConfigurationElement.</param>
        /// <param name="pAlarmHostName">Name of the AlarmHostConfigurationElement the area is associated with.</param>
        void ProcessAreaConfiguration(AreaConfigurationElement pArea, String pAlarmHostName)
        {
            // Process the sub areas
            foreach (AreaConfigurationElement subArea in pArea.Areas)
            {
                ProcessAreaConfiguration(subArea, pAlarmHostName);
            }

            // Process the groups defined
            foreach (AlarmGroupConfigurationElement alarmGroup in pArea.AlarmGroups)
            {
                Guid groupGuid;
                try
                {
                    groupGuid = new Guid(alarmGroup.AlarmGroupId);
                }
                catch (Exception)
                {
                    TraceUtil.Error("Configuration specifies invalid alarm group guid {0} in area {1} in partition {2}.", alarmGroup.AlarmGroupId, pArea.Id, pAlarmHostName);
                    throw;
                }
                
                if (!m_alarmGroupPartitionAssociationDictionary.ContainsKey(groupGuid))
                {
                    m_alarmGroupPartitionAssociationDictionary.Add(groupGuid, pAlarmHostName);
                    TraceUtil.Info("Associated group {0} with partition {1}", groupGuid, pAlarmHostName);
                }
            }
        }


        
        /// <summary>
        /// Gets the alarm topology that is configured in the server.
        /// </summary>
        /// <param name="topologyBytes">Out. Will contain the serialized alarm topology.</param>
        /// <param name="configurator">The configurator object-model.</param>
        /// <returns>Status of the operation.</returns>
        public AlarmMuxResponseStatus GetAlarmTopology(out Byte[] topologyBytes, IConfigurator configurator)
        {
            TopologyConfigurationSection alarmServersConfig =
                configurator.GetConfiguration().GetSection(ConfigurationConstants.AlarmTopologyServersSection) as TopologyConfigurationSection;

            if (alarmServersConfig == null)
            {
                TraceUtil.Error("Could not load alarm topology configuration");
                topologyBytes = new Byte[0];
                return AlarmMuxResponseStatus.HostOfflineOrConfigurationError;
            }

            AreaDefinitionItemList responseTopology = new AreaDefinitionItemList();
            try
            {
                foreach (PartitionConfigurationElement partition in alarmServersConfig.AlarmPartitions)
                {
                    // We always have a list of top level area (each partition has 1, but the area configuration can 
                    // define any number of areas as root nodes
                    responseTopology.AddRange(ProcessAreaStructure(partition.Areas));
                }
            }
            catch (Exception e)
            {
                TraceUtil.Error("Unable to refresh alarm configuration. Exception caught with message {0}", e.ToString());
                topologyBytes = new Byte[0];
                return AlarmMuxResponseStatus.HostOfflineOrConfigurationError;
            }

            topologyBytes = responseTopology.Serialize();
            return AlarmMuxResponseStatus.Ok;
        }

        /// <summary>
        /// Recursive method that reads the area/child area structure defined in the configuration and computes the matching 
        /// structure serializable structure that is returned.
        /// </summary>
        /// <param name="pConfigurationArea">AreaConfigurationElementCollection representing the area structure 
        /// as defined by the alarm server configuration.</param>
        /// <returns>AreaDefinitionItemList defining the full add related areas along with their defined groups.</returns>
        private AreaDefinitionItemList ProcessAreaStructure(AreaConfigurationElementCollection pConfigurationArea)
        {
            AreaDefinitionItemList returnAreaDefinitionList = new AreaDefinitionItemList();

            if (pConfigurationArea != null)
            {
                foreach (AreaConfigurationElement pArea in pConfigurationArea)
                {
                    AreaDefinitionItem area = new AreaDefinitionItem();

                    try
                    {
                        area.Id = new Guid(pArea.Id);
                    }
                    catch (Exception)
                    {
                        TraceUtil.Error("Configuration specifies invalid area guid {0} (name {1}).", pArea.Id, pArea.Name);
                        throw;
                    }

                    if (pArea.AlarmGroups != null)
                    {
                        foreach (AlarmGroupConfigurationElement alarmGroup in pArea.AlarmGroups)
                        {
                            try
                            {
                                area.AlarmGroups.Add(new GroupDefinitionItem()
                                                      {
                                                          GroupId = new Guid(alarmGroup.AlarmGroupId),
                                                          Description = alarmGroup.Description
                                                      });
                            }
                            catch (Exception)
                            {
                                TraceUtil.Error("Configuration specifies invalid alarm group guid {0} for area {1}.", alarmGroup.AlarmGroupId, pArea.Id);
                                throw;
                            }
                        }
                    }

                    area.Name = pArea.Name;
                    area.Areas = this.ProcessAreaStructure(pArea.Areas);

                    returnAreaDefinitionList.Add(area);
                }
            }

            return returnAreaDefinitionList;
        }


        private Dictionary<string, AlarmNamePair> m_alarmPartitionHostDictionary = new Dictionary<string, AlarmNamePair>();
        /// <summary>
        /// Dictionary of alarm groups associations with partitions. Has to be locked before accessing because 
        /// RefreshAlarmGroupPartitionAssociation can be called from any of the worker threads.
        /// </summary>
        private Dictionary<Guid, string> m_alarmGroupPartitionAssociationDictionary = new Dictionary<Guid,string>();
        /// <summary>
        /// Last DateTime RefreshAlarmGroupPartitionAssociation was successful
        /// </summary>
        private DateTime m_lastGroupRefresh = DateTime.MinValue;

        private AlarmClientPool m_proxyFactory = new AlarmClientPool();

    }
}
