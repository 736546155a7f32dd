using System;

namespace MisaLio.Client.Trend
{
    /// <summary>
    /// The time range (local time) of a chart whose timeline the user clicked.
    /// </summary>
    public class RangeRequestedEventArgs : EventArgs
    {
        public DateTime From { get; private set; }

        public DateTime To { get; private set; }

        public RangeRequestedEventArgs(DateTime from, DateTime to)
        {
            From = from;
            To = to;
        }
    }
}
