/*
 * Declares a trend data contract: a settable WPF Dispatcher, pen setup, and requests for data and
 * updates over a time range, each tagged with a TrendingDataTarget. Results come back through two
 * DataEventHandler events.
 */
using System;

namespace MisaLio.Client.Trend
{
    internal interface ITrendDataProvider
    {
        System.Windows.Threading.Dispatcher Dispatcher { set; }

        void InitializePens(System.Collections.Generic.IEnumerable<Pen> pens);

        void GetData(DateTime start, DateTime end, short maxPoints, TrendingDataTarget trendingDataTarget);
        void GetUpdates(DateTime start, DateTime end, global::MisaLio.Common.Dto.History.SamplingRate samplingRate, TrendingDataTarget trendingDataTarget);
        event DataEventHandler DataReceived;
        event DataEventHandler UpdatesReceived;
    }
}
