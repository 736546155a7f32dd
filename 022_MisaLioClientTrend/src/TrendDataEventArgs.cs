/*
 * Holds one trend request and its outcome as it passes through HistoricalDataDispatcher. The
 * dispatcher fills in the range, target and source when the request is made and carries the object
 * as the service call's user state. It then adds observations, a sampling rate or an error message
 * before raising it to subscribers. All properties are plain read-write fields with no validation.
 */
using System.Collections.Generic;
using MisaLio.Common.Dto.History;

namespace MisaLio.Client.Trend
{
    public class TrendDataEventArgs
    {
        #region Properties

        #region DataObservations

        private List<DataObservation> _dataObservations;

        /// <summary>
        /// After most failures this holds an empty list rather than null; on success the dispatcher
        /// assigns a DataObservationList here.
        /// </summary>
        public List<DataObservation> DataObservations
        {
            get { return _dataObservations; }
            set { _dataObservations = value; }
        }

        #endregion
        #region Start

        private System.DateTime _start;

        public System.DateTime Start
        {
            get { return _start; }
            set { _start = value; }
        }

        #endregion
        #region End

        private System.DateTime _end;

        public System.DateTime End
        {
            get { return _end; }
            set { _end = value; }
        }

        #endregion
        #region TrendingDataTarget

        private TrendingDataTarget _trendingDataTarget;

        public TrendingDataTarget TrendingDataTarget
        {
            get { return _trendingDataTarget; }
            set { _trendingDataTarget = value; }
        }

        #endregion
        #region TrendingDataSource

        private TrendingDataSource _trendingDataSource;

        public TrendingDataSource TrendingDataSource
        {
            get { return _trendingDataSource; }
            set { _trendingDataSource = value; }
        }

        #endregion
        #region TargetSamplingRate

        private SamplingRate _targetSamplingRate;

        /// <summary>
        /// For GetData results this comes from the first observation, or is the -1 marker when none
        /// arrived; for GetUpdates it is the rate the caller requested.
        /// </summary>
        public SamplingRate TargetSamplingRate
        {
            get { return _targetSamplingRate; }
            set { _targetSamplingRate = value; }
        }

        #endregion
        #region ErrorMessage

        private string _errorMessage;

        /// <summary>
        /// Null when the request returned data without any error.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        #endregion

        #endregion
    }
}
