using System;
using System.Collections.Generic;

namespace MisaLio.Client.Data {
    /// <summary>
    /// Simple data item collection.
    /// </summary>
    class DataItemCollection : Dictionary<Guid, DataItem>, ICollection<DataItem>
    {
        private ValueWrittenEventHandler _valueWrittenHandler;

        /// <summary>
        /// Identifies, if toolstack is enslightened in to live data subscribing process at the moment. 
        /// </summary>
        public bool IsBusy { get; set; }

        /// <summary>
        /// Creates new data item collection.
        /// </summary>
        /// <param name="valueWrittenHandler">Item value written event handler.</param>
        public DataItemCollection(ValueWrittenEventHandler valueWrittenHandler) {
            _valueWrittenHandler = valueWrittenHandler;
        }

        /// <summary>
        /// Adds data item to collection.
        /// </summary>
        /// <param name="item">Added item.</param>
        public void Add(DataItem item)
        {
            if (item == null) {
                throw new ArgumentNullException("Cannot add null item");
            }
            lock (this) {
                if (IsBusy) {
                    throw new InvalidOperationException("Stop DataManager before changing data item collection");
                }
                base.Add(new Guid(item.Id), item);
                if (item.Access == DataItemAccess.WriteOnly || item.Access == DataItemAccess.ReadWrite) {
                    item.ValueWritten += _valueWrittenHandler;
                }
            }
        }

        /// <summary>
        /// Removes all items from collection.
        /// </summary>
        void ICollection<DataItem>.Clear()
        {
            lock (this) {
                if (IsBusy) {
                    throw new InvalidOperationException("Stop DataManager before changing data item collection");
                }
                foreach (var item in Values) {
                    if (item.Access == DataItemAccess.WriteOnly || item.Access == DataItemAccess.ReadWrite) {
                        item.ValueWritten -= _valueWrittenHandler;
                    }
                }
                Clear();
            }
        }

        /// <summary>
        /// Determines whether collection contains item.
        /// </summary>
        /// <param name="item">Checked item.</param>
        /// <returns>Returns true, if collection contains item. False - in other case.</returns>
        public bool Contains(DataItem item)
        {
            return ContainsValue(item);
        }

        /// <summary>
        /// Copying collection items to array is not implemented.
        /// </summary>
        /// <param name="array">Target array.</param>
        /// <param name="arrayIndex">Copying index.</param>
        public void CopyTo(DataItem[] array, int arrayIndex)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Gets the number of items in collection.
        /// </summary>
        int ICollection<DataItem>.Count
        {
            get { return this.Count; }
        }

        /// <summary>
        /// Identifies, if collection cannot be changed at the moment.
        /// </summary>
        public bool IsReadOnly
        {
            get { return IsBusy; }
        }

        /// <summary>
        /// Removing a single item from collection is not implemented.
        /// </summary>
        /// <param name="item">Removable item.</param>
        public bool Remove(DataItem item)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets enumerator of collection.
        /// </summary>
        /// <returns>Enumetator for collection iteration.</returns>
        IEnumerator<DataItem> IEnumerable<DataItem>.GetEnumerator()
        {
            return Values.GetEnumerator();
        }

        /// <summary>
        /// Gets enumerator of collection.
        /// </summary>
        /// <returns>Enumetator for collection iteration.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Values.GetEnumerator();
        }
    }
}
