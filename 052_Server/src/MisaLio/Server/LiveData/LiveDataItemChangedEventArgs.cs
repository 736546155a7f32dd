/*
 * Event data for one item's change within a batch: its source, item name, status, timestamp and
 * typed value, held as public fields.
 */
using System;
using MisaLio.Common;
using MisaLio.Server.DataSource;

namespace MisaLio.Server.LiveData
{
    public class LiveDataItemChangedEventArgs : EventArgs
    {
        public Guid BatchId;
        public string DataSourceName;
        public string ItemName;
        public ItemStatusCode ItemStatus;
        public DateTime Timestamp;
        public TypedValue Value;
    }
}
