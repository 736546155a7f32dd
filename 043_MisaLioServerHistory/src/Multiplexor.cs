/*
 * Answers history requests for data point observations and for the configured area and data point
 * topology. Observation requests arrive as a serialized id list, and each id is resolved to a
 * history partition through a cached id-to-partition map. The map is rebuilt from the topology
 * configuration when an id is missing, at most once every ten seconds. Each partition's primary
 * database target is queried and, if that fails, its secondary. Per target, per-point prolog
 * queries (optionally batched) run first, then one range query covering all points. Rows from all
 * partitions are gathered into one DataObservationList and serialized; the typed overloads
 * deserialize those bytes again.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Text;

using MisaLio.Common;
using MisaLio.Common.Dto.History;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.History
{
    /// <summary>
    /// The only instance state is the id-to-partition cache and its refresh time. The dictionary is
    /// guarded by locking on itself, and UpdateIdPartitionMap, which also writes lastCacheRefresh,
    /// is only called from I_GetObservations while that lock is held.
    /// </summary>
    public class Multiplexor
    {
        #region Definitions

        /// <summary>
        /// Used instead of tick counts when the target's prolog command contains
        /// Constants.StringFormat; it has millisecond precision and writes no time zone marker, so
        /// the UTC values reach the database as plain text.
        /// </summary>
        private const String g_TimestampFormat = "yyyy-MM-dd HH:mm:ss.fff";

        #endregion

        #region Methods

        #region Observations

        /// <summary>
        /// The caller's sampling rate is passed straight through. The bytes are empty on
        /// configuration or id errors; otherwise they hold a serialized list, which may be partial
        /// or empty depending on how the partitions answered.
        /// </summary>
        public HistoryReaderResponseStatus GetUpdates(String dataPointIdsString, DateTime fromUtc, DateTime toUtc, SamplingRate samplingRate, out Byte[] responseObservationBytes, IConfigurator configurator)
        {
            return this.I_GetObservations(dataPointIdsString, fromUtc, toUtc, samplingRate, out responseObservationBytes, configurator);
        }

        /// <summary>
        /// Picks a sampling rate so that about maxPoints samples cover the range. The first
        /// SamplingRate whose numeric value, compared as seconds, is at least the needed seconds
        /// per sample is used.
        /// </summary>
        public HistoryReaderResponseStatus GetData(String dataPointIdsString, DateTime fromUtc, DateTime toUtc, Int16 maxPoints, out Byte[] responseObservationBytes, IConfigurator configurator)
        {
            TimeSpan l_PeriodSpan = toUtc.Subtract(fromUtc);
            // The span is truncated to whole seconds before the floating division: 3600.9 s over
            // 100 points gives 36.0. With maxPoints 0 and a positive span the result is positive
            // infinity, which no level matches, so the Day default stands; an empty span over 0
            // gives NaN, with the same outcome.
            Double l_SamplingRateInSeconds = (Double)(Int32)l_PeriodSpan.TotalSeconds / maxPoints;
            // Fallback when no level is large enough, for example a very long range with few
            // points.
            SamplingRate l_SamplingRate = SamplingRate.Day;
            // Enum.GetValues returns the members in ascending order of their underlying values, so
            // the smallest qualifying value wins and the loop stops there.
            foreach (SamplingRate l_Level in Enum.GetValues(typeof(SamplingRate)))
            {
                // The second clause lets Absolute be chosen whenever fewer than 0.2 seconds per
                // sample are needed, even if its own value fails the first test. For example, 10 s
                // over 100 points gives 0.1 s. It only matters if the loop reaches Absolute before
                // any level that passes the first test.
                if (((Double)(Int32)l_Level >= l_SamplingRateInSeconds)  ||
                    (l_Level == SamplingRate.Absolute && l_SamplingRateInSeconds < .2))
                {
                    l_SamplingRate = l_Level;
                    break;
                }
            }
            return this.I_GetObservations(dataPointIdsString, fromUtc, toUtc, l_SamplingRate, out responseObservationBytes, configurator);
        }

        /// <summary>
        /// Typed form of GetUpdates; observations is null unless the status is Ok.
        /// </summary>
        public HistoryReaderResponseStatus GetDataBySamplingRate(String dataPointIdsString, DateTime fromUtc, DateTime toUtc, SamplingRate samplingRate, out DataObservationList observations, IConfigurator configurator)
        {
            Byte[] l_Bytes;
            return I_Deserialize(this.GetUpdates(dataPointIdsString, fromUtc, toUtc, samplingRate, out l_Bytes, configurator), l_Bytes, out observations);
        }

        /// <summary>
        /// Typed form of GetData; it uses the same max-points rate selection, and observations is
        /// null unless the status is Ok.
        /// </summary>
        public HistoryReaderResponseStatus GetDataByMaxPoints(String dataPointIdsString, DateTime fromUtc, DateTime toUtc, Int16 maxPoints, out DataObservationList observations, IConfigurator configurator)
        {
            Byte[] l_Bytes;
            return I_Deserialize(this.GetData(dataPointIdsString, fromUtc, toUtc, maxPoints, out l_Bytes, configurator), l_Bytes, out observations);
        }

        /// <summary>
        /// Only an Ok status is turned into a list; any other status leaves the output null even
        /// when bytes were produced, so callers must check the status first.
        /// </summary>
        private static HistoryReaderResponseStatus I_Deserialize(HistoryReaderResponseStatus aipar_Status, Byte[] aipar_Bytes, out DataObservationList aopar_Observations)
        {
            aopar_Observations = null;
            if (aipar_Status == HistoryReaderResponseStatus.Ok)
            {
                aopar_Observations = new DataObservationList();
                aopar_Observations.Deserialize(aipar_Bytes);
            }
            return aipar_Status;
        }

        /// <summary>
        /// Steps run in a fixed order. First the configuration is read and the ids are parsed. Next
        /// every id is resolved to a partition; one failure here ends the request before any
        /// database access. Then each partition holding requested ids is queried. Last, the shared
        /// list is serialized.
        /// </summary>
        private HistoryReaderResponseStatus I_GetObservations(String aipar_DataPointIdsString, DateTime aipar_FromUtc, DateTime aipar_ToUtc, SamplingRate aipar_SamplingRate, out Byte[] aopar_ResponseObservationBytes, IConfigurator aipar_Configurator)
        {
            Configuration l_Configuration = aipar_Configurator.GetConfiguration();

            // Get the Topology configuration section
            TopologyConfigurationSection l_TopologyConfiguration = l_Configuration.GetSection(Constants.TopologyConfigurationSectionPath) as TopologyConfigurationSection;
            // Without the topology section no id can be routed, so the request ends with Error and
            // an empty byte array.
            if (l_TopologyConfiguration == null)
            {
                TraceUtil.Error(Strings.TopologyConfigurationSectionNotFound);
                aopar_ResponseObservationBytes = new Byte[0];
                return HistoryReaderResponseStatus.Error;
            }

            SerializableGuidList l_DataPointIdList = new SerializableGuidList();
            try
            {
                l_DataPointIdList.Deserialize(aipar_DataPointIdsString);
            }
            catch (Exception l_Exc)
            {
                TraceUtil.Error(Strings.CouldNotDeserializeIdList, l_Exc.Message);
                aopar_ResponseObservationBytes = new Byte[0];
                // A malformed id string is reported as NoServerResponse, not Error, with empty
                // bytes.
                return HistoryReaderResponseStatus.NoServerResponse;
            }

            // Groups ids by partition name. Duplicate ids in the input are kept, so such an id is
            // queried more than once.
            Dictionary<String, SerializableGuidList> l_DataPointIdsByPartition = new Dictionary<String, SerializableGuidList>();
            foreach (Guid l_Id in l_DataPointIdList)
            {
                String l_PartitionName;
                // The lock covers the lookup, any rebuild and the read, so concurrent callers
                // never see the map half cleared. The rebuild takes the same lock again, which
                // works because Monitor locks are reentrant.
                lock (this.dataPointIdPartitionMap)
                {
                    // Only an unknown id triggers a rebuild. The rebuild is throttled to once per
                    // ten seconds, so an id newly added to configuration may stay unknown until
                    // that interval has passed; the second check decides.
                    if (this.dataPointIdPartitionMap.ContainsKey(l_Id) == false)
                    {
                        try
                        {
                            this.UpdateIdPartitionMap(aipar_Configurator);
                        }
                        catch (Exception l_Exc)
                        {
                            TraceUtil.Error(Strings.CouldNotUpdateDataPointMap, l_Exc.Message);
                            aopar_ResponseObservationBytes = new Byte[0];
                            return HistoryReaderResponseStatus.Error;
                        }

                        // A single unresolvable id fails the whole request with Error.
                        if (this.dataPointIdPartitionMap.ContainsKey(l_Id) == false)
                        {
                            TraceUtil.Error(Strings.CouldNotFindPartitionForDataPoint, l_Id);
                            aopar_ResponseObservationBytes = new Byte[0];
                            return HistoryReaderResponseStatus.Error;
                        }

                    }

                    l_PartitionName = this.dataPointIdPartitionMap[l_Id];
                }

                if (l_DataPointIdsByPartition.ContainsKey(l_PartitionName) == false)
                {
                    l_DataPointIdsByPartition.Add(l_PartitionName, new SerializableGuidList());
                }

                l_DataPointIdsByPartition[l_PartitionName].Add(l_Id);
            }

            // Starts as NoServerResponse and becomes Ok once any partition succeeds. Failures of
            // other partitions do not lower it, so Ok can come with partial data. An empty id list
            // queries nothing and returns NoServerResponse with a serialized empty list.
            HistoryReaderResponseStatus l_TotalResult = HistoryReaderResponseStatus.NoServerResponse;
            DataObservationList l_Observations = new DataObservationList();
            // Partitions are visited in configuration order, so the output is ordered by partition
            // rather than by input order. Partitions with no requested ids are skipped.
            foreach (PartitionConfigurationElement l_PartitionConfiguration in l_TopologyConfiguration.HistoryPartitions)
            {
                if (l_DataPointIdsByPartition.ContainsKey(l_PartitionConfiguration.Name))
                {
                    HistoryReaderResponseStatus l_Result = this.I_GetObservations(l_PartitionConfiguration, l_DataPointIdsByPartition[l_PartitionConfiguration.Name], aipar_FromUtc, aipar_ToUtc, aipar_SamplingRate, l_Observations, aipar_Configurator);
                    if (l_Result == HistoryReaderResponseStatus.Ok)
                    {
                        l_TotalResult = HistoryReaderResponseStatus.Ok;
                    }
                }
            }

            // Serialized whatever the total result is, so a failed request still returns whatever
            // rows were gathered.
            aopar_ResponseObservationBytes = l_Observations.Serialize();

            return l_TotalResult;
        }

        /// <summary>
        /// Rebuilds the id-to-partition map from every configured partition and its nested areas.
        /// </summary>
        private void UpdateIdPartitionMap(IConfigurator aipar_Configurator)
        {
            // Compares against local time: within ten seconds of the last rebuild the map is left
            // unchanged. The first call always rebuilds because lastCacheRefresh starts at
            // DateTime.MinValue.
            if (this.lastCacheRefresh.AddSeconds(10) > DateTime.Now) return;

            TraceUtil.Verbose(Strings.RefreshingCacheTrace);

            Configuration l_Configuration = aipar_Configurator.GetConfiguration();

            // Get the Topology configuration section
            TopologyConfigurationSection l_TopologyConfiguration = l_Configuration.GetSection(Constants.TopologyConfigurationSectionPath) as TopologyConfigurationSection;
            // Returns without stamping the refresh time, so the next call retries at once.
            if (l_TopologyConfiguration == null)
            {
                TraceUtil.Error(Strings.TopologyConfigurationSectionNotFound);
                return;
            }

            lock (this.dataPointIdPartitionMap)
            {
                // The map is cleared before rebuilding. If the traversal throws, the catch only
                // logs it, and the map keeps just the ids added so far. The refresh time is still
                // stamped, so that partial map stands for at least ten seconds.
                this.dataPointIdPartitionMap.Clear();

                try
                {
                    foreach (PartitionConfigurationElement l_PartitionConfigurationElement in l_TopologyConfiguration.HistoryPartitions)
                    {
                        foreach (AreaConfigurationElement l_AreaConfigurationElement in l_PartitionConfigurationElement.Areas)
                        {
                            this.I_RefreshDataPointCache(l_AreaConfigurationElement, l_PartitionConfigurationElement.Name);
                        }
                    }
                }
                catch (Exception l_Exc)
                {
                    TraceUtil.Error(Strings.CouldNotRefreshCache, l_Exc.ToString());
                }
            }
            this.lastCacheRefresh = DateTime.Now;

            TraceUtil.Verbose(Strings.CompletedRefreshingCacheTrace);
        }

        /// <summary>
        /// Depth-first: nested areas are walked before this area's own data points, and every point
        /// is mapped to the given partition name.
        /// </summary>
        private void I_RefreshDataPointCache(AreaConfigurationElement aipar_AreaConfigurationElement, String aipar_PartitionName)
        {
            foreach (AreaConfigurationElement l_AreaConfigurationElement in aipar_AreaConfigurationElement.Areas)
            {
                this.I_RefreshDataPointCache(l_AreaConfigurationElement, aipar_PartitionName);
            }

            foreach (DataPointConfigurationElement l_DataPointConfigurationElement in aipar_AreaConfigurationElement.DataPoints)
            {
                Guid l_DataPointId;
                try
                {
                    l_DataPointId = new Guid(l_DataPointConfigurationElement.Id);
                }
                catch (Exception)
                {
                    // A data point whose id is not a valid Guid is logged and skipped, and the
                    // remaining points are still mapped.
                    TraceUtil.Error(Strings.InvalidDataPointIdInConfiguration, l_DataPointConfigurationElement.Id, aipar_AreaConfigurationElement.Id, aipar_PartitionName);
                    continue;
                }

                // The first partition in configuration order that lists an id keeps it; later
                // occurrences are ignored without a message.
                if (this.dataPointIdPartitionMap.ContainsKey(l_DataPointId)) continue;
                this.dataPointIdPartitionMap.Add(l_DataPointId, aipar_PartitionName);

                TraceUtil.Info(Strings.FoundDataPointInConfiguration, l_DataPointId, aipar_PartitionName);
            }
        }

        #endregion

        #region Observations

        /// <summary>
        /// Queries one partition: it finds the partition's primary and secondary targets and falls
        /// back to the secondary only when the primary does not return Ok.
        /// </summary>
        private HistoryReaderResponseStatus I_GetObservations(PartitionConfigurationElement aipar_PartitionConfiguration, List<Guid> aipar_DataPointIds, DateTime aipar_FromUtc, DateTime aipar_ToUtc, SamplingRate aipar_SamplingRate, DataObservationList aopar_Observations, IConfigurator aipar_Configurator)
        {
            Configuration l_Configuration = aipar_Configurator.GetConfiguration();

            // Get the Database target configuration section
            ConfigurationSectionGroup l_DatabaseSectionGroup = l_Configuration.GetSectionGroup(Constants.DatabaseSectionGroup);

            // Only the first section in the database section group is searched for targets.
            IDbTargetConfigurationSection l_DbTargetSection = (IDbTargetConfigurationSection)l_DatabaseSectionGroup.Sections[0];

            // Find the targets
            IDbTargetConfigurationElement l_PrimaryTarget = null;
            IDbTargetConfigurationElement l_SecondaryTarget = null;
            // A later element with the same name replaces an earlier one. Because of the else-if,
            // an element whose name matches both the primary and the secondary name is taken only
            // as primary.
            foreach (IDbTargetConfigurationElement l_DbTargetConfigurationElement in l_DbTargetSection.DbTargets)
            {
                if (l_DbTargetConfigurationElement.Name.Equals(aipar_PartitionConfiguration.PrimaryDbTarget, StringComparison.Ordinal))
                {
                    l_PrimaryTarget = l_DbTargetConfigurationElement;
                }
                else if (l_DbTargetConfigurationElement.Name.Equals(aipar_PartitionConfiguration.SecondaryDbTarget, StringComparison.Ordinal))
                {
                    l_SecondaryTarget = l_DbTargetConfigurationElement;
                }
            }

            // Without a primary the secondary is never tried.
            if (l_PrimaryTarget == null)
            {
                TraceUtil.Error(Strings.CouldNotFindPrimaryDataBaseTarget, aipar_PartitionConfiguration.Name);
                return HistoryReaderResponseStatus.Error;
            }

            // Primary rows go into a scratch list and are copied only on Ok, so rows read before a
            // primary failure are not mixed with the secondary's rows.
            DataObservationList l_PrimaryObservations = new DataObservationList();
            HistoryReaderResponseStatus l_Result = this.I_GetObservations(l_PrimaryTarget, aipar_DataPointIds, aipar_FromUtc, aipar_ToUtc, aipar_SamplingRate, l_PrimaryObservations);
            if (l_Result == HistoryReaderResponseStatus.Ok)
            {
                aopar_Observations.AddRange(l_PrimaryObservations);
                return l_Result;
            }

            // Any non-Ok primary result, such as an unreachable server or a failed read, leads to
            // the fallback.
            TraceUtil.Warning(Strings.PrimaryTargetCalledFailed, l_Result.ToString());
            if (l_SecondaryTarget == null)
            {
                TraceUtil.Error(Strings.CouldNotFindSecondaryDataBaseTarget, aipar_PartitionConfiguration.Name);
                return HistoryReaderResponseStatus.Error;
            }

            // If we got this far, then the primary target failed somehow - try the secondary
            l_Result = this.I_GetObservations(l_SecondaryTarget, aipar_DataPointIds, aipar_FromUtc, aipar_ToUtc, aipar_SamplingRate, aopar_Observations);

            // The secondary writes straight into the shared list, so rows it read before failing
            // remain in the output; its status is what this method returns.
            return l_Result;
        }

        /// <summary>
        /// Runs all queries for the given points against one target over a single connection. The
        /// prolog commands run first, then one range command; rows from both are appended to
        /// aopar_Observations in that order.
        /// </summary>
        private HistoryReaderResponseStatus I_GetObservations(IDbTargetConfigurationElement aipar_Target, List<Guid> aipar_DataPointIds, DateTime aipar_FromUtc, DateTime aipar_ToUtc, SamplingRate aipar_SamplingRate, DataObservationList aopar_Observations)
        {
            // Open the target
            DbConnection l_Connection;
            try
            {
                // Any failure while creating or opening the connection becomes NoServerResponse,
                // which makes the caller try the secondary target.
                DbProviderFactory l_DbProviderFactory = DbProviderFactories.GetFactory(aipar_Target.ProviderInvariantName);
                l_Connection = l_DbProviderFactory.CreateConnection();
                l_Connection.ConnectionString = aipar_Target.ConnectionString;
                l_Connection.Open();
            }
            catch (Exception l_Exc)
            {
                TraceUtil.Error(Strings.CouldNotConnectToDataBase, aipar_Target.Name, l_Exc.Message);
                return HistoryReaderResponseStatus.NoServerResponse;
            }

            // True when the prolog command lacks Constants.StringFormat. Then times are passed as
            // DateTime.Ticks and column 0 is read as Int64 ticks; otherwise times are formatted
            // with g_TimestampFormat and column 0 is read as a DateTime. The same flag governs the
            // range command.
            Boolean l_UseOaBorland = (aipar_Target.GetObservationPrologCommand.Contains(Constants.StringFormat) ? false : true);

            StringBuilder l_CommandBuilder = new StringBuilder();
            List<Guid> l_IdsInThisBatch = new List<Guid>();
            // Each entry pairs a command text with the ids whose result sets it should yield, in
            // order; the ids name the data point when a result set comes back empty.
            List<KeyValuePair<String, List<Guid>>> l_CommandAndIdLists = new List<KeyValuePair<string, List<Guid>>>();
            for (Int32 i = 0; i < aipar_DataPointIds.Count; i++)
            {
                Guid l_DataPointId = aipar_DataPointIds[i];

                String l_ObservationsQuerySingle;
                if (l_UseOaBorland)
                {
                    // Placeholders: {0} the id in default Guid format, {1} the integer sampling
                    // rate, {2} the start time.
                    l_ObservationsQuerySingle = String.Format(aipar_Target.GetObservationPrologCommand, l_DataPointId.ToString(), (Int32)aipar_SamplingRate, aipar_FromUtc.Ticks);
                }
                else
                {
                    l_ObservationsQuerySingle = String.Format(aipar_Target.GetObservationPrologCommand, l_DataPointId.ToString(), (Int32)aipar_SamplingRate, aipar_FromUtc.ToString(Multiplexor.g_TimestampFormat));
                }
                if (aipar_Target.BatchSelects)
                {
                    Boolean l_InsertNewCommand = false;
                    // Appends while the batch still fits MaxQueryLength. For example, with a limit
                    // of 100, queries of 40 characters and a 1-character delimiter: 41, then 82,
                    // fit, but the third would reach 123. The first two are flushed as one
                    // command, and the third starts the next batch.
                    if (l_CommandBuilder.Length + l_ObservationsQuerySingle.Length + aipar_Target.QueryDelimiter.Length <= aipar_Target.MaxQueryLength)
                    {
                        l_CommandBuilder.Append(l_ObservationsQuerySingle);
                        l_CommandBuilder.Append(aipar_Target.QueryDelimiter);
                        l_IdsInThisBatch.Add(l_DataPointId);
                    }
                    else
                    {
                        l_InsertNewCommand = true;
                    }

                    if (l_InsertNewCommand || (i == aipar_DataPointIds.Count - 1))
                    {
                        l_CommandAndIdLists.Add(new KeyValuePair<String, List<Guid>>(l_CommandBuilder.ToString(), l_IdsInThisBatch));
                        // After a flush, the current query starts the new batch. When the flush
                        // happened because this was the last query and it already fit, the id list
                        // is left empty, so the tail check below adds nothing. When the last query
                        // overflowed, the new batch holds it, and the tail check adds it.
                        l_CommandBuilder = new StringBuilder(l_ObservationsQuerySingle);
                        l_CommandBuilder.Append(aipar_Target.QueryDelimiter);
                        l_IdsInThisBatch = new List<Guid>(); // Now we also want a new list of IDs
                        if (l_InsertNewCommand) l_IdsInThisBatch.Add(l_DataPointId);
                    }
                }
                else
                {
                    // Without batching each id gets its own command and single-id list, and the
                    // batch list stays empty.
                    List<Guid> l_Ids = new List<Guid>();
                    l_Ids.Add(l_DataPointId);
                    l_CommandAndIdLists.Add(new KeyValuePair<String, List<Guid>>(l_ObservationsQuerySingle, l_Ids));
                }
            }

            // Adds the final batch when the loop ended with ids still pending.
            if (l_IdsInThisBatch.Count > 0)
            {
                l_CommandAndIdLists.Add(new KeyValuePair<String, List<Guid>>(l_CommandBuilder.ToString(), l_IdsInThisBatch));               
            }

            foreach (KeyValuePair<String, List<Guid>> l_Command in l_CommandAndIdLists)
            {
                try
                {
                    DbCommand l_DbCommand = l_Connection.CreateCommand();
                    l_DbCommand.CommandText = l_Command.Key;

                    DbDataReader l_Reader = l_DbCommand.ExecuteReader();
                    using (l_Reader)
                    {
                        // i counts result sets and indexes the command's id list, assuming one
                        // result set per query in the order they were appended.
                        Int32 i = 0;
                        // Begin for each query
                        do
                        {
                            // An empty result set only logs the id at that position; rows from
                            // non-empty sets are converted and appended.
                            if (l_Reader.HasRows)
                            {
                                // Fill the observations structure
                                while (l_Reader.Read())
                                {
                                    aopar_Observations.Add(this.I_ConvertDataReaderToObservation(l_Reader, aipar_SamplingRate, l_UseOaBorland));
                                }
                            }
                            else
                            {
                                TraceUtil.Info(Strings.NoDataReturnedFromDataPointConfiguration, l_Command.Value[i].ToString());
                            }
                            i++;
                        }
                        while (l_Reader.NextResult());
                        // End for each query

                        if (i != l_Command.Value.Count)
                        {
                            // A mismatch between result sets and expected ids is only logged; the
                            // rows already read are kept.
                            TraceUtil.Warning(Strings.AmountOfResultsDoesNotMatchExpected, i, l_Command.Value.Count, l_Command.Key);
                        }
                        
                    }
                }
                catch (Exception l_Exc)
                {
                    // Any failure in any command, including a type error thrown during row
                    // conversion, closes the connection and returns NoServerResponse. Rows already
                    // appended stay in aopar_Observations.
                    TraceUtil.Error(Strings.CouldNotReadObservations, l_Command.Key, aipar_Target.Name, l_Exc.Message); 
                    l_Connection.Close();
                    return HistoryReaderResponseStatus.NoServerResponse;
                }
            }
            // Builds one filter from all ids, joined with Strings.OrSeparator and with no trailing
            // separator: three ids give a, separator, b, separator, c.
            StringBuilder l_ObservationsQueryBuilder = new StringBuilder();
            for (Int32 i = 0; i < aipar_DataPointIds.Count; i++)
            {
                l_ObservationsQueryBuilder.Append(string.Format(Strings.DataPointIdEqualsGuidExpression, aipar_DataPointIds[i].ToString()));
                if (i < aipar_DataPointIds.Count - 1) l_ObservationsQueryBuilder.Append(Strings.OrSeparator);
            }

            String l_ObservationsQuery;
            if (l_UseOaBorland)
            {
                // Placeholders: {0} the combined id filter, {1} the integer sampling rate, {2} the
                // start time and {3} the end time, as ticks here.
                l_ObservationsQuery = String.Format(aipar_Target.GetObservationRangeCommand, l_ObservationsQueryBuilder.ToString(), (Int32)aipar_SamplingRate, aipar_FromUtc.Ticks, aipar_ToUtc.Ticks);
            }
            else
            {
                l_ObservationsQuery = String.Format(aipar_Target.GetObservationRangeCommand, l_ObservationsQueryBuilder.ToString(), (Int32)aipar_SamplingRate, aipar_FromUtc.ToString(Multiplexor.g_TimestampFormat), aipar_ToUtc.ToString(Multiplexor.g_TimestampFormat));
            }

            try
            {
                // One range query covers every id of the partition; its rows follow the prolog
                // rows in the list.
                DbCommand l_DbCommand = l_Connection.CreateCommand();
                l_DbCommand.CommandText = l_ObservationsQuery;

                DbDataReader l_Reader = l_DbCommand.ExecuteReader();
                using (l_Reader)
                {
                    while (l_Reader.Read())
                    {
                        // Fill the observations structure
                        aopar_Observations.Add(this.I_ConvertDataReaderToObservation(l_Reader, aipar_SamplingRate, l_UseOaBorland));
                    }
                }
            }
            catch (Exception l_Exc)
            {
                TraceUtil.Error(Strings.CouldNotReadObservations, l_ObservationsQuery, aipar_Target.Name, l_Exc.Message);
                l_Connection.Close();
                
                return HistoryReaderResponseStatus.NoServerResponse;
            }

            // The connection is not wrapped in using; it is closed explicitly on each path that
            // returns after opening it.
            l_Connection.Close();

            return HistoryReaderResponseStatus.Ok;
        }

        /// <summary>
        /// Expects this column layout: 0 timestamp, 1 value, 2 minimum, 3 maximum, 4 last value, 5
        /// data point id.
        /// </summary>
        private DataObservation I_ConvertDataReaderToObservation(DbDataReader aipar_DataReader, SamplingRate aipar_SamplingRate, Boolean aipar_UseOaBorland)
        {
            // A DBNull in column 1 marks the row UnknownOrBad; such a row carries only id,
            // timestamp, rate and status.
            DataObservation l_Observation = new DataObservation
            {
                SamplingRate = aipar_SamplingRate,
                Status = (aipar_DataReader.IsDBNull(1) ? ObservationStatusCode.UnknownOrBad : ObservationStatusCode.Ok),
            };

            // check whether the returned value is the GUID type or a string containing the GUID
            if (aipar_DataReader[5].GetType() == typeof(Guid))
            {
                l_Observation.DataPointId = aipar_DataReader.GetGuid(5);
            }
            else if (aipar_DataReader[5].GetType() == typeof(String))
            {
                l_Observation.DataPointId = new Guid(aipar_DataReader.GetString(5));
            }
            else
            {
                // Any other id type, DBNull included, throws; the caller's catch turns that into
                // NoServerResponse for the whole target.
                throw new ArgumentOutOfRangeException(String.Format(Strings.WrongValueForDataPointIdInQueryResult, aipar_DataReader[5].GetType().ToString()));
            }

            if (aipar_UseOaBorland)
            {
                // The DateTime built from ticks has DateTimeKind.Unspecified.
                l_Observation.Timestamp = new DateTime(aipar_DataReader.GetInt64(0));
            }
            else
            {
                l_Observation.Timestamp = aipar_DataReader.GetDateTime(0);
            }
            
            if (l_Observation.Status == ObservationStatusCode.Ok)
            {

                // check whether the returned value is float or double
                if (aipar_DataReader[4].GetType() == typeof(Single))
                {
                    l_Observation.LastValue = aipar_DataReader.GetFloat(4);
                }
                else if (aipar_DataReader[4].GetType() == typeof(Double))
                {
                    l_Observation.LastValue = aipar_DataReader.GetDouble(4);
                }
                else if (aipar_DataReader[4].GetType() == typeof(Decimal))
                {
                    l_Observation.LastValue = (Double)aipar_DataReader.GetDecimal(4);
                }
                else
                {
                    // Column 4 must be Single, Double or Decimal on a good row; DBNull or another
                    // type throws and fails the command.
                    throw new ArgumentOutOfRangeException(String.Format(Strings.WrongValueForLastColumnInQueryResult, aipar_DataReader[4].GetType().ToString()));  
                }
            }

            // The type of column 1 also selects the getter for columns 2 and 3, so all three must
            // share one type. Decimal values are converted to Double, which can lose precision.
            if (l_Observation.Status == ObservationStatusCode.Ok)
            {
                // check whether the returned value is float or double
                if (aipar_DataReader[1].GetType() == typeof(Single))
                {
                    l_Observation.Value = aipar_DataReader.GetFloat(1);
                    l_Observation.MinValue = aipar_DataReader.GetFloat(2);
                    l_Observation.MaxValue = aipar_DataReader.GetFloat(3);
                }
                else if (aipar_DataReader[1].GetType() == typeof(Double))
                {
                    l_Observation.Value = aipar_DataReader.GetDouble(1);
                    l_Observation.MinValue = aipar_DataReader.GetDouble(2);
                    l_Observation.MaxValue = aipar_DataReader.GetDouble(3);
                }
                else if (aipar_DataReader[1].GetType() == typeof(Decimal))
                {
                    l_Observation.Value = (Double)aipar_DataReader.GetDecimal(1);
                    l_Observation.MinValue = (Double)aipar_DataReader.GetDecimal(2);
                    l_Observation.MaxValue = (Double)aipar_DataReader.GetDecimal(3);
                }
                else
                {
                    throw new ArgumentOutOfRangeException(String.Format(Strings.WrongValueForColumnsInQueryResult, aipar_DataReader[1].GetType().ToString()));
                }
            }

            return l_Observation;
        }
        #endregion

        #region Topology

        /// <summary>
        /// Converts a configured area collection into a definition tree by recursing into nested
        /// areas.
        /// </summary>
        private AreaDefinitionItemList I_GetAreaTopology(AreaConfigurationElementCollection aipar_AreaConfigurationElementCollection)
        {
            AreaDefinitionItemList l_AreaDefinitionItemList = new AreaDefinitionItemList();
            // A null collection yields an empty list, so leaf areas get an empty Areas list rather
            // than null.
            if (aipar_AreaConfigurationElementCollection == null) return l_AreaDefinitionItemList;

            foreach (AreaConfigurationElement l_AreaConfigurationElement in aipar_AreaConfigurationElementCollection)
            {
                AreaDefinitionItem l_AreaDefinitionItem = new AreaDefinitionItem();

                try
                {
                    l_AreaDefinitionItem.Id = new Guid(l_AreaConfigurationElement.Id);
                }
                catch (Exception)
                {
                    TraceUtil.Error(Strings.InvalidAreaIdInConfiguration, l_AreaConfigurationElement.Id, l_AreaConfigurationElement.Name);
                    // The exception is rethrown, so a single bad area id aborts the whole
                    // topology, and GetDataPointTopology returns Error.
                    throw;
                }

                if (l_AreaConfigurationElement.DataPoints != null)
                {
                    foreach (DataPointConfigurationElement l_DataPointConfigurationElement in l_AreaConfigurationElement.DataPoints)
                    {
                        try
                        {
                            l_AreaDefinitionItem.DataPoints.Add(new DataPointDefinitionItem
                            {
                                Id = new Guid(l_DataPointConfigurationElement.Id),
                                Description = l_DataPointConfigurationElement.Description
                            });
                        }
                        catch (Exception)
                        {
                            TraceUtil.Error(Strings.InvalidDataPointIdInConfiguration, l_DataPointConfigurationElement.Id, l_AreaConfigurationElement.Id);
                            // A bad data point id is likewise rethrown after logging, unlike the
                            // id cache rebuild, which skips such points.
                            throw;
                        }
                    }
                }

                l_AreaDefinitionItem.Name = l_AreaConfigurationElement.Name;
                l_AreaDefinitionItem.Areas = this.I_GetAreaTopology(l_AreaConfigurationElement.Areas);

                l_AreaDefinitionItemList.Add(l_AreaDefinitionItem);
            }

            return l_AreaDefinitionItemList;
        }

        /// <summary>
        /// Serializes the area tree of every partition. Partitions are not nodes of the tree; their
        /// top-level areas are concatenated in configuration order.
        /// </summary>
        public HistoryReaderResponseStatus GetDataPointTopology(out Byte[] definitionBytes, IConfigurator configurator)
        {
            Configuration l_Configuration = configurator.GetConfiguration();

            // Get the Topology configuration section
            TopologyConfigurationSection l_TopologyConfiguration = l_Configuration.GetSection(Constants.TopologyConfigurationSectionPath) as TopologyConfigurationSection;
            if (l_TopologyConfiguration == null)
            {
                TraceUtil.Error(Strings.TopologyConfigurationSectionNotFound);
                definitionBytes = new Byte[0];
                return HistoryReaderResponseStatus.Error;
            }

            AreaDefinitionItemList l_AreaTopology = new AreaDefinitionItemList();

            try
            {
                foreach (PartitionConfigurationElement l_PartitionConfigurationElement in l_TopologyConfiguration.HistoryPartitions)
                {
                    l_AreaTopology.AddRange(this.I_GetAreaTopology(l_PartitionConfigurationElement.Areas));
                }
            }
            catch (Exception exc)
            {
                TraceUtil.Error(Strings.CouldNotRetrieveTopology, exc.ToString());
                // Any failure while building the tree yields Error and an empty byte array.
                definitionBytes = new Byte[0];
                return HistoryReaderResponseStatus.Error;
            } 
    
            definitionBytes = l_AreaTopology.Serialize();

            return HistoryReaderResponseStatus.Ok;
        }

        /// <summary>
        /// Typed overload: round-trips through the byte form, and areaDefinitions is null unless
        /// the status is Ok.
        /// </summary>
        public HistoryReaderResponseStatus GetDataPointTopology(out AreaDefinitionItemList areaDefinitions, IConfigurator configurator)
        {
            Byte[] l_Bytes;
            HistoryReaderResponseStatus l_Status = this.GetDataPointTopology(out l_Bytes, configurator);
            areaDefinitions = null;
            if (l_Status == HistoryReaderResponseStatus.Ok)
            {
                areaDefinitions = new AreaDefinitionItemList();
                areaDefinitions.Deserialize(l_Bytes);
            }
            return l_Status;
        }
        #endregion

        #endregion

        #region Members

        /// <summary>
        /// Maps each configured data point id to its partition name. It is filled only by
        /// I_RefreshDataPointCache and read only under a lock on this dictionary.
        /// </summary>
        private Dictionary<Guid, String> dataPointIdPartitionMap = new Dictionary<Guid, String>();
        /// <summary>
        /// Local time of the last rebuild; MinValue ensures the first rebuild is never throttled.
        /// </summary>
        private DateTime lastCacheRefresh = DateTime.MinValue;
        #endregion
    }
}
