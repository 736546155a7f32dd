using MisaLio.Common.Dto.History;
using System;
using System.Collections.Generic;

namespace MisaLio.Client.Trend
{
    /// <summary>
    /// Class that merges live and history data into one list.
    /// </summary>
    class TrendDataBuffer
    {
        #region Private Variables
        private TrendDataEventArgs m_HistoryTrendDataTable;
        private Boolean m_TimedOut;
        private TrendDataEventArgs m_LiveTrendDataTable;
        #endregion

        #region Public Properties
        public Boolean HaveAllResults
        {
            get
            {
                lock (this)
                {
                    return (m_HistoryTrendDataTable != null && m_LiveTrendDataTable != null);
                }
            }
        }

        public TrendDataEventArgs HistoryTrendData
        {
            get { return m_HistoryTrendDataTable; }
        }

        public TrendDataEventArgs LiveTrendData
        {
            get { return m_LiveTrendDataTable; }
        }

        public Boolean TimedOut
        {
            get
            {
                lock (this)
                {
                    return m_TimedOut;
                }
            }
        }
        #endregion

        #region Public Methods

        public void StoreResults(TrendDataEventArgs trendData)
        {
            // This method is thread safe - multiple requests can come in at the same time
            lock (this)
            {
                if (trendData.TrendingDataSource == TrendingDataSource.History)
                {
                    m_HistoryTrendDataTable = trendData;
                }
                else if (trendData.TrendingDataSource == TrendingDataSource.Live)
                {
                    m_LiveTrendDataTable = trendData;
                }
                else
                {
                    throw new InvalidOperationException(Strings.strUnableToMergeTrendResultsError);
                }

            }
        }

        public void Reset()
        {
            lock (this)
            {
                m_HistoryTrendDataTable = null;
                m_LiveTrendDataTable = null;
                m_TimedOut = true;
            }
        }

        public void StopTiming()
        {
            lock (this)
            {
                m_TimedOut = false;
            }
        }

        
        /// <summary>
        /// This method returns the merged results of History and Live
        /// </summary>
        /// <returns>Merged Data</returns>
        public List<DataObservation> GetMergedResults()
        {
            lock (this)
            {
                if (m_HistoryTrendDataTable != null && m_LiveTrendDataTable != null)
                {
                    List<DataObservation> mergedResults = new List<DataObservation>();

                    // Live queries can return raw data in the tens of minutes - typically we want 30 days or a year, so we down-sample live data automatically.
                    // With that said - there are scenarios where we may have some raw points returned for history - however, live is guaranteed to have sent down
                    // down-sampled points - as a general rule, this means we need to split the results into raw and downsampled buckets and merge only the raw points
                    // OR down-sampled points into the results list.
                    SamplingRate SourceSamplingRate = (SamplingRate)(-1);

                    if (m_HistoryTrendDataTable.DataObservations.Count > 0)
                    {
                        SourceSamplingRate = m_HistoryTrendDataTable.TargetSamplingRate;
                        mergedResults.AddRange(m_HistoryTrendDataTable.DataObservations);
                    }

                    if (m_LiveTrendDataTable.DataObservations.Count > 0)
                    {
                        // If the SourceSamplingRate is not set, we have no history data and we shouldn't check this
                        if ((SourceSamplingRate != (SamplingRate)(-1)) && (SourceSamplingRate != m_LiveTrendDataTable.TargetSamplingRate))
                            return mergedResults;                                           // Return only the history points
                        mergedResults.AddRange(m_LiveTrendDataTable.DataObservations);
                    }

                    return mergedResults;
                }
                else
                {
                    return new List<DataObservation>();
                }
            }
        }
        #endregion
    }
}
