/*
 * Routes live-data, read, write, end-session and definition requests to the live data servers that
 * own each data source. Data source names map to partition names, and each partition maps to a
 * primary (Original) and a secondary (Alternate) server URI. Both maps are reloaded from the
 * TopologyConfigurationSection on a lookup miss or when empty, at most once per 10 seconds.
 * fetchPartitionsForBatch records which partitions a batch touched, so later item-less polls and
 * EndSession reach the same partitions. Each shared dictionary is locked on itself; when locks
 * nest they are taken in the order batch map, data source map, partition map.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;
using MisaLio.Common;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Server.Diagnostics;
using MisaLio.Server.ClientPool;

namespace MisaLio.Server.LiveData
{
	public class Multiplexor
	{
		/// <summary>
		/// Dictionary to speed-up retrieval of data source mappings.
		/// Key: DataSourceName
		/// Value: LiveDataPartitionName
		/// </summary>
		private Dictionary<string, string> _dataSourceToPartitionMap = new Dictionary<string, string>();

		/// <summary>
		/// Dictionary to speed-up retrieval of live data server URIs.
		/// Key: LiveDataPartitionName
		/// Value: The partition's data proxy at data source level.
		/// </summary>
		private Dictionary<string, NameOverride> _partitionToLiveDataServerMap = new Dictionary<string, NameOverride>();

		/// <summary>
		/// Dictionary to speed-up retrieval of the partitions of a batch.
		/// Key: LiveDataBatchId
		/// Value: List of LiveDataPartitionName in which an on-going retrieval is under process.
		/// </summary>
		private Dictionary<Guid, List<string>> _batchIdToPartitionNamesMap = new Dictionary<Guid, List<string>>();
		/// <summary>
		/// Time of the last completed reload, in local clock time. MinValue makes the first
		/// refreshDataSourceMap call run, and the field is only updated after both maps have been
		/// rebuilt.
		/// </summary>
		private DateTime _lastRefreshTime = DateTime.MinValue;

		/// <summary>
		/// Pooled WCF clients keyed by server URI. makeConnection, Write, EndSession and
		/// GetDataSourceDefinitions share it; Read opens its own client instead.
		/// </summary>
		private LiveDataPool _connectionPool = new LiveDataPool();

		/// <summary>
		/// Fans one batch poll out to the primary and secondary server of each partition the batch
		/// touches, waits up to 10 seconds for them, and merges their items into responseItems.
		/// checkPoints carries per-partition cookies both ways: incoming cookies are sent to the
		/// servers, and on return the list holds the cookies the servers handed back. Returns a
		/// LiveDataMuxResponseStatus cast to int; on early failures responseItems is null.
		/// </summary>
		public int GetLiveData(
			Guid batchDefinitionId,
			Guid clientId,
			int lifeSpan,
			LiveDataRequestItemList requestItems,
			bool getHistory,
			ref LiveDataCheckPointList checkPoints,
			out LiveDataResponseItemList responseItems,
			IConfigurator configurator)
		{
			TraceUtil.Verbose("GetLiveData({0}, {1}, {2})", batchDefinitionId, clientId, lifeSpan);
			
			var serverRequestItems = new List<ResponseStatusPair>();

			List<string> partitionsToInvoke = null;

			var partitionToRequestItemsMap = new Dictionary<string, LiveDataRequestItemList>();

			// A null list is replaced before any return statement, so the ref argument always
			// comes back non-null.
			if (checkPoints == null)
			{
				checkPoints = new LiveDataCheckPointList();
			}

			// Set through fetchPartitionsForBatch when a data source lookup missed and a reload
			// was attempted.
			var batchRefersToPrevMessage = false;

			if (requestItems != null && requestItems.Count > 0)
			{
				// Also stores the batch's distinct partition list for later polls. Null means some
				// data source still had no partition after the reload attempt.
				partitionsToInvoke = fetchPartitionsForBatch(batchDefinitionId, requestItems, ref batchRefersToPrevMessage, configurator);
				
				if (partitionsToInvoke == null)
				{
					TraceUtil.Error("LiveDataMux.Multiplexor::GetLiveData: fetchPartitionsForBatch() for BatchId({0}), ClientId({1}) failed",
						batchDefinitionId, clientId);
					responseItems = null;
					return (int)LiveDataMuxResponseStatus.InternalError;
				}

				// Clearing the list makes every partition in the loop below fall back to cookie 0.
				if (batchRefersToPrevMessage)
				{
					checkPoints.Clear();
				}
				// Groups items by partition. For example, items on A and C in P1 and B in P2 give
				// P1: [A, C] and P2: [B]; each list is serialized once per partition below.
				foreach (var requestItem in requestItems)
				{
					string partitionName;
					lock (this._dataSourceToPartitionMap)
					{
						if (!this._dataSourceToPartitionMap.ContainsKey(requestItem.DataSourceName))
						{
							TraceUtil.Error("LiveDataMux.Multiplexor::GetLiveData() => BatchId({0}), ClientId({1}), DataSourceName({2}) was not not found in any of the Partitions.",
								batchDefinitionId, clientId, requestItem.DataSourceName);
							responseItems = null;
							return (int)LiveDataMuxResponseStatus.InternalError;
						}
						partitionName = this._dataSourceToPartitionMap[requestItem.DataSourceName];
					}

					if (!partitionToRequestItemsMap.ContainsKey(partitionName))
					{
						partitionToRequestItemsMap.Add(partitionName, new LiveDataRequestItemList());
					}

					partitionToRequestItemsMap[partitionName].Add(requestItem);
				}
			}
			else
			{
				// No items means a follow-up poll for an earlier batch. The partitions stored by
				// its last item-carrying call are reused, and an unknown batch answers Idle rather
				// than an error.
				lock (this._batchIdToPartitionNamesMap)
				{
					if (this._batchIdToPartitionNamesMap.ContainsKey(batchDefinitionId))
					{
						partitionsToInvoke = this._batchIdToPartitionNamesMap[batchDefinitionId];
					}
					else
					{
						TraceUtil.Info("Partitions for batch ({0}) is missing while issuing checkpoints for clientId {1}", batchDefinitionId, clientId);
						responseItems = null;
						return (int)LiveDataMuxResponseStatus.Idle;
					}
				}
			}

			TraceUtil.Verbose("LiveDataMux.Multiplexor::GetLiveData() => Successfully determined target partitions BatchId({0}), ClientId({1})", batchDefinitionId, clientId);

			foreach (var partitionName in partitionsToInvoke)
			{
				byte[] requestItemsBytes = null;
				// The map is empty only on follow-up polls, so requestItemsBytes stays null there
				// and the servers receive no item list.
				if (partitionToRequestItemsMap.Count != 0)
				{
					LiveDataRequestItemList requestItemListForCurrentPartition = partitionToRequestItemsMap[partitionName];
					requestItemsBytes = requestItemListForCurrentPartition.Serialize();
				}

				long primaryLastQueriedCookie;
				long secondaryLastQueriedCookie;

				// A partition with no incoming checkpoint is queried from cookie 0 on both
				// servers.
				var checkpointInCurrentPartition = checkPoints.FindByPartitionName(partitionName);
				if (checkpointInCurrentPartition != null)
				{
					primaryLastQueriedCookie = checkpointInCurrentPartition.PrimaryLastQueriedCookie;
					secondaryLastQueriedCookie = checkpointInCurrentPartition.SecondaryLastQueriedCookie;
				}
				else
				{
					TraceUtil.Info("LiveDataMux.Multiplexor::GetLiveData() => CheckPoint for partition({2}) is missing while issuing checkpoints for BatchId({0}), ClientId({1})",
						batchDefinitionId, clientId, partitionName);
					primaryLastQueriedCookie = 0L;
					secondaryLastQueriedCookie = 0L;
				}

				TraceUtil.Verbose("LiveDataMux.Multiplexor::GetLiveData() => BatchId({0}), ClientId({1}),{2},{3}", batchDefinitionId, clientId, primaryLastQueriedCookie, secondaryLastQueriedCookie);

				string primaryDataSourceUri, secondaryDataSourceUri;
				// A partition no longer in the map ends the whole call with InternalError before
				// any server call is queued.
				lock (this._partitionToLiveDataServerMap)
				{
					if (this._partitionToLiveDataServerMap.ContainsKey(partitionName))
					{
						primaryDataSourceUri = this._partitionToLiveDataServerMap[partitionName].Original;
						secondaryDataSourceUri = this._partitionToLiveDataServerMap[partitionName].Alternate;
					}
					else
					{
						TraceUtil.Error("LiveDataMux.Multiplexor::GetLiveData() => BatchId({0}), ClientId({1}), Partition({2}) was not found while choosing data source",
							batchDefinitionId, clientId, partitionName);
						responseItems = null;
						return (int)LiveDataMuxResponseStatus.InternalError;
					}
				}

				// Each pair always has both sides filled. A blank URI gets a ConnectionFailure
				// request, so the later loops can dereference First and Second directly.
				var requestItem = new ResponseStatusPair { Key = partitionName };

				if (!string.IsNullOrEmpty(primaryDataSourceUri))
				{
					requestItem.First = makeConnection(primaryDataSourceUri, requestItemsBytes, primaryLastQueriedCookie);
				}
				else
				{
					requestItem.First = new PendingRequest(RequestStatusCodes.ConnectionFailure, primaryDataSourceUri);
				}

				if (!string.IsNullOrEmpty(secondaryDataSourceUri))
				{
					requestItem.Second = 
						makeConnection(secondaryDataSourceUri, requestItemsBytes, secondaryLastQueriedCookie);
				}
				else
				{
					requestItem.Second = new PendingRequest(RequestStatusCodes.ConnectionFailure, secondaryDataSourceUri);
				}

				serverRequestItems.Add(requestItem);
			}
			
			// Only sides that obtained a pooled client are dispatched; the others keep their
			// failure status.
			foreach (var serverRequestItem in serverRequestItems)
			{
				if (serverRequestItem.First.Status == RequestStatusCodes.Success)
				{
					try
					{
						// Mono's WCF client cannot run the Begin/End pair with out parameters: the
						// synchronous call runs on a pool thread, so both servers are still asked at once.
						var request = serverRequestItem.First;
						System.Threading.ThreadPool.QueueUserWorkItem(state => GetDataCompleted(request, batchDefinitionId, clientId, lifeSpan, getHistory));
					}
					catch (Exception exception)
					{
						TraceUtil.Error(
							"LiveDataMux.Multiplexor::GetLiveData() => Primary Server in Partition({2}) threw an exception while invoking BeginGetLiveData for BatchId({0}), ClientId({1}) reason {3}",
							batchDefinitionId, clientId, serverRequestItem.Key, exception.Message);
					}
				}

				if (serverRequestItem.Second.Status == RequestStatusCodes.Success)
				{
					try
					{
						var request = serverRequestItem.Second;
						System.Threading.ThreadPool.QueueUserWorkItem(state => GetDataCompleted(request, batchDefinitionId, clientId, lifeSpan, getHistory));
					}
					catch (Exception exception)
					{
						TraceUtil.Error(
							"LiveDataMux.Multiplexor::GetLiveData() => Primary Server in Partition({2}) threw an exception while invoking BeginGetLiveData for BatchId({0}), ClientId({1}) reason {3}",
							batchDefinitionId, clientId, serverRequestItem.Key, exception.Message);
					}
				}
			}

			// Two handles per partition: slot 2k is partition k's primary and 2k+1 its secondary.
			// For example, three partitions give six handles.
			var eventHandleFromAllThreads = new System.Threading.ManualResetEvent[2 * serverRequestItems.Count];
			for (var serverRequestItemIndex = 0; serverRequestItemIndex < serverRequestItems.Count; serverRequestItemIndex++)
			{
				eventHandleFromAllThreads[serverRequestItemIndex * 2] =
					serverRequestItems[serverRequestItemIndex].First.CompletionEvent;

				eventHandleFromAllThreads[serverRequestItemIndex * 2 + 1] =
					serverRequestItems[serverRequestItemIndex].Second.CompletionEvent;
			}

			var startTime = DateTime.UtcNow;
			// Returns when every request has signalled or after 10000 ms. The result is not
			// checked, so the merge below reads whatever each request holds at that point.
			System.Threading.WaitHandle.WaitAll(eventHandleFromAllThreads, 10000, false);
			var endTime = DateTime.UtcNow;
			TraceUtil.Verbose("LiveDataMux.Multiplexor::GetLiveData() => BatchId({0}), ClientId({1}) WaitAll returned after {2}(ms)", batchDefinitionId, clientId, endTime.Subtract(startTime).TotalMilliseconds);

			var overAllStatus = LiveDataMuxResponseStatus.Success;

			responseItems = new LiveDataResponseItemList();
			var localCheckPoints = new LiveDataCheckPointList();

			foreach (var serverRequestItem in serverRequestItems)
			{
				// Both servers' items are appended, so a partition answered by both primary and
				// secondary contributes two sets. They are only ordered by the Sort at the end.
				if (serverRequestItem.First.ResponseBytes != null)
				{
					var serverResponse = new LiveDataResponseItemList();
					serverResponse.Deserialize(serverRequestItem.First.ResponseBytes);

					responseItems.AddRange(serverResponse);
					TraceUtil.Verbose("LiveDataMux.Multiplexor::GetLiveData() => BatchId({0}), ClientId({1}) primary partiion returned ({2}) items", batchDefinitionId, clientId, serverResponse.Count);
				}

				if (serverRequestItem.Second.ResponseBytes != null)
				{
					var serverResponse = new LiveDataResponseItemList();
					serverResponse.Deserialize(serverRequestItem.Second.ResponseBytes);

					responseItems.AddRange(serverResponse);
					TraceUtil.Verbose("LiveDataMux.Multiplexor::GetLiveData() => BatchId({0}), ClientId({1}) secondary partiion returned ({2}) items", batchDefinitionId, clientId, serverResponse.Count);
				}
				var statusFromLDS = serverRequestItem.Combine();

				// The first non-Success partition status wins, except that Idle from any partition
				// overrides it. For example, Success, InternalError, Idle gives Idle, while
				// ConnectionFailure then InternalError gives ConnectionFailure.
				if ((overAllStatus == LiveDataMuxResponseStatus.Success && statusFromLDS != LiveDataMuxResponseStatus.Success)
					|| (statusFromLDS == LiveDataMuxResponseStatus.Idle ))
				{
					overAllStatus = statusFromLDS;
				}

				// The new cookies are the RequestId values each server returned through
				// GetDataCompleted. A side that was not dispatched keeps the RequestId its
				// PendingRequest was built with.
				var localCheckPoint = new LiveDataCheckPoint
                                         {
                                             PartitionName = serverRequestItem.Key,
                                             PrimaryLastQueriedCookie = 
												serverRequestItem.First.RequestId,
                                             SecondaryLastQueriedCookie = 
												serverRequestItem.Second.RequestId,
                                             PartitionResponseStatus = (byte)statusFromLDS
                                         };

				// Failed partitions get every configured data source name flagged true in their
				// checkpoint, read from the current configuration. Success and Idle leave
				// DataSourceNames unset.
				switch (statusFromLDS)
				{
					case LiveDataMuxResponseStatus.Success:
					case LiveDataMuxResponseStatus.Idle: break;
					default:
					{
						var configuration = configurator.GetConfiguration();
						var topologySection =
							configuration.GetSection("TopologyConfigurationSection") as TopologyConfigurationSection;

						if (topologySection == null)
						{
							TraceUtil.Error("TopologyConfigurationSection was not found", new object[0]);
							break;
						}
						// Partition names are matched ordinally, so the comparison is
						// case-sensitive.
						foreach (PartitionConfigurationElement myPartition in topologySection.LiveDataPartitions)
						{
							if (serverRequestItem.Key.Equals(myPartition.Name, StringComparison.Ordinal))
							{
								localCheckPoint.DataSourceNames = new Dictionary<string, bool>();
								foreach (DataSourceConfigurationElement myDataSource in myPartition.DataSources)
								{
									localCheckPoint.DataSourceNames.Add(myDataSource.Name, true);
								}
							}
						}
						break;   
					}
				}

				localCheckPoints.Add(localCheckPoint);

				TraceUtil.Verbose("LiveDataMux.Multiplexor::GetLiveData() => BatchId({0}), ClientId({1}) checkpoints: {2},{3},{4}",
									batchDefinitionId,
									clientId,
									serverRequestItem.Key,
									serverRequestItem.First.RequestId,
									serverRequestItem.Second.RequestId);
			}

			// The caller's list is replaced, not merged, so partitions not queried in this call
			// lose their checkpoints.
			checkPoints.Clear();
			checkPoints.AddRange(localCheckPoints);

			responseItems.Sort();

			TraceUtil.Verbose("LiveDataMux::GetLiveData() => Exiting. BatchId({0}), ClientId({1}) ResponseItemList count = ({2})", batchDefinitionId, clientId, responseItems.Count);
			return (int)overAllStatus;
		}

		/// <summary>
		/// Byte-array wrapper over the typed GetLiveData; null inputs stay null. Because the typed
		/// overload replaces a null checkpoint list, checkPointsBytes always comes back serialized,
		/// even after an early error, while responseItemBytes is null on early errors.
		/// </summary>
		public int GetLiveData(
			Guid batchDefinitionId,
			Guid clientId,
			int lifeSpan,
			byte[] requestItemBytes,
			bool getHistory,
			ref byte[] checkPointsBytes,
			out byte[] responseItemBytes,
			IConfigurator configurator)
		{
			LiveDataRequestItemList requestItems = null;
			if (requestItemBytes != null)
			{
				requestItems = new LiveDataRequestItemList();
				requestItems.Deserialize(requestItemBytes);
			}

			LiveDataCheckPointList checkPoints = null;
			if (checkPointsBytes != null)
			{
				checkPoints = new LiveDataCheckPointList();
				checkPoints.Deserialize(checkPointsBytes);
			}

			LiveDataResponseItemList responseItems;
			var status = GetLiveData(batchDefinitionId, clientId, lifeSpan, requestItems, getHistory, ref checkPoints, 
				out responseItems, configurator);

			if (responseItems != null)
			{
				responseItemBytes = responseItems.Serialize();
			}
			else
			{
				responseItemBytes = null;
			}

			if (checkPoints != null)
			{
				checkPointsBytes = checkPoints.Serialize();
			}

			return status;
		}

		/// <summary>
		/// Pairs a pooled client with one server's request bytes and cookie. A failed pool lookup
		/// yields a PendingRequest carrying the pool's status, which GetLiveData then does not
		/// dispatch.
		/// </summary>
		private PendingRequest makeConnection(string sourceUri, byte[] itemsBytes, long cookieSent)
		{
			ClientBase<ILiveDataServer> client;
			var getClientStatus = this._connectionPool.GetClient(sourceUri, out client);
			if ( getClientStatus != RequestStatusCodes.Success)
			{
				return new PendingRequest(getClientStatus, sourceUri);
			}
			return new PendingRequest(client.InnerChannel as ILiveDataServer, itemsBytes, cookieSent, sourceUri);
		}

		/// <summary>
		/// Runs on a pool thread and makes the blocking server call for one side. The RequestId
		/// argument is evaluated before the call, so the current cookie is sent, and the out
		/// parameter then overwrites it with the server's value. Any exception marks the side
		/// ProcessingError and leaves ResponseBytes unassigned.
		/// </summary>
		private static void GetDataCompleted(PendingRequest queryItem, Guid batchDefinitionId, Guid clientId, int lifeSpan, bool getHistory)
		{
			try
			{
				queryItem.ResponseBytes = queryItem.Server.GetLiveData(out queryItem.RequestId, out queryItem.Attempts,
					batchDefinitionId, clientId, lifeSpan, queryItem.RequestBytes, queryItem.RequestId, getHistory);
			}
			catch (FaultException<ExceptionDetail> faultException)
			{
				queryItem.Status = RequestStatusCodes.ProcessingError;
				TraceUtil.Error("DataSource({0}) threw a fault exception reason: {1}", queryItem.Message, faultException.Message);
			}
			catch (Exception exception)
			{
				queryItem.Status = RequestStatusCodes.ProcessingError;
				TraceUtil.Error("DataSource({0}) threw an exception reason: {1}", queryItem.Message, exception.Message);
			}
			// Set on both the success and the failure path, so GetLiveData's WaitAll is released
			// without waiting out its timeout.
			queryItem.CompletionEvent.Set();
		}

		/// <summary>
		/// Rebuilds both lookup maps from TopologyConfigurationSection. Both locks are held during
		/// the rebuild, so neither map is read half-built. Add throws on a duplicate data source or
		/// partition name, which leaves the maps partly filled and the timestamp unchanged.
		/// </summary>
		private void refreshDataSourceMap(IConfigurator configurator)
		{
			// Throttle: after a refresh at time T, calls before T plus 10 seconds return here
			// without touching the maps.
			if (this._lastRefreshTime.AddSeconds(10) > DateTime.Now)
			{
				return;
			}

			TraceUtil.Verbose("Refreshing data source map", new object[0]);
			var configuration = configurator.GetConfiguration();
			var topologySection = configuration.GetSection("TopologyConfigurationSection") as TopologyConfigurationSection;

			if (topologySection == null)
			{
				TraceUtil.Error("TopologyConfigurationSection was not found", new object[0]);
				return;
			}

			lock (this._dataSourceToPartitionMap)
			{
				this._dataSourceToPartitionMap.Clear();
				lock (this._partitionToLiveDataServerMap)
				{
					this._partitionToLiveDataServerMap.Clear();
					foreach (PartitionConfigurationElement liveDataPartition in topologySection.LiveDataPartitions)
					{
						this._partitionToLiveDataServerMap.Add(
							liveDataPartition.Name,
							new NameOverride(
								liveDataPartition.PrimaryLiveDataServer,
								liveDataPartition.SecondaryLiveDataServer));

						TraceUtil.Info("Partition {0} has {1} data source(s)", liveDataPartition.Name, liveDataPartition.DataSources.Count);
						foreach (DataSourceConfigurationElement dataSource in liveDataPartition.DataSources)
						{
							this._dataSourceToPartitionMap.Add(
								dataSource.Name,
								liveDataPartition.Name);

							TraceUtil.Info("Loaded DataSourceName({0}) under LiveDataPartitionName({1})", dataSource.Name, liveDataPartition.Name);
						}
					}
				}
			}
			this._lastRefreshTime = DateTime.Now;

			TraceUtil.Verbose("Refreshing data source map done");
		}

		/// <summary>
		/// Looks up a data source name, attempting one reload on a miss. The ref flag is shared
		/// across a batch: the first miss triggers a reload attempt and sets the flag, and any
		/// later miss with the flag already set returns null without another attempt. Empty names
		/// return null at once. A reload skipped by the throttle leaves the map unchanged for the
		/// second pass.
		/// </summary>
		private string fetchLiveDataPartitionFromDataSourceDictionary(string dataSourceName, ref bool isCacheMiss, IConfigurator configurator)
		{
			while (true)
			{
				lock (this._dataSourceToPartitionMap)
				{
					if (string.IsNullOrEmpty(dataSourceName))
					{
						TraceUtil.Error("LiveDataMux.Multiplexor::fetchLiveDataPartitionFromDataSourceDictionary: Data source name is empty", new object[0]);
						return null;
					}
					if (this._dataSourceToPartitionMap.ContainsKey(dataSourceName))
					{
						return this._dataSourceToPartitionMap[dataSourceName];
					}
					if (isCacheMiss)
					{
						TraceUtil.Error("LiveDataMux.Multiplexor::fetchLiveDataPartitionFromDataSourceDictionary: Data source({0}) was not found in dictionary", dataSourceName);
						return null;
					}
					TraceUtil.Info("LiveDataMux.Multiplexor::fetchLiveDataPartitionFromDataSourceDictionary: Cache miss for DataSource({0})", dataSourceName);
				}

				refreshDataSourceMap(configurator);
				isCacheMiss = true;
			}
		}

		/// <summary>
		/// Single-lookup form with its own fresh flag, so each call may attempt one reload.
		/// </summary>
		private string fetchLiveDataPartitionFromDataSourceDictionary(string dataSourceName, IConfigurator configurator)
		{
			var isCacheMiss = false;
			return fetchLiveDataPartitionFromDataSourceDictionary(dataSourceName, ref isCacheMiss, configurator);
		}

		/// <summary>
		/// Replaces any stored partition list for the batch with the distinct partitions of its
		/// items, in first-seen order. For example, items on A(P1), B(P2), C(P1) give [P1, P2]. The
		/// batch lock is held across lookups and any reload, which fixes the batch, data source,
		/// partition lock order. On a failed lookup it returns null with the old entry already
		/// removed, so follow-up polls for that batch answer Idle.
		/// </summary>
		private List<string> fetchPartitionsForBatch(Guid batchId, LiveDataRequestItemList requestItemList, ref bool batchRefersToPrevMessage, IConfigurator configurator)
		{
			TraceUtil.Info("LiveDataMux.Multiplexor::fetchPartitionsForBatch: Added BatchId({0})", batchId);

			List<string> partitionNames;
			lock (this._batchIdToPartitionNamesMap)
			{
				if (this._batchIdToPartitionNamesMap.ContainsKey(batchId))
				{
					this._batchIdToPartitionNamesMap.Remove(batchId);
				}

				partitionNames = new List<string>();
				foreach (var requestItem in requestItemList)
				{
					TraceUtil.Info("LiveDataMux.Multiplexor::fetchPartitionsForBatch: Fetching Partition for BatchId({0}), ItemId({1}), TemplateName({2}), DataSourceName({3})", 
																		batchId, requestItem.Id, requestItem.TemplateName, requestItem.DataSourceName);

					var partitionName = this.fetchLiveDataPartitionFromDataSourceDictionary(requestItem.DataSourceName, ref batchRefersToPrevMessage, configurator);

					if (partitionName == null)
					{
						TraceUtil.Error("LiveDataMux.Multiplexor::fetchPartitionsForBatch: Failed to Fetch Partition for BatchId({0}), ItemId({1}), TemplateName({2}), DataSourceName({3})", 
																			batchId, requestItem.Id, requestItem.TemplateName, requestItem.DataSourceName);
						return null;
					}

					if (!partitionNames.Contains(partitionName))
					{
						partitionNames.Add(partitionName);
					}
				}
				this._batchIdToPartitionNamesMap.Add(batchId, partitionNames);
				TraceUtil.Info("LiveDataMux.Multiplexor::fetchPartitionsForBatch: Added BatchId({0})", batchId);
			}
			return partitionNames;
		}

		/// <summary>
		/// Reads one value synchronously, trying the primary and then the secondary server, and
		/// returns the first response with an empty ErrorDescription. Each failed attempt appends
		/// one line to a shared description. The final "Both LiveDataServers" message is reached
		/// only when neither URI is set, since every attempt either returns or adds text.
		/// </summary>
		public SyncReadResponseItem Read(
			string dataSourceName, 
			string templateName,
			string parameters,
			IConfigurator configurator)
		{
			var partitionName = fetchLiveDataPartitionFromDataSourceDictionary(dataSourceName, configurator);
			var liveDataServerUri = new string[] { null, null };
			lock (this._partitionToLiveDataServerMap)
			{
				if (partitionName != null && this._partitionToLiveDataServerMap.ContainsKey(partitionName))
				{
					liveDataServerUri[0] = this._partitionToLiveDataServerMap[partitionName].Original;
					liveDataServerUri[1] = this._partitionToLiveDataServerMap[partitionName].Alternate;
				}
				else
				{
					// Also covers a data source with no partition, because partitionName is null
					// in that case.
					var responseItem = new SyncReadResponseItem();
					responseItem.ErrorDescription = string.Format(CultureInfo.CurrentCulture, "No LiveDataServer could be found for DataSourceName({0})/TemplateName({1})", dataSourceName, templateName);
					TraceUtil.Error(responseItem.ErrorDescription);
					return responseItem;
				}
			}

			var errorDescription = string.Empty;
			// Index 0 is the primary (Original) and index 1 the secondary (Alternate).
			for (var i = 0; i < liveDataServerUri.Length; i++)
			{
				if (!string.IsNullOrEmpty(liveDataServerUri[i]))
				{
					try
					{
						// A dedicated client for each attempt, opened and closed here rather than
						// taken from the pool.
						var client = new LiveDataServerClient(liveDataServerUri[i]);
						client.Open();

						var responseItemBytes = client.Read(dataSourceName, templateName, parameters);
						client.Close();

						var responsetItem = new SyncReadResponseItem();
						responsetItem.Deserialize(responseItemBytes);
						if (string.IsNullOrEmpty(responsetItem.ErrorDescription))
						{
							TraceUtil.Verbose("LiveDataMux.Multiplexor::Read(): Successful read from DataSource({0}), Template({1}), Parameters({2}), LiveDataServer({3})",
								dataSourceName, templateName, parameters, liveDataServerUri[i]);
							return responsetItem;
						}
						errorDescription = errorDescription + string.Format(CultureInfo.CurrentCulture, 
							"LiveDataMux.Multiplexor::Read(): FAILED read from DataSource({0}) => Template({1}), Parameters({2}), LiveDataServer({3}), ErrorDescription({4})\n", dataSourceName, templateName, parameters, liveDataServerUri[i], responsetItem.ErrorDescription);
					}
					catch (Exception exception)
					{
						errorDescription = errorDescription + string.Format(CultureInfo.CurrentCulture, 
							"LiveDataMux.Multiplexor::Read(): LiveDataServer FAILED with exception while reading from DataSource({0}) => Template({1}), Parameters({2}), LiveDataServer({3}), Exception({4})\n", 
							dataSourceName, templateName, parameters, liveDataServerUri[i], exception.Message);
					}	
				} 
			}
			if(!string.IsNullOrEmpty(errorDescription))
			{
				TraceUtil.Error(errorDescription);
				var errorDescriptionCarryingResponseItem = new SyncReadResponseItem();
				errorDescriptionCarryingResponseItem.ErrorDescription = errorDescription.ToString();

				return errorDescriptionCarryingResponseItem;
			}

			var errorResponseItem = new SyncReadResponseItem();
			errorResponseItem.ErrorDescription = string.Format(CultureInfo.CurrentCulture, 
				"Both LiveDataServers reported error while reading for DataSourceName({0})/TemplateName({1}), Parameters({2})", dataSourceName, templateName, parameters);
			TraceUtil.Error(errorResponseItem.ErrorDescription);
			return errorResponseItem;
		}

		/// <summary>
		/// Sends the write to every configured server of the partition, not only until one
		/// succeeds. ErrorDescription is null only when no tried server failed. For example, if the
		/// primary succeeds and the secondary fails, the description holds just the secondary's
		/// line.
		/// </summary>
		public SyncWriteResponseItem Write(
			string dataSourceName,
			string templateName,
			string parameters,
			object value,
			IConfigurator configurator)
		{
			var partitionName = fetchLiveDataPartitionFromDataSourceDictionary(dataSourceName, configurator);

			var liveDataServerUri = new string[] { null, null };
			lock (this._partitionToLiveDataServerMap)
			{
				if (partitionName != null && this._partitionToLiveDataServerMap.ContainsKey(partitionName))
				{
					liveDataServerUri[0] = this._partitionToLiveDataServerMap[partitionName].Original;
					liveDataServerUri[1] = this._partitionToLiveDataServerMap[partitionName].Alternate;
				}
				else
				{
					var errorResponseItem = new SyncWriteResponseItem();
					errorResponseItem.ErrorDescription = string.Format(CultureInfo.CurrentCulture, 
						"LiveDataMux.Multiplexor::Write(): No LiveDataServer could be found for DataSourceName({0})/TemplateName({1}), Parameters({2})", dataSourceName, templateName, parameters);
					TraceUtil.Error(errorResponseItem.ErrorDescription);

					return errorResponseItem;
				}
			}
			var errorDescription = string.Empty;
			foreach (var dataSourceUri in liveDataServerUri)
			{
				if (!string.IsNullOrEmpty(dataSourceUri))
				{
					ClientBase<ILiveDataServer> client;
					var getClientStatus = this._connectionPool.GetClient(dataSourceUri, out client);
					// An unusable pool entry is recorded and the loop moves on to the other
					// server.
					if (getClientStatus != RequestStatusCodes.Success)
					{
						errorDescription += string.Format(CultureInfo.CurrentCulture,
							"LiveDataMux.Multiplexor::Write(): Invalid LiveDataServer URI for write to DataSource({0}) => Template({1}), Parameters({2}), LiveDataServer({3})\n", dataSourceName, templateName, parameters, dataSourceUri);

						continue;
					}

					try
					{
						var responseItemBytes = (client.InnerChannel as ILiveDataServer).Write( dataSourceName, templateName, parameters, value);
						var responseItem = new SyncWriteResponseItem();
						responseItem.Deserialize(responseItemBytes);
						if (string.IsNullOrEmpty(responseItem.ErrorDescription))
						{
							TraceUtil.Verbose("LiveDataMux.Multiplexor::Write(): Successful write from DataSource({0}), Template({1}), Parameters({2}), LiveDataServer({3})",
								dataSourceName, templateName, parameters, dataSourceUri);
						}
						else
						{
							errorDescription += string.Format(CultureInfo.CurrentCulture, 
								"LiveDataMux.Multiplexor::Write(): FAILED write to DataSource({0}) => Template({1}), Parameters({2}), LiveDataServer({3}), ErrorDescription({4})\n", dataSourceName, templateName, parameters, dataSourceUri, responseItem.ErrorDescription);
						}
					}
					catch (Exception exception)
					{
						errorDescription += string.Format(CultureInfo.CurrentCulture, 
							"LiveDataMux.Multiplexor::Write(): LiveDataServer FAILED with exception write to DataSource({0}) => Template({1}), Parameters({2}), LiveDataServer({3}), Exception({4})\n", dataSourceName, templateName, parameters, dataSourceUri, exception.Message);
					} 
				} 
			}

			if (!string.IsNullOrEmpty(errorDescription))
			{
				TraceUtil.Error(errorDescription);
			}

			var response = new SyncWriteResponseItem();
			response.ErrorDescription = (string.IsNullOrEmpty(errorDescription)) ? null : errorDescription;
			return response;
		}

		/// <summary>
		/// Tells every server of every partition recorded for the batch to end the session. An
		/// unknown batch or a partition missing from the map counts as done. A partition fails only
		/// when neither of its servers accepted the call, and any such failure makes the result
		/// ResponseFailure.
		/// </summary>
		public int EndSession(Guid batchId, Guid clientId, IConfigurator configurator)
		{
			List<string> partitionNames;
			lock (this._batchIdToPartitionNamesMap)
			{
				if (!this._batchIdToPartitionNamesMap.TryGetValue(batchId, out partitionNames))
				{
					return (int)LiveDataMuxResponseStatus.Success;
				}
			}

			var status = LiveDataMuxResponseStatus.Success;
			foreach (var partitionName in partitionNames)
			{
				NameOverride servers;
				lock (this._partitionToLiveDataServerMap)
				{
					if (!this._partitionToLiveDataServerMap.TryGetValue(partitionName, out servers))
					{
						continue;
					}
				}
				var ended = false;
				// Both servers are called even after the primary succeeds; ended records whether
				// at least one of them did.
				foreach (var serverUri in new[] { servers.Original, servers.Alternate })
				{
					ClientBase<ILiveDataServer> client;
					if (string.IsNullOrEmpty(serverUri) || this._connectionPool.GetClient(serverUri, out client) != RequestStatusCodes.Success)
					{
						continue;
					}
					try
					{
						(client.InnerChannel as ILiveDataServer).EndSession(batchId, clientId);
						ended = true;
					}
					catch (Exception exception)
					{
						TraceUtil.Error("LiveDataMux.Multiplexor::EndSession() => BatchId({0}), ClientId({1}), LiveDataServer({2}) failed: {3}", batchId, clientId, serverUri, exception.Message);
					}
				}
				if (!ended)
				{
					status = LiveDataMuxResponseStatus.ResponseFailure;
				}
			}
			return (int)status;
		}

		/// <summary>
		/// Collects data source definitions from one server per partition: the primary is asked
		/// first, and the secondary only if the primary gave nothing. Status starts at NoData. A
		/// fetch sets Success, a null reply or exception sets PartialDataSourceDefinition only
		/// while the status is still NoData, and a pool failure always sets ConnectionFailure. For
		/// example, P1 primary succeeds, P2 primary returns null, then P2 secondary fails in the
		/// pool: the result is ConnectionFailure.
		/// </summary>
		public int GetDataSourceDefinitions(
			out DataSourceDefinitionList dataSourceDefinitionBytes, 
			IConfigurator configurator)
		{
			TraceUtil.Verbose("LiveDataMux.Multiplexor::GetDataSourceDefinitions() Entered");
			// Loads the maps only while no partition is known, subject to the 10-second throttle.
			if (this._partitionToLiveDataServerMap.Count == 0)
			{
				refreshDataSourceMap(configurator);
			}

			var testDataSources = new List<string[]>();
			// URIs are copied under the lock so the network calls below run without holding it.
			lock (this._partitionToLiveDataServerMap)
			{
				foreach (var liveDataPartitionProxy in this._partitionToLiveDataServerMap.Values)
				{
					testDataSources.Add(new[] { liveDataPartitionProxy.Original, liveDataPartitionProxy.Alternate });
				}
			}

			var dataSourceDefinitionList = new DataSourceDefinitionList();
			var status = LiveDataMuxResponseStatus.NoData;
			foreach (var dataSourceUris in testDataSources)
			{
				// Index 0 is Original and 1 is Alternate. The break below leaves only this inner
				// loop, moving on to the next partition.
				for (var dataSourceUriIndex = 0; dataSourceUriIndex < 2; dataSourceUriIndex++)
				{
					if (!string.IsNullOrEmpty(dataSourceUris[dataSourceUriIndex]))
					{
						ClientBase<ILiveDataServer> client;
						var getClientStatus = this._connectionPool.GetClient(dataSourceUris[dataSourceUriIndex], out client);
						if (getClientStatus == RequestStatusCodes.Success)
						{
							try
							{
								var serializedDefinitions = (client.InnerChannel as ILiveDataServer).GetDataSourceDefinitions();

								if (serializedDefinitions != null)
								{
									TraceUtil.Verbose("Contacted LDS on {0} to fetch Datasource definition", dataSourceUris[dataSourceUriIndex]);
									var serverRespondedDefinitions = new DataSourceDefinitionList();
									serverRespondedDefinitions.Deserialize(serializedDefinitions);
									dataSourceDefinitionList.AddRange(serverRespondedDefinitions);
									if (status != LiveDataMuxResponseStatus.Success)
									{
										status = LiveDataMuxResponseStatus.Success;
									}

									//Stop at the first successful fetch
									break;
								}
								else
								{
									if (status == LiveDataMuxResponseStatus.NoData)
									{
										status = LiveDataMuxResponseStatus.PartialDataSourceDefinition;
									}
									TraceUtil.Error("DataSource definition retrieval failed for DataSourceUri {0}", dataSourceUris[dataSourceUriIndex]);
								}
							}
							catch (Exception exception)
							{
								if (status == LiveDataMuxResponseStatus.NoData)
								{
									status = LiveDataMuxResponseStatus.PartialDataSourceDefinition;
								}
								TraceUtil.Error("DataSource definition retrieval failed for Exception {1} on {0}", dataSourceUris[dataSourceUriIndex], exception.Message);
							} 
						}
						else
						{
							TraceUtil.Error("DataSource definition retrieval failed for DataSourceUri {0}", dataSourceUris[dataSourceUriIndex]);
							status = LiveDataMuxResponseStatus.ConnectionFailure;
						}
					}
				}
			}

			dataSourceDefinitionBytes = dataSourceDefinitionList;
			TraceUtil.Verbose("LiveDataMux.Multiplexor::GetDataSourceDefinitions() Exited");
			return (int)status;
		}

		/// <summary>
		/// Byte form of GetDataSourceDefinitions. The typed overload always assigns a list, so the
		/// result is a serialized, possibly empty list.
		/// </summary>
		public int GetDataSourceDefinitions(
			out byte[] dataSourceDefinitionBytes, 
			IConfigurator configurator)
		{
			DataSourceDefinitionList definitionList = null;
			var status = GetDataSourceDefinitions(out definitionList, configurator);
			if (definitionList != null)
			{
				dataSourceDefinitionBytes = definitionList.Serialize();
			}
			else
			{
				dataSourceDefinitionBytes = null;
			}
			return status;
		}
	}
}
