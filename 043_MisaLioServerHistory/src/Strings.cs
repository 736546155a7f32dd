namespace MisaLio.Server.History
{
    /// <summary>
    /// The reader multiplexer's log formats and the two SQL fragments it joins into the range query's {0}.
    /// </summary>
    internal static class Strings
    {
        public const string TopologyConfigurationSectionNotFound = "The history topology configuration section was not found.";
        public const string CouldNotDeserializeIdList = "Could not deserialize the data point id list: {0}";
        public const string CouldNotUpdateDataPointMap = "Could not update the data point map: {0}";
        public const string CouldNotFindPartitionForDataPoint = "Could not find a history partition for data point {0}.";
        public const string RefreshingCacheTrace = "Refreshing the data point cache ...";
        public const string CouldNotRefreshCache = "Could not refresh the data point cache: {0}";
        public const string CompletedRefreshingCacheTrace = "Completed refreshing the data point cache.";
        public const string InvalidDataPointIdInConfiguration = "Invalid data point id {0} in area {1} of partition {2}.";
        public const string FoundDataPointInConfiguration = "Found data point {0} in partition {1}.";
        public const string CouldNotFindPrimaryDataBaseTarget = "Could not find the primary database target of partition {0}.";
        public const string PrimaryTargetCalledFailed = "The call to the primary database target failed: {0}";
        public const string CouldNotFindSecondaryDataBaseTarget = "Could not find the secondary database target of partition {0}.";
        public const string CouldNotConnectToDataBase = "Could not connect to database target {0}: {1}";
        public const string NoDataReturnedFromDataPointConfiguration = "No data returned for data point {0}.";
        public const string AmountOfResultsDoesNotMatchExpected = "The query returned {0} result sets where {1} were expected: {2}";
        public const string CouldNotReadObservations = "Could not read observations with [{0}] from database target {1}: {2}";
        public const string DataPointIdEqualsGuidExpression = "datapointid = '{0}'";
        public const string OrSeparator = " OR ";
        public const string WrongValueForDataPointIdInQueryResult = "Wrong type for the data point id in the query result: {0}";
        public const string WrongValueForLastColumnInQueryResult = "Wrong type for the last value in the query result: {0}";
        public const string WrongValueForColumnsInQueryResult = "Wrong type for the value, min and max in the query result: {0}";
        public const string InvalidAreaIdInConfiguration = "Invalid area id {0} for area {1}.";
        public const string CouldNotRetrieveTopology = "Could not retrieve the history topology: {0}";
    }

    internal static class Constants
    {
        /// <summary>The history topology section (historyPartition / areas / area / dataPoints).</summary>
        public const string TopologyConfigurationSectionPath = "HistoryTopologyConfigurationSection";

        /// <summary>The section group of the DbTarget section, the recorder's name for it.</summary>
        public const string DatabaseSectionGroup = "GroupOne";

        /// <summary>
        /// The recorder's marker for timestamps written as strings: a prolog command that holds it reads
        /// "yyyy-MM-dd HH:mm:ss.fff" timestamps, any other reads UTC ticks.
        /// </summary>
        public const string StringFormat = "SQL_MODE=ANSI_QUOTES";
    }
}
