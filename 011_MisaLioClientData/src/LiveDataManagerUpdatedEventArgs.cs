using System;
using System.Collections.Generic;
using MisaLio.Common.Dto.LiveData;

namespace MisaLio.Client.Data
{
    /// <summary>
    /// Updated event arguments.
    /// </summary>
    public class LiveDataManagerUpdatedEventArgs : EventArgs
    {
        private IEnumerable<LiveDataResponseItem> _items;

        /// <summary>
        /// Gets updated items.
        /// </summary>
        public IEnumerable<LiveDataResponseItem> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="items">Updated items.</param>
        public LiveDataManagerUpdatedEventArgs(IEnumerable<LiveDataResponseItem> items)
        {
            _items = items;
        }
    }

}
