using System;
using System.Collections.Generic;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.DataSource { 

	/// <summary>
	/// Dictionary of live data items all belonging to given device data source.
	/// </summary>
	
    public abstract class SubscriptionItemStringMapBase<T>:Dictionary<string, T>
                    where T:LiveDataItemBase, new() {
        /// <summary>
        /// Constructs an empty string subscription dictionary.
        /// </summary>
        public SubscriptionItemStringMapBase() { }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="map">The subscription item map to construct from.</param>

        public SubscriptionItemStringMapBase(SubscriptionItemStringMapBase<T> map) : base(map) { }

		/// <summary>
		/// Add single item <c>[Batch,Item]</c> reference.
		/// </summary>
		/// <el>
		/// Adds item reference, creating the item if not already present it in the dictionary.
		/// This must be called by the derived class intercepting this call to handle the
		/// specifics of creating the device item.
		/// </el>

		public bool AddItemSubscription(Guid batchId, Guid itemId, 
		                                 string itemReadPath, TypeCode itemTypeCode, out T resultItem) {
            TraceUtil.Verbose("AddItemSubscription: adding itemId {0}, itemPath {1}, batch {2}",
                               new object[] { itemId, itemReadPath, batchId });
            T item = default(T);
			bool result = false;
		    // lock just in case two batches have new items at same time
		    // interlock list in case another client request same item in the midst of
		    // constructing a device item.
		    lock (this) {
		        if (!this.ContainsKey(itemReadPath)) {
		            result = true;
					item = new T();
					try {
						item.Initialize(itemReadPath, itemTypeCode);
					}
					catch (Exception x) {
						
						TraceUtil.Error("AddItemSubscription: cannot add itemId {0}, itemPath {1}, batch {2}. Error initializing data item. {3}",
										                            new object[] { itemId, itemReadPath, batchId, x.Message });
						resultItem = default(T);
						return false;
					}
		            TraceUtil.Verbose("AddItemSubscription: adding itemId {0} to dictionary",
		                              new object[] {itemId});
		            // add to map only if there were no exceptions occurred during initialize
		            Add(itemReadPath, item);
		        }
		        else {
		            item = this[itemReadPath];
		            TraceUtil.Verbose("AddItemSubscription: itemId {0} is already in dictionary",
		                              new object[] { itemId });
		        }
		        item.AddSubscription(batchId, itemId);
		        resultItem = item;
		    }
            TraceUtil.Verbose("AddItemSubscription: added itemId {0}, itemPath {1}, batch {2}",
                               new object[] { itemId, itemReadPath, batchId });
            return result;				
		}

		/// <summary>
		/// Remove single item <c>[Batch,Item]</c> reference.
		/// </summary>
		/// <el>
		/// We need to remove based on the itemId which we we don't have. Pending refactoring,
		/// we must provide the item path which is in the template and it should be
		/// provided as part of the remove subscription call.
		/// </el>

		public void RemoveItemSubscription (Guid batchId, Guid itemId, string itemPath) {
			TraceUtil.Verbose("RemoveItemSubscription: removing itemId {0}, batch {1}",
							  new object[] { itemId, batchId });
			string removeThis = string.Empty;
            // lock since we access item's Subscription count
		    lock (this) {
				if (string.IsNullOrEmpty(itemPath)) {
				    foreach(string key in Keys) {
						T item = this[key];
						if (item.RemoveSubscription (batchId, itemId)
							 && item.Subscriptions.Count == 0)
					        removeThis = key;
				    }
				}
				else {
				    if (ContainsKey(itemPath)) {
						T item = this[itemPath];
						if (item.RemoveSubscription (batchId, itemId)
							 && item.Subscriptions.Count == 0)
								removeThis = itemPath;
						}
				}
				if (removeThis.Length != 0) {
			        TraceUtil.Verbose("RemoveItemSubscription: removing itemId {0}, batch {1} from dictionary",
			                                  new object[] { itemId, batchId });
					Remove (removeThis);
				}
        	}
			TraceUtil.Verbose("RemoveItemSubscription: removal of itemId {0}, batch {1} complete",
                              new object[] { itemId, batchId });
		}
	}
}
