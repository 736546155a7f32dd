/*
 * Event data for one trending data request: the target, the Start to End time window, the most
 * points wanted and the sampling rate. Each property is a plain read-write wrapper over its field,
 * with no checks.
 */
using MisaLio.Common.Dto.History;
using System;

namespace MisaLio.Client.Trend
{
    public class DataRequiredEventArgs : EventArgs
    {
        private TrendingDataTarget m_DataTarget;
        private DateTime m_Start;
        private DateTime m_End;
        /// <summary>
        /// Int16 limits MaxPoints to 32767.
        /// </summary>
        private Int16 m_MaxPoints;
        private SamplingRate m_SamplingRate;

        public TrendingDataTarget DataTarget
        {
            get{ return m_DataTarget; }
            set{ m_DataTarget = value; }
        }

        public DateTime Start
        {
            get { return m_Start; }
            set { m_Start = value; }
        }

        public DateTime End
        {
            get { return m_End; }
            set{ m_End = value; }
        }


        public Int16 MaxPoints
        {
            get { return m_MaxPoints; }
            set { m_MaxPoints = value; }
        }

        public SamplingRate SamplingRate {
            get { return m_SamplingRate; }
            set { m_SamplingRate = value; }
        }
    }
}
