using System;
using System.Configuration;
using MisaLio.Common;
using MisaLio.Common.Dto.LiveData;

namespace MisaLio.Server.DataSource { 

	/// <summary>
	/// This interface will need to be supported by any live data source.
	/// </summary>
	/// <remarks>
	/// Presumably it would use a synchronous read to initialize its data.
	/// </remarks>

    
    public interface ILiveDataSource {


		/// <summary>
		/// Standard event handler, with ItemChangedEventArgs.
		/// </summary>
		
		event ItemChangedHandler ItemChanged;

		
		/// <summary>
		/// Interface representing an open liveDataSource.
		/// </summary>
		/// IN:	configurationElement: the DataSourceConfigurationElementBase (to set up plugin host for the datasource)
		///     configurationSection: the DataSourceConfigurationSection (the actual datasource library being hosted) 		

        void Open(ConfigurationElement configurationElement, IDataSourceConfigurationSection configurationSection);

  		/// <summary>
		/// Interface representing the closure of this liveDataSource.
		/// </summary>

		void Close();


		/// <summary>
		/// Interface to subscribe to an item.
		/// </summary>
		///
		/// <remarks>
		/// IN: batchId: non-empty guid of batch client for the subscription response
		///     itemId: non-empty guid of the item to subscribe
		///     itemPath: any valid data path to connect to a valid datasource
		///     itemTypeCode: TypeCode of item to subscribe
		///
		///OUT: this return value:  effectively a flag signifying whether or not a pending change to state is needed by the caller:
		///    		                    true:   pending changes exist
		///    									         false:  no changes are pending
		/// </remarks>
		
        bool Subscribe(Guid batchId, Guid itemId, string itemPath, TypeCode itemTypeCode);

		/// <summary>
		/// Interface to indicate that a particular batch,item is no longer wanted.
		/// </summary>
		
        void Unsubscribe(Guid batchId, Guid itemId, string itemPath);

		/// <summary>
		/// Get an item value synchronously (one time read).
		/// </summary>

		SyncReadResponseItem Read(string itemPath, TypeCode itemTypeCode);

		/// <summary>
		/// Write a value to given item.
		/// </summary>

		SyncWriteResponseItem Write(string itemPath, TypedValue value);
        

		/// <summary>
		/// Total number of subscribed items.
		/// </summary>

        int TotalSubscriptionItems { get; }
    }
}
