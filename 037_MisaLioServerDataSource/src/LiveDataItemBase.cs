using System;
using System.Collections.Generic;
using MisaLio.Common;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.DataSource { 
	/// <summary>
	/// Represents a data item that is being monitored by a data source.
	/// </summary>
	/// <remarks>
	/// It may be read-only if originates from an external device.
	/// An instance of a derivation of this class is added into the subscription map.
	/// </remarks>


    public abstract class LiveDataItemBase {

		/// <summary>
		/// The converted item type code.
		/// </summary>
        public TypeCode ItemTypeCode;

		/// <summary>
		/// Status code returned from the data source.
		/// </summary>
        public ItemStatusCode ItemStatusCode;

		/// <summary>
		/// Status code description returned from the data source.
		/// </summary>
        public string DataSourceErrorDescription;

		/// <summary>
		/// The typed value.
		/// </summary>
        public TypedValue Value;

		/// <summary>
		/// This item's subscription references.
		/// </summary>
		/// <remarks>
		/// Includes the batch, item subscriptions.
		/// </remarks>
		
		public List<LiveDataItemSubscription> Subscriptions = new List<LiveDataItemSubscription>();

		/// <summary>
		/// Base class constructor.
		/// </summary>

        public LiveDataItemBase() {
        }

		/// <summary>
		/// This should be called by the derived class to do base initialization.
		/// </summary>
		
        public virtual void Initialize(string itemReadPath, TypeCode itemTypeCode) {
            ItemTypeCode = itemTypeCode;
        }

		/// <summary>
		/// Add a <c>[Batch,Item]</c> reference.
		/// </summary>

		public virtual void AddSubscription(Guid batchId, Guid itemId) {
            TraceUtil.Verbose("AddSubscription: adding batch {0}, item {1}",
               new object[] { batchId, itemId});
			lock (Subscriptions) {
			if (IsSubscriptionExists (batchId, itemId)) {
			   TraceUtil.Error("AddSubscription: cannot add duplicate to batch {0}, item {1}",
			               new object[] { batchId,itemId });
				throw new ArgumentException (
				    string.Format("AddSubscription: cannot add duplicate to batch {0}, item {1}",
				                   batchId, itemId));				
			}
            // interlock lists in case two batches request the same item
            lock (Subscriptions) {
                Subscriptions.Add(new LiveDataItemSubscription (batchId, itemId));
            }
			}
            TraceUtil.Verbose("AddSubscription: batch {0}, item {1} added",
                              new object[] { batchId, itemId });
		}		
			
		/// <summary>
		/// Test for existence of given <c>[Batch,Item]</c> reference.
		/// </summary>
		
		public bool IsSubscriptionExists(Guid batchId, Guid itemId) {
            TraceUtil.Verbose("IsSubscriptionExists: batch {0}, item {1}",
                                   new object[] { batchId, itemId });

            // interlock lists in case two batches request the same item
            lock (Subscriptions)
            {
                foreach (LiveDataItemSubscription s in Subscriptions)
				    if (s.BatchId == batchId && s.ItemId == itemId) {
                        TraceUtil.Verbose("IsSubscriptionExists: batch {0}, item {1} exists",
                              					    new object[] { batchId, itemId});
						return true;
				    }
			}
                TraceUtil.Verbose("IsSubscriptionExists: batch {0}, item {1} does not exist",
                               					new object[] { batchId,itemId });
			return false;
		}

		/// <summary>
		/// Remove given <c>[Batch,Item]</c> reference.
		/// </summary>
		
		public bool RemoveSubscription(Guid batchId, Guid itemId) {
            // interlock lists in case two batches request the same item
			int n;
            lock (Subscriptions)
            {
				Predicate<LiveDataItemSubscription> match = (s) => s.BatchId == batchId && s.ItemId == itemId;
				n = Subscriptions.RemoveAll(match);
			}
			if (n > 0) {
		        TraceUtil.Verbose("RemoveSubscription: batch {0}, item {1} removed",
		                              new object[] { batchId, itemId});
		        return true;
		    }
			return false;
		}
	}
}
