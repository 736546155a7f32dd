using System;
using MisaLio.Common;

namespace MisaLio.Server.DataSource { 

	/// <summary>
	/// Argument instance that will be passed to an ItemChanged event handler.
	/// </summary>
	/// <remarks>
	/// The DataSource should be raising this event when one of its subscribed items
	/// has the change.  It should not raise the event if there has been no change.
	/// It will raise the event once for each subscribed item that has a change.
	/// </remarks>
    public class ItemChangedEventArgs:EventArgs {
        /// <summary>
        /// The batch id of this item change.
        /// </summary>
        public Guid BatchId;

        /// <summary>
        /// The item id of the item that changed.
        /// </summary>
        public Guid ItemId;

        /// <summary>
        /// The DataSource instance that raised the event.
        /// </summary>
        public string DataSourceName;

        /// <summary>
        /// The current UTC timestamp the item received when it changed.
        /// </summary>
        public DateTime Timestamp;

        /// <summary>
        /// The current status code of the item when it changed.
        /// </summary>
        public ItemStatusCode ItemStatus;

        /// <summary>
        /// Description of the reason for this change.  Use only if the status code 
        /// is not Good or Bad.
        /// </summary>
        public string DataSourceErrorDescription;

        /// <summary>
        /// The current value the item had when it changed.
        /// </summary>
        public TypedValue Value;

        /// <summary>
        /// Where the item currently resides.
        /// </summary>
        /// <remarks>
        /// The DataSource will probably need to reverse read map the item to 
        /// determine this value.
        /// </remarks>
        public string ItemPath;
    }
}
