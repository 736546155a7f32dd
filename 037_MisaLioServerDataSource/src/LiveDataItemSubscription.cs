using System;
namespace MisaLio.Server.DataSource { 

	/// <summary>
	/// Represents every subscription to the live data item.
	/// </summary>
	/// <remarks>
	/// Item ids are only unique for the batch.  This class represents 
	/// a single "batch:item" subscription.  
	/// </remarks>
	
	public class LiveDataItemSubscription {
	
		public Guid BatchId;
		public Guid ItemId;

		public LiveDataItemSubscription(Guid batchId, Guid itemId) {
			BatchId = batchId;
			ItemId = itemId;
		}

	}
	
}
