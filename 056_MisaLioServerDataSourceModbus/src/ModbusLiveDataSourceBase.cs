/*
 * Turns item subscriptions and one-off reads and writes into one shared pool of Modbus requests. A
 * master thread drains that pool through GetNextPendingRequest and answers it through
 * ProcessResponse. Subscribe and Unsubscribe change the item map and signal _mapChanged; the next
 * poll then regroups the subscribed addresses into block read requests in _updateRequests. Read
 * and Write queue a request in their own list and poll until ProcessResponse attaches a response,
 * the configured timeout passes or the source closes. Replies to polling reads update the mapped
 * items, with a percentage deadband for floating-point items, and each changed item raises
 * ItemChanged once per subscription. Every request list and every request also serves as a lock
 * object, and events are raised only after those locks have been released.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Configuration;
using System.Text;
using System.Linq;

using MisaLio.Server.Diagnostics;
using MisaLio.Common;
using MisaLio.Common.Dto.LiveData;

namespace MisaLio.Server.DataSource.Modbus
{
    /// <summary>
    /// Provides the base class for Modbus live data sources
    /// </summary>
    public abstract class ModbusLiveDataSourceBase : ILiveDataSource
    {
        /// <summary>
        /// Caps how many one-off requests can wait at once. Read and Write check the count under
        /// the list lock and return an error item rather than queue request number 4097.
        /// </summary>
        private const int MaxReadRequests = 4096;
        private const int MaxWriteRequests = 4096;

        /// <summary>
        /// Provides the item subscription map for subscribed items
        /// </summary>
        protected SubscriptionItemMap _map = new SubscriptionItemMap();

        /// <summary>
        /// Provides the configuration element contains live data source configuration settings
        /// </summary>
        protected ModbusLiveDataConfigurationElementBase _configurationElement;

        /// <summary>
        /// Provides the collection of update requests
        /// </summary>
        protected RevolvingList<ReadRequest> _updateRequests = new RevolvingList<ReadRequest>();

        /// <summary>
        /// Provides a list of outstanding synchronous read requests
        /// </summary>
        protected List<RequestBase> _readRequests = new List<RequestBase>();

        /// <summary>
        /// Provides a list of outstanding synchronous write requests
        /// </summary>
        protected List<RequestBase> _writeRequests = new List<RequestBase>();

        private StringBuilder _uninitOutput = new StringBuilder(64);

        /// <summary>
        /// Subscribe signals this only when it creates a new register item; Unsubscribe signals it
        /// every time. GetNextPendingRequest tests it with WaitOne(0), which never blocks and, on
        /// an auto-reset event, also clears the signal. Any number of changes between two polls
        /// therefore lead to a single rebuild of the update requests.
        /// </summary>
        private AutoResetEvent _mapChanged = new AutoResetEvent(false);

        //--------------------------------------------------------------------------
        //
        // Protected Methods
        //
        //--------------------------------------------------------------------------

        /// <summary>
        /// Creates a new read request
        /// </summary>
        /// <param name="registerType">Modbus register type</param>
        /// <param name="address">Modbus register address</param>
        /// <param name="typeCode">Live data item type code</param>
        /// <returns>New ReadRequest instance</returns>
        protected abstract ReadRequest CreateReadRequest(ModbusRegisterTypes registerType, UInt16 address, TypeCode typeCode);

        /// <summary>
        /// Creates a new write request
        /// </summary>
        /// <param name="registerType">Modbus register type</param>
        /// <param name="address">Modbus register address</param>
        /// <param name="value">Live data value</param>
        /// <returns>New WriteRequest instance</returns>
        protected abstract WriteRequest CreateWriteRequest(ModbusRegisterTypes registerType, UInt16 address, TypedValue value);

        //--------------------------------------------------------------------------
        //
        // Private Methods
        //
        //--------------------------------------------------------------------------

        /// <summary>
        /// Provides a flag indicating if the instance contains unanswered requests
        /// </summary>
        public bool HasUnansweredRequests
        {
            // Set true only when synchronous mode makes GetNextPendingRequest return null because
            // a sent request is still unanswered. Any call that gets past that check sets it false
            // again, so the flag reflects the most recent poll only.
            get
            {
                return _hasUnansweredRequests;
            }
        }

        /// <summary>
        /// Provides the IsOpen flag
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return _isOpen;
            }
            set
            {
                _isOpen = value;
            }
        }

        bool _isOpen = false;

        /// <summary>
        /// Provides the Unit ID
        /// </summary>
        public byte UnitId
        {
            get
            {
                // Read from the configuration element, so this is only usable after Open has
                // stored that element.
                return (byte)_configurationElement.UnitId;
            }
        }

        /// <summary>
        /// Provides the internal open implementation
        /// </summary>
        protected virtual void InternalOpen()
        {
            // Open calls this after it has stored the configuration element.
            _isOpen = true;
        }

        /// <summary>
        /// Provides the internal close implementation
        /// </summary>
        protected virtual void InternalClose()
        {
            // Clearing the flag also ends every WaitForRequestCompletion loop. That loop then
            // returns true, possibly with a null Response, so Read and Write check for a missing
            // response after a successful wait.
            _isOpen = false;
        }

        /// <summary>
        /// Written only by GetNextPendingRequest and read only through HasUnansweredRequests.
        /// </summary>
        bool _hasUnansweredRequests;

        /// <summary>
        /// Gets the next pending Modbus request to service
        /// </summary>
        /// <returns></returns>
        public RequestBase GetNextPendingRequest()
        {
            RequestBase request = null;

            // when synchronous requests are configured, wait until every sent request has been answered
            if (_configurationElement.UseAsyncRequests == false)
            {
                // Three checks: a sent write with no response, a sent one-off read with no
                // response, or a polling read still inside its failure timeout. One-off requests
                // have no timeout here; they leave their list only when Read or Write removes them
                // after its own wait. A lost reply to one of them therefore holds back all other
                // traffic for at most ReadFailureTimeout or WriteFailureTimeout.
                if (AreWritesPending(_writeRequests) || AreWritesPending(_readRequests) || AreReadUpdatesPending(_updateRequests))
                {
                    // lock wait handled by calling thread and quit immediately
                    TraceUtil.Verbose("Sync write requests outstanding, returning");

                    _hasUnansweredRequests = true;

                    return null;
                }
                else
                {
                    TraceUtil.Verbose("No sync write requests outstanding");
                }
            }

            // reset hasUnansweredRequests flag
            _hasUnansweredRequests = false;

            // 1. Pending write requests
            request = PopPendingRequests(_writeRequests);

            if (request != null)
            {
                return request;
            }

            // 2. Pending synchronous read requests
            request = PopPendingRequests(_readRequests);

            if (request != null)
            {
                return request;
            }

            // rebuild the update requests when the subscriptions have changed
            lock (_updateRequests)
            {
                // The rebuild runs under the _updateRequests lock, so no pop can see a
                // half-replaced list. InitializeUpdateRequests takes the same lock again, which
                // Monitor allows on the same thread, and nests the _map lock inside it.
                if (_mapChanged.WaitOne(0))
                {
                    InitializeUpdateRequests();
                }
            }

            // 3. Pending asynchronous read requests
            request = PopPendingRequests(_updateRequests);

            if (request != null)
            {
                return request;
            }

            // 4. Nothing left to do, return null
            return null;
        }


        /// <summary>
        /// Gets a flag indicating if there are pending write requests
        /// </summary>
        /// <param name="requests">Requests</param>
        /// <returns>Pending flag</returns>
        private bool AreWritesPending(IEnumerable<RequestBase> requests)
        {
            // Locks the list and then each request, the same order both pop methods use. A request
            // counts as pending once it has a Sent time but no Response, however long ago it was
            // sent. The method serves both the write list and the one-off read list.
            lock (requests)
            {
                foreach (RequestBase request in requests)
                {
                    lock (request)
                    {
                        if (request.Sent != DateTime.MinValue && request.Response == null)
                        {
                            // check if we've "timed out" waiting for a response, failureTimeout handled by calling thread, not us
                            return true;
                        }
                    }
                }


            }

            // An empty list, or one whose requests are all unsent or answered, returns false.
            return false;
        }

        /// <summary>
        /// Flags an update requests if the request's response has not been processed.
        /// </summary>
        /// <param name="updates">Update requests</param>
        /// <returns>True if one or more read requests are pending response processing</returns>
        private bool AreReadUpdatesPending(RevolvingList<ReadRequest> updates)
        {
            // freeze "now" until we hit an event that takes a long time (because we care about the 
            // bulk of requests in this iteration, which have faster response times than only a few
            // requests that have slow response times.)
            DateTime timestamp = DateTime.UtcNow;

            // Unlike the one-off check, an unanswered polling read blocks only while it is no
            // older than UpdateFailureTimeout. Example: with a timeout of 1000 ms, a request sent
            // 1200 ms ago with no response no longer counts, and PopPendingRequests then decides
            // whether to resend it.
            lock (updates)
            {
                // Takes exactly Length entries through Next, the same accessor the polling pop
                // uses.
                for (int i = 0; i < updates.Length; i++)
                {
                    var request = updates.Next;

                    lock (request)
                    {
                        if (request.Sent != DateTime.MinValue && request.Response == null)
                        {
                            // read request that has been sent, but for which no response has been received...
                            long elapsedMS = (long)timestamp.Subtract(request.Sent).TotalMilliseconds;

                            // check if the request is under the configured failure timeout
                            if (elapsedMS <= _configurationElement.UpdateFailureTimeout)
                            {
                                return true;
                            }

                        }
                    }
                }
            }

            // Unsent requests, answered requests and unanswered requests past the timeout all
            // count as not pending.
            return false;
        }


        /// <summary>
        /// Gets the next available pending request
        /// </summary>
        /// <param name="requests">Requests</param>
        /// <returns>Pending request</returns>
        private RequestBase PopPendingRequests(IEnumerable<RequestBase> requests)
        {
            // freeze "now" until we hit an event that takes a long time (because we care about the 
            // bulk of requests in this iteration, which have faster response times than only a few
            // requests that have slow response times.)
            DateTime timestamp = DateTime.UtcNow;

            // Hands out only requests that were never sent, meaning Sent is still
            // DateTime.MinValue. Because Sent is stamped under the request lock, each one-off
            // request is returned once. A request that never gets a reply is not sent again from
            // here.
            lock (requests)
            {
                foreach (RequestBase request in requests)
                {
                    lock (request)
                    {
                        if (request.Sent == DateTime.MinValue)
                        {
                            request.Sent = timestamp;

                            request.Response = null;

                            return request;
                        }
                    }
                }
            }
            // Null when every queued request has already been sent, or when the list is empty.
            return null;
        }


        /// <summary>
        /// The polling version of the pop. Besides unsent requests, it resends requests that are
        /// due under the update rate or that have passed the failure timeout.
        /// </summary>
        private ReadRequest PopPendingRequests(RevolvingList<ReadRequest> updates)
        {
            // freeze "now" until we hit an event that takes a long time (because we care about the 
            // bulk of requests in this iteration, which have faster response times than only a few
            // requests that have slow response times.)
            DateTime timestamp = DateTime.UtcNow;

            // One pass over Length entries from Next returns the first request that is due under
            // the three rules below. A request whose response exists but is not yet processed
            // matches none of them and is skipped until ProcessReadUpdateResponse marks it.
            lock (updates)
            {
                // find requests that have not been sent
                for (int i = 0; i < updates.Length; i++)
                {
                    var request = updates.Next;


                    lock (request)
                    {
                        // pop requests that have not been sent
                        if (request.Sent == DateTime.MinValue)
                        {
                            // Stamping Sent and clearing Response is what marks the request as in
                            // flight, both for AreReadUpdatesPending and for later passes of this
                            // method.
                            request.Sent = timestamp;
                            request.Response = null;

                            return request;
                        }

                        // pop "unanswered" requests for items that haven't been sent in our configured failure timeout
                        if (request.Response == null)
                        {
                            long elapsedMS = (long)timestamp.Subtract(request.Sent).TotalMilliseconds;

                            // Example with UpdateFailureTimeout 1000 and UpdateRate 5000: an
                            // unanswered request sent 800 ms ago is skipped, at 2000 ms it is
                            // logged and skipped, and at 6000 ms it is resent. With UpdateRate
                            // 500, the same request is resent on the first pass after 1000 ms.
                            if (elapsedMS > _configurationElement.UpdateFailureTimeout)
                            {

                                // update rate shouldn't be longer than failure timeout for obvious reasons
                                if (elapsedMS > _configurationElement.UpdateRate)
                                {
                                    TraceUtil.Warning("Request for function code ({0}) timed out requesting in {1} ms. Resending.", request.FunctionCode, elapsedMS);

                                    request.Sent = timestamp;

                                    request.Response = null;

                                    return request;
                                }
                                // Past the failure timeout but still within the update rate, the
                                // request is logged on every pass until the update rate has also
                                // passed.
                                TraceUtil.Warning("Request for function code ({0}) timed out requesting in {1} ms. Check update failure timeout.", request.FunctionCode, elapsedMS);
                                // timed out, but not enough time elapsed to cause an update request re-send


                            }

                            // response hasn't timed out yet, continue
                            continue;
                        }

                        // pop "processed" requests that have exceeded the configured update rate (only update rate, not failure timeout)
                        if (request.Response.IsProcessed == true)
                        {
                            long elapsedMS = (long)timestamp.Subtract(request.Sent).TotalMilliseconds;

                            // The update period is counted from the time the request was last
                            // sent, not from when its answer arrived. Example: with UpdateRate
                            // 1000, a request sent at t and answered at t+300 is due again on the
                            // first pass after t+1000.
                            if (elapsedMS > _configurationElement.UpdateRate)
                            {
                                request.Sent = timestamp;

                                request.Response = null;

                                return request;
                            }

                            // response hasn't timed out yet, continue
                            continue;
                        }
                    }
                }
            }

            // Null when no entry is due, which includes an empty list.
            return null;
        }


        /// <summary>
        /// Rebuilds the polling reads from the subscribed items. It copies each register type's
        /// addresses into a SortedList so they come out in ascending order, then merges runs of
        /// consecutive addresses into single requests.
        /// </summary>
        private void InitializeUpdateRequests()
        {
            TraceUtil.Verbose("Asynchronous requests being initalized");

            // consolidate similarly sequenced items (i.e. consecutive register addresses)
            Dictionary<ModbusRegisterTypes, SortedList<uint, ModbusLiveDataItem>> dict = new Dictionary<ModbusRegisterTypes, SortedList<uint, ModbusLiveDataItem>>();

            // Only the copy is made under the _map lock. The grouping below works on the copy,
            // which holds references to the same item objects.
            lock (_map)
            {
                if (_map.Count == 0)
                {
                    TraceUtil.Verbose("No items subscribed. Update request list will be cleared.");

                    // With no subscriptions the polling list is emptied, so nothing is polled
                    // until a new subscription arrives.
                    _updateRequests.Clear();

                    return;
                }

                foreach (ModbusRegisterTypes type in _map.Keys)
                {
                    Dictionary<UInt16, ModbusLiveDataItem> registers = _map[type];

                    if (registers != null)
                    {
                        foreach (UInt16 address in registers.Keys)
                        {
                            if (!dict.ContainsKey(type))
                            {
                                dict.Add(type, new SortedList<uint, ModbusLiveDataItem>());
                            }

                            SortedList<uint, ModbusLiveDataItem> registerTypeList = dict[type];

                            // SortedList.Add throws on a duplicate key, but each type's addresses
                            // come from one dictionary, whose keys are unique.
                            registerTypeList.Add(address, registers[address]);
                        }
                    }
                }
            }



            List<ReadRequest> requests = new List<MisaLio.Server.DataSource.Modbus.ReadRequest>();

            foreach (ModbusRegisterTypes type in dict.Keys)
            {
                ReadRequest request = null;

                SortedList<uint, ModbusLiveDataItem> itemList = dict[type];

                // The 31 is replaced before it is used. Request is null for each type's first
                // item, so the limit is set from that item before any merge test reads it.
                int maxRegistersForType = 31;

                // Example with Int16 items at 10, 11, 12 and 20 and a limit of 127: if the request
                // created at 10 reports ItemCount 1, then 11 and 12 extend it to 3, and 20 starts
                // a second request.
                foreach (ModbusLiveDataItem item in itemList.Values)
                {
                    if (request == null)
                    {
                        request = CreateReadRequest(type, item.Address, item.ItemTypeCode);

                        requests.Add(request);

                        maxRegistersForType = GetMaxStaticRegistersReadInSingleRequest(type, item.ItemTypeCode);

                    }
                    else if (
                        item.ItemTypeCode == request.TypeCode
                        && item.Address == request.Address + request.ItemCount
                        && request.ItemCount < maxRegistersForType
                    )
                    {
                        // An item joins a run only when its type code matches, its address is
                        // exactly Address + ItemCount, and ItemCount is below the limit. A
                        // one-address gap, a different type code or a full run starts a new
                        // request, whose limit is recomputed from that request's first item. Only
                        // ItemCount grows; the start address and type code stay those of the first
                        // item.
                        request.ItemCount += 1;


                    }
                    else
                    {
                        request = CreateReadRequest(type, item.Address, item.ItemTypeCode);

                        requests.Add(request);

                        maxRegistersForType = GetMaxStaticRegistersReadInSingleRequest(type, item.ItemTypeCode);

                    }
                }
            }

            // Update the update request list
            lock (_updateRequests)
            {

                // The new set is handed over under the lock the pops take, so a pop works on
                // either the old set or the new one.
                _updateRequests.Populate(requests);

            }

            TraceUtil.Verbose("Asynchronous requests initialized. Number of requests: " + requests.Count);
        }

        /// <summary>
        /// Returns the maximum number of items read in a single request for the specified combination of register and type
        /// </summary>
        /// <param name="registerType"></param>
        /// <param name="typeCode"></param>
        /// <returns></returns>
        private int GetMaxStaticRegistersReadInSingleRequest(ModbusRegisterTypes registerType, TypeCode typeCode)
        {
            // The limit is the smaller of MaxRegistersPerRequest and a fixed ceiling picked by
            // register type and item type. On the four analog types the ceiling is 31 for Int64,
            // UInt64 and Double, 63 for Int32, UInt32 and Single, and 127 for other types; every
            // other register type gets 2040. Example: MaxRegistersPerRequest 100 gives 63 for an
            // Int32 holding register, 100 for an Int16 input register and 100 for any other
            // register type.
            switch (registerType)
            {
                case ModbusRegisterTypes.AnalogInputRegister16:
                case ModbusRegisterTypes.AnalogOutputHoldingRegister16:
                case ModbusRegisterTypes.AnalogOutputHoldingRegister32:
                case ModbusRegisterTypes.AnalogInputRegister32:
                    if (typeCode == TypeCode.Int64 || typeCode == TypeCode.UInt64 || typeCode == TypeCode.Double)
                    {
                        return Math.Min(_configurationElement.MaxRegistersPerRequest, 31);
                    }
                    else if (typeCode == TypeCode.Int32)
                    {
                        return Math.Min(_configurationElement.MaxRegistersPerRequest, 63);
                    }
                    else if (typeCode == TypeCode.UInt32)
                    {
                        return Math.Min(_configurationElement.MaxRegistersPerRequest, 63);
                    }
                    else if (typeCode == TypeCode.Single)
                    {
                        return Math.Min(_configurationElement.MaxRegistersPerRequest, 63);
                    }
                    else
                    {
                        // all other data types
                        return Math.Min(_configurationElement.MaxRegistersPerRequest, 127);
                    }
                default:
                    return Math.Min(_configurationElement.MaxRegistersPerRequest, 2040);
            }
        }
        /// <summary>
        /// Opens the live data source
        /// </summary>
        /// <param name="configurationSection">Configuration section</param>
        /// <param name="configurationElement">Configuration element</param>
        public void Open(ConfigurationElement configurationElement, IDataSourceConfigurationSection configurationSection)
        {
            // Stored before InternalOpen runs, because every other member reads its settings from
            // this element.
            _configurationElement = configurationElement as ModbusLiveDataConfigurationElementBase;

            InternalOpen();
        }

        /// <summary>
        /// Closes the live data source
        /// </summary>
        public void Close()
        {
            InternalClose();
        }

        /// <summary>
        /// Subscribes to live data with specified path {register}.{address}. e.g. 4.12345
        /// </summary>
        /// <param name="batchId"></param>
        /// <param name="itemId"></param>
        /// <param name="itemPath"></param>
        /// <param name="itemTypeCode"></param>
        public bool Subscribe(Guid batchId, Guid itemId, string itemPath, TypeCode itemTypeCode)
        {

            TraceUtil.Verbose("Modbus: {0} subscribe request for BatchId = {1}, ItemId = {2}, itempath = {3}", _configurationElement.Name, batchId, itemId, itemPath);




            ModbusRegisterTypes registerType;

            UInt16 address;


            try
            {
                // Parse errors arrive as ModbusConversionException. They are logged and the
                // subscription is refused with false, the only false return of this method.
                ModbusPathParser.ParsePath(itemPath, out registerType, out address);
            }
            catch (ModbusConversionException ex)
            {
                TraceUtil.Error(ex.Message);

                return false;
            }

            ModbusLiveDataItem dataItem;


            // AddItemSubscription returns true only when it created a new item for this register
            // type and address. A further subscription to a register already in the map needs no
            // regrouping, so only the new-item branch signals _mapChanged.
            if (_map.AddItemSubscription(batchId, itemId, registerType, address, itemPath, itemTypeCode, out dataItem))
            {
                // item subscribe didn't exist. New instance
                _mapChanged.Set();

                TraceUtil.Verbose("Modbus: [{0}] subscribe created NEW item for BatchId = {1}, ItemId = {2}, itempath = {3}", _configurationElement.Name, batchId, itemId, itemPath);


                // A new item has no value yet, so its first event carries this status until the
                // first polling reply arrives.
                dataItem.ItemStatusCode = MisaLio.Common.ItemStatusCode.CommunicationErrorNoLastKnownValue;

                SendItemChangedEvent(batchId, itemId, dataItem);
            }
            else
            {
                // item subscribe already exists
                TraceUtil.Verbose("Modbus: [{0}] subscribe existing item for BatchId = {1}, ItemId = {2}, itempath = {3}", _configurationElement.Name, batchId, itemId, itemPath);

                // An existing item's current value and status are sent at once, so a later
                // subscriber does not have to wait for the next change.
                if (dataItem != null)
                    SendItemChangedEvent(batchId, itemId, dataItem);
                else
                    TraceUtil.Warning("Modbus: [{0}] subscribe  WARNING: Unable to create or locate exising item for BatchId = {1}, ItemId = {2}, itempath = {3}", _configurationElement.Name, batchId, itemId, itemPath);

            }


            TraceUtil.Verbose("Modbus: {0} service exiting for BatchId = {1}, ItemId = {2}, itempath = {3}", _configurationElement.Name, batchId, itemId, itemPath);

            // True is returned even when no item could be created or found.
            return true;
        }

        /// <summary>
        /// Unsubscribe from data
        /// </summary>
        /// <param name="batchId"></param>
        /// <param name="itemId"></param>
        /// <param name="itemPath"></param>
        public void Unsubscribe(Guid batchId, Guid itemId, string itemPath)
        {
            TraceUtil.Verbose("Modbus: Unsubscribe request for BatchId = {0}, ItemId = {1}", batchId, itemId);

            bool parseSuccess = false;
            // These start values are replaced by the parse, and RemoveItemSubscription receives
            // them only when parseSuccess is true.
            ModbusRegisterTypes registerType = (ModbusRegisterTypes)255;
            UInt16 address = 0;

            // A null or empty path, or one that fails to parse, falls back to removal by batch id
            // and item id alone.
            if (!string.IsNullOrEmpty(itemPath))
            {
                try
                {
                    ModbusPathParser.ParsePath(itemPath, out registerType, out address);
                    parseSuccess = true;
                }
                catch (ModbusConversionException ex)
                {
                    TraceUtil.Error(ex.Message);
                }

            }

            lock (_map)
            {
                if (parseSuccess)
                    _map.RemoveItemSubscription(batchId, itemId, registerType, address);
                else
                {
                    _map.RemoveItemSubscription(batchId, itemId);
                }
            }

            // Signalled whether or not anything was removed, so each unsubscribe causes a rebuild
            // at the next poll.
            _mapChanged.Set();

            TraceUtil.Verbose("Modbus unsubscription completed for BatchId = {0}, ItemId = {1}", batchId, itemId);
        }

        /// <summary>
        /// Closes the live data source
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Subscript to live data changed event
        /// </summary>
        public event ItemChangedHandler ItemChanged;

        /// <summary>
        /// Total subscription items attached to live data source
        /// </summary>
        public int TotalSubscriptionItems
        {
            get
            {
                return _map.Values.Sum(registers => registers.Count);
            }
        }

        /// <summary>
        /// Send item changed event
        /// </summary>        
        private void SendItemChangedEvent(Guid batchId, Guid itemId, ModbusLiveDataItem dataItem)
        {
            ItemChangedEventArgs args;

            // Value, status and description are copied under the item lock so they all come from
            // one update. The event is raised after the lock is released.
            lock (dataItem)
            {
                args = new ItemChangedEventArgs();

                args.ItemId = itemId;

                args.BatchId = batchId;

                args.DataSourceName = _configurationElement.Name;

                args.Timestamp = DateTime.UtcNow;

                args.Value = dataItem.Value;

                args.ItemStatus = dataItem.ItemStatusCode;

                // Provide description when bad quality (e.g. "123" device errors)
                args.DataSourceErrorDescription = args.ItemStatus == MisaLio.Common.ItemStatusCode.DataSourceError ? dataItem.DataSourceErrorDescription : null;
            }
            // Used for the immediate event on Subscribe. Unlike the per-subscription events in
            // ProcessReadUpdateResponse, it sets no ItemPath.
            ItemChanged(this, args);
        }

        /// <summary>
        /// Synchronously read a single item from the data source
        /// </summary>
        /// <param name="itemPath"></param>
        /// <param name="itemTypeCode"></param>
        public SyncReadResponseItem Read(string itemPath, TypeCode itemTypeCode)
        {
            ModbusRegisterTypes registerType;
            UInt16 address;

            try
            {
                ModbusPathParser.ParsePath(itemPath, out registerType, out address);

            }
            catch (ModbusConversionException ex)
            {
                // Parse failures and queue-limit failures return a SyncReadResponseItem with only
                // ErrorDescription set, rather than throwing.
                string error = string.Format("Error reading [{1}] with data source '{0}'. {2}", _configurationElement.Name, itemPath, ex.Message);

                SyncReadResponseItem response = new SyncReadResponseItem();

                response.ErrorDescription = error;

                TraceUtil.Error(error);

                return response;
            }


            ReadRequest request = CreateReadRequest(registerType, address, itemTypeCode);

            lock (_readRequests)
            {
                if (_readRequests.Count >= MaxReadRequests)
                {
                    string error = string.Format("Error reading [{0}]. {1} read requests are already pending.", itemPath, MaxReadRequests);

                    SyncReadResponseItem response2 = new SyncReadResponseItem();

                    response2.ErrorDescription = error;

                    TraceUtil.Error(error);

                    return response2;
                }

                // Once in _readRequests, the request is handed to the master by
                // GetNextPendingRequest, after any write requests and before any polling read.
                _readRequests.Add(request);
            }

            // Blocks this caller for up to ReadFailureTimeout milliseconds, or until the source
            // closes.
            bool success = WaitForRequestCompletion(request, _configurationElement.ReadFailureTimeout);

            lock (_readRequests)
            {
                // Removed on every path, answered or not. This also ends the request's hold on
                // synchronous mode in GetNextPendingRequest.
                _readRequests.Remove(request);
            }

            if (success)
            {
                // A true wait result can still come with no Response, because the wait also ends
                // when the source closes.
                if (request.Response != null)
                {
                    ReadResponse response = (ReadResponse)request.Response;

                    if (response.ResponseValues != null && response.ResponseValues.Length > 0)
                    {
                        // Only the first value is returned.
                        return new SyncReadResponseItem()
                        {
                            Value = response.ResponseValues[0]
                        };
                    }
                    else
                    {
                        // A reply with null or zero values is reported as empty.
                        string error = string.Format("Error reading [{0}]. Empty response.", itemPath);

                        var msg1 = new SyncReadResponseItem();

                        msg1.ErrorDescription = error;

                        TraceUtil.Error(error);

                        return msg1;
                    }
                }
                else
                {
                    string error = string.Format("Error reading [{0}]. No response.", itemPath);

                    SyncReadResponseItem msg2 = new SyncReadResponseItem();

                    msg2.ErrorDescription = error;

                    TraceUtil.Error(error);

                    return msg2;
                }
            }
            else
            {
                string error = string.Format("Timed out reading [{0}]. Last known failure timeout {1} ms.", itemPath, _configurationElement.ReadFailureTimeout);

                SyncReadResponseItem msg = new SyncReadResponseItem();

                msg.ErrorDescription = error;

                TraceUtil.Error(error);

                return msg;
            }
        }

        /// <summary>
        /// Write a single item value
        /// </summary>
        /// <returns></returns>
        public SyncWriteResponseItem Write(string itemPath, TypedValue value)
        {

            ModbusRegisterTypes registerType;

            UInt16 address;

            try
            {
                ModbusPathParser.ParsePath(itemPath, out registerType, out address);

            }
            catch (ModbusConversionException ex)
            {
                string error = string.Format("Error writing [{1}] with data source '{0}'. {2}", _configurationElement.Name, itemPath, ex.Message);

                SyncWriteResponseItem response = new SyncWriteResponseItem();

                response.ErrorDescription = error;

                TraceUtil.Error(error);

                return response;
            }

            // Write requests are popped ahead of every read in GetNextPendingRequest.
            WriteRequest request = CreateWriteRequest(registerType, address, value);

            lock (_writeRequests)
            {
                if (_writeRequests.Count >= MaxWriteRequests)
                {
                    string error = string.Format("Error writing [{0}]. {1} write requests are already pending.", itemPath, MaxWriteRequests);

                    SyncWriteResponseItem response2 = new SyncWriteResponseItem();

                    response2.ErrorDescription = error;

                    TraceUtil.Error(error);

                    return response2;
                }

                _writeRequests.Add(request);
            }

            // Blocks this caller for up to WriteFailureTimeout milliseconds, or until the source
            // closes.
            bool success = WaitForRequestCompletion(request, _configurationElement.WriteFailureTimeout);

            lock (_writeRequests)
            {
                // Removed on every path, as in Read, so an unanswered write stops holding back
                // synchronous mode once this wait ends.
                _writeRequests.Remove(request);
            }

            if (success)
            {
                if (request.Response != null)
                {
                    WriteResponse response = (WriteResponse)request.Response;

                    // A reply counts as failed when its function code is one of the exception
                    // codes or when it carries a non-zero exception code. Otherwise an item
                    // without ErrorDescription reports success.
                    if (IsExceptionModbusFunctionCode(response.FunctionCode) || response.ExceptionCode != 0)
                    {
                        string error = string.Format("Error writing [{0}]. Function code {1}, exception code {2}.", itemPath, response.FunctionCode, response.ExceptionCode);

                        var msg1 = new SyncWriteResponseItem();

                        msg1.ErrorDescription = error;

                        TraceUtil.Error(error);

                        return msg1;
                    }
                    else
                    {
                        return new SyncWriteResponseItem();
                    }
                }
                else
                {
                    string error = string.Format("Error writing [{0}]. No response.", itemPath);

                    SyncWriteResponseItem msg2 = new SyncWriteResponseItem();

                    msg2.ErrorDescription = error;

                    TraceUtil.Error(error);

                    return msg2;
                }
            }
            else
            {
                string error = string.Format("Timed out writing [{0}]. Last known failure timeout {1} ms.", itemPath, _configurationElement.WriteFailureTimeout);

                SyncWriteResponseItem msg = new SyncWriteResponseItem();

                msg.ErrorDescription = error;

                TraceUtil.Error(error);

                return msg;
            }
        }

        /// <summary>
        /// Waits for a request to complete within the specified time period
        /// </summary>
        /// <param name="request"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        private bool WaitForRequestCompletion(RequestBase request, Int32 timeout)
        {
            // Queue Request for Master to send
            // we need a response back from the master
            // Master will get the response and return
            DateTime startTime = DateTime.UtcNow;



            // wait for completion or timeout, whichever comes first
            while (request.Response == null && _isOpen == true)
            {
                DateTime currentTime = DateTime.UtcNow;

                // Polls every 10 ms instead of waiting on a signal; with a timeout of 2000, about
                // 200 checks run before false is returned. A timeout of 0 returns false at the
                // first check if no response is there yet. A response that arrives after the
                // timeout is not seen by this caller.
                if (currentTime - startTime >= new TimeSpan(0, 0, 0, 0, timeout))
                {
                    return false;
                }

                Thread.Sleep(10);
                
            }

            // Reached when Response has been set, or when _isOpen has become false.
            return true;
        }

        /// <summary>
        /// Returns the ModbusFunctionCodes value for the byte
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static ModbusFunctionCodes ByteToModbusFunctionCode(byte b)
        {
            try
            {
                // The byte is taken as the enum's numeric value. The Is...ModbusFunctionCode
                // checks then decide whether the source handles that code.
                return (ModbusFunctionCodes)b;
            }
            catch (Exception)
            {
                TraceUtil.Error("Unknown Modbus function code {0}", b);

                return ModbusFunctionCodes.Unknown;
            }

        }

        /// <summary>
        /// Returns a flag indicating if the function code is a read
        /// </summary>
        /// <param name="functionCode"></param>
        /// <returns></returns>
        protected bool IsReadModbusFunctionCode(ModbusFunctionCodes functionCode)
        {
            // Both the normal and the exception form of each read code count as reads, so an
            // exception reply still becomes a ReadResponse on its request.
            switch (functionCode)
            {
                case ModbusFunctionCodes.ReadDiscreteOutputCoils:
                case ModbusFunctionCodes.ReadDiscreteInputContacts:
                case ModbusFunctionCodes.ReadAnalogInputRegisters:
                case ModbusFunctionCodes.ReadAnalogOutputHoldingRegisters:
                case ModbusFunctionCodes.ReadDiscreteOutputCoilsException:
                case ModbusFunctionCodes.ReadDiscreteInputContactsException:
                case ModbusFunctionCodes.ReadAnalogInputRegistersException:
                case ModbusFunctionCodes.ReadAnalogOutputHoldingRegistersException:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns a flag indicating if the function code is a write
        /// </summary>
        /// <param name="functionCode"></param>
        /// <returns></returns>
        protected bool IsWriteModbusFunctionCode(ModbusFunctionCodes functionCode)
        {
            // Exception forms of write codes count as writes, so the waiting Write call receives
            // the reply and reports its exception.
            switch (functionCode)
            {
                case ModbusFunctionCodes.WriteSingleDiscreteOutputCoil:
                case ModbusFunctionCodes.WriteSingleAnalogOutputHoldingRegister:
                case ModbusFunctionCodes.WriteSingleDiscreteOutputCoilException:
                case ModbusFunctionCodes.WriteSingleAnalogOutputHoldingRegisterException:
                case ModbusFunctionCodes.WriteMultipleAnalogOutputHoldingRegisters:
                case ModbusFunctionCodes.WriteMultipleAnalogOutputHoldingRegistersException:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns a flag indicating if the function code is an exception
        /// </summary>
        /// <param name="functionCode"></param>
        /// <returns></returns>
        public static bool IsExceptionModbusFunctionCode(ModbusFunctionCodes functionCode)
        {
            // Write and ProcessReadUpdateResponse use this to tell device error replies apart from
            // normal data.
            switch (functionCode)
            {
                case ModbusFunctionCodes.ReadDiscreteOutputCoilsException:
                case ModbusFunctionCodes.ReadDiscreteInputContactsException:
                case ModbusFunctionCodes.ReadAnalogInputRegistersException:
                case ModbusFunctionCodes.ReadAnalogOutputHoldingRegistersException:
                case ModbusFunctionCodes.WriteSingleDiscreteOutputCoilException:
                case ModbusFunctionCodes.WriteSingleAnalogOutputHoldingRegisterException:
                case ModbusFunctionCodes.WriteMultipleAnalogOutputHoldingRegistersException:
                    return true;
                default:
                    return false;
            }
        }



        /// <summary>
        /// Processes the response
        /// </summary>
        /// <param name="request">Initiator request</param>
        /// <param name="queueType">Queue type (used for updates)</param>
        /// <param name="buffer">Response buffer</param>
        /// <param name="dataOffset">Starting offset of response data within buffer</param>
        /// <param name="dataLength">Length of response data within buffer</param>
        protected void ProcessResponse(RequestBase request, RequestQueueType queueType, byte[] buffer, int dataOffset, int dataLength)
        {
            // The first byte at dataOffset is read as the function code. Buffer, offset and length
            // are passed unchanged to the response constructor.
            ModbusFunctionCodes functionCode = ByteToModbusFunctionCode(buffer[dataOffset]);





            switch (functionCode)
            {
                case ModbusFunctionCodes.Unknown:
                    TraceUtil.Error("Unknown function code (0)");
                    return;
                default:

                    if (this.IsReadModbusFunctionCode(functionCode) == true)
                    {
                        // The response is attached under the request lock, the same lock the pops
                        // take. For polling reads, item values are also applied before the lock is
                        // released, so the lock order here is request, then item, then its
                        // subscriptions.
                        lock (request)
                        {
                            request.Response = new ReadResponse(buffer, dataOffset, dataLength, (ReadRequest)request);

                            // One-off reads are left for the waiting Read caller. Only the Update
                            // queue type changes item values.
                            if (queueType == RequestQueueType.Update)
                            {
                                ProcessReadUpdateResponse((ReadRequest)request);
                            }
                        }
                    }
                    else if (IsWriteModbusFunctionCode(functionCode) == true)
                    {
                        lock (request)
                        {
                            // Write replies are only attached here; the waiting Write call
                            // interprets them.
                            request.Response = new WriteResponse(buffer, dataOffset, dataLength, (WriteRequest)request);
                        }
                    }
                    else
                    {
                        // A code that is neither a read nor a write leaves the request without a
                        // Response. A waiting caller then times out, and a polling read falls
                        // under the timeout rules in PopPendingRequests.
                        TraceUtil.Error("Unrecognized function code {0}", functionCode);
                    }
                    break;
            }



        }



        /// <summary>
        /// Sets a live data item to bad value with appropriate Modbus exception description
        /// </summary>
        /// <param name="type"></param>
        /// <param name="address"></param>
        /// <param name="exceptionCode"></param>
        /// <param name="changed"></param>
        private void NotifyItemBadException(ModbusRegisterTypes type, UInt16 address, byte exceptionCode, List<ModbusLiveDataItem> changed)
        {
            // Addresses with no mapped item are skipped.
            ModbusLiveDataItem dataItem = _map.GetItem(type, address);

            if (dataItem == null)
            {
                return;
            }

            lock (dataItem)
            {
                // LastUpdated moves forward on every error, even when nothing is reported.
                dataItem.LastUpdated = DateTime.UtcNow;

                // Only an item that still holds a value switches to DataSourceError and is
                // reported, so a run of failed polls produces one event. Items whose Value is
                // already null, such as new items or items cleared by NotifyReset, keep their
                // status and stay silent.
                if (dataItem.Value != null)
                {
                    dataItem.Value = null;

                    dataItem.ItemStatusCode = MisaLio.Common.ItemStatusCode.DataSourceError;

                    if (exceptionCode != 0)
                    {
                        // ProcessReadUpdateResponse passes code 0 for a null value inside an
                        // otherwise normal reply, which is shown as Null response.
                        dataItem.DataSourceErrorDescription = string.Format("Modbus exception code {0}", exceptionCode);
                    }
                    else
                    {
                        dataItem.DataSourceErrorDescription = "Null response";
                    }

                    changed.Add(dataItem);
                }
            }
        }

        /// <summary>
        /// Updates a live data item value with a value
        /// </summary>
        /// <param name="type"></param>
        /// <param name="address"></param>
        /// <param name="value"></param>
        /// <param name="changed"></param>
        private void UpdateItemGood(ModbusRegisterTypes type, UInt16 address, TypedValue value, List<ModbusLiveDataItem> changed)
        {
            ModbusLiveDataItem dataItem = _map.GetItem(type, address);

            if (dataItem == null)
            {
                return;
            }

            // Double and Single items take the deadband path only when AnalogDeadband is non-zero.
            // All other items, and these items when the deadband is zero, use the equality check
            // below.
            lock (dataItem)
            {
            switch (dataItem.ItemTypeCode)
            {
                case TypeCode.Double:
                case TypeCode.Single:
                    if (_configurationElement.AnalogDeadband != 0)
                    {
                        // The deadband compares only against a previous good floating-point value.
                        // With any other status, or with no value yet, the new value is taken at
                        // once.
                        if (dataItem.ItemStatusCode == ItemStatusCode.Good && dataItem.Value != null)
                        {
                            if (dataItem.Value.TypeCode == TypeCode.Single || dataItem.Value.TypeCode == TypeCode.Double)
                            {
                                try
                                {
                                    double before = dataItem.Value.ToDouble();

                                    double after = value.ToDouble();

                                    // Change is measured as a percentage of the previous value.
                                    // Example: deadband 2 and previous value 100; a new 101.5
                                    // gives 1.5, which is ignored, while a new 103 gives 3 and is
                                    // stored. With a previous value of 0, any non-zero new value
                                    // gives infinity and passes; a new 0 gives NaN, which fails
                                    // the comparison and is ignored.
                                    if (Math.Abs((before - after) / before * 100) >= _configurationElement.AnalogDeadband)
                                    {
                                        dataItem.Value = value;

                                        dataItem.ItemStatusCode = MisaLio.Common.ItemStatusCode.Good;

                                        changed.Add(dataItem);
                                    }
                                    else
                                    {
                                        TraceUtil.Verbose("{0}.{1} value change under analog deadband. Ignoring.", _configurationElement.Name, dataItem.ItemPath);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failed conversion leaves the old value and status
                                    // untouched, and the method returns either way.
                                    TraceUtil.Warning("{0}.{1}. Error calculating value change: {2}", _configurationElement.Name, dataItem.ItemPath, ex.Message);
                                }

                                return;
                            }
                        }

                        dataItem.Value = value;

                        dataItem.ItemStatusCode = MisaLio.Common.ItemStatusCode.Good;

                        changed.Add(dataItem);

                        return;
                    }
                    // Deadband types reach this break only when AnalogDeadband is zero, and then
                    // fall through to the equality check.
                    break;
            }

            // Equal values raise no event; TypedValue.Equals decides what counts as equal. Items
            // in error or reset hold a null Value, so their first good value always counts as a
            // change and sets the status back to Good.
            if (dataItem.Value != null && dataItem.Value.Equals(value) == true)
            {
                // no change
                return;
            }

            dataItem.Value = value;

            dataItem.ItemStatusCode = MisaLio.Common.ItemStatusCode.Good;

            changed.Add(dataItem);
            }
        }



        /// <summary>
        /// Processes updates for response to read request
        /// </summary>
        /// <param name="request"></param>
        private void ProcessReadUpdateResponse(ReadRequest request)
        {
            // Called from ProcessResponse with the request lock held, and only for polling reads.
            ReadResponse response = (ReadResponse)request.Response;



            // A reply with no values changes no item but is still marked processed. The request is
            // then polled again after UpdateRate instead of being skipped forever.
            if (response.ResponseValues == null)
            {
                TraceUtil.Warning("[{0}] Null response for request = {1}, response = {2}", _configurationElement.Name, request, response);

                response.SetProcessedFlag();

                return;
            }

            var dataItemsChanged = new List<ModbusLiveDataItem>();

            // process response values
            for (int i = 0; i < response.ResponseValues.Length; i++)
            {
                // Value i belongs to address request.Address + i, cast to UInt16. In an exception
                // reply every slot is marked bad with the reply's exception code; a null slot in a
                // normal reply is marked bad with code 0.
                if (IsExceptionModbusFunctionCode(response.FunctionCode) == true)
                {
                    NotifyItemBadException(request.RegisterType, (UInt16)(request.Address + i), response.ExceptionCode, dataItemsChanged);
                }
                else if (response.ResponseValues[i] != null)
                {
                    UpdateItemGood(request.RegisterType, (UInt16)(request.Address + i), response.ResponseValues[i], dataItemsChanged);
                }
                else
                {
                    NotifyItemBadException(request.RegisterType, (UInt16)(request.Address + i), 0, dataItemsChanged);
                }
            }





            if (dataItemsChanged.Count > 0)
            {
                TraceUtil.Verbose("[{0}] Sending data changed for {1} data items (approx. one per hour)", _configurationElement.Name, dataItemsChanged.Count);
            }

            // All events from one response share this timestamp.
            DateTime timestamp = DateTime.UtcNow;

            List<ItemChangedEventArgs> events;

            foreach (var dataItem in dataItemsChanged)
            {
                // Each item gets its own event list. The args are built under the item and
                // subscription locks, and ItemChanged is raised only after both are released, so
                // handlers never run while those locks are held.
                events = new List<ItemChangedEventArgs>();

                lock (dataItem)
                {
                    lock (dataItem.Subscriptions)
                    {


                        foreach (var subscription in dataItem.Subscriptions)
                        {
                            var args = new ItemChangedEventArgs();

                            args.ItemId = subscription.ItemId;

                            args.BatchId = subscription.BatchId;

                            args.DataSourceName = _configurationElement.Name;

                            args.Timestamp = timestamp;

                            args.ItemPath = dataItem.ItemPath;

                            // Value and status are read while the args are built, so every
                            // subscription of the item receives the same pair.
                            args.Value = dataItem.Value;

                            args.ItemStatus = dataItem.ItemStatusCode;

                            if (args.ItemStatus == MisaLio.Common.ItemStatusCode.DataSourceError)
                            {
                                args.DataSourceErrorDescription = dataItem.DataSourceErrorDescription;
                            }

                            events.Add(args);
                        }
                    }
                }

                foreach (ItemChangedEventArgs args in events)
                {
                    ItemChanged(this, args);
                }
            }

            // Marking processed last is what makes the request eligible again in
            // PopPendingRequests; until then it is skipped.
            response.SetProcessedFlag();

        }

        /// <summary>
        /// Drops every subscribed item's value, sets it to LastKnownData and queues one event per
        /// subscription. The events are raised after the map lock is released.
        /// </summary>
        public void NotifyReset()
        {
            TraceUtil.Verbose("[{0}] Processing notify reset begin", _configurationElement.Name);

            DateTime timestamp = DateTime.UtcNow;

            List<ItemChangedEventArgs> argsList = new List<ItemChangedEventArgs>();

            lock (_map)
            {
                if (_map.Count == 0)
                {
                    return;
                }

                // This call ebbs and flows with the size of the item map
                foreach (ModbusRegisterTypes registerType in _map.Keys)
                {
                    Dictionary<ushort, ModbusLiveDataItem> registers = _map[registerType];

                    if (registers != null)
                    {
                        foreach (var dataItem in registers.Values)
                        {
                            lock (dataItem)
                            {

                                // Items already in LastKnownData are skipped, so repeated resets
                                // send nothing new until a good value has moved the item back to
                                // Good.
                                if (dataItem.ItemStatusCode == MisaLio.Common.ItemStatusCode.LastKnownData)
                                {
                                    // we we've already notified datasource lost, don't call again
                                    continue;
                                }
                                
                                // Clearing Value also keeps later error replies for this item
                                // silent until a good value arrives, because
                                // NotifyItemBadException only reacts to items that hold a value.
                                dataItem.Value = null;

                                dataItem.ItemStatusCode = MisaLio.Common.ItemStatusCode.LastKnownData;

                                dataItem.DataSourceErrorDescription = string.Empty;

                                dataItem.LastUpdated = timestamp;

                                lock (dataItem.Subscriptions)
                                {
                                    foreach (var subscription in dataItem.Subscriptions)
                                    {
                                        // These events carry no Value and no ItemPath. Their
                                        // Timestamp is the reset time shared by every item.
                                        argsList.Add(new ItemChangedEventArgs()
                                        {
                                            DataSourceName = _configurationElement.Name,
                                            BatchId = subscription.BatchId,
                                            ItemId = subscription.ItemId,
                                            Timestamp = dataItem.LastUpdated,
                                            ItemStatus = dataItem.ItemStatusCode
                                        });
                                    }
                                }
                            }
                        }


                    }
                }
            }

           
            // Raised after all map and item locks have been released, in the order the items were
            // visited.
            foreach (var args in argsList)
            {
                TraceUtil.Verbose("Modbus: [{0}] NotifyReset is sending ItemChanged on item {1} for data source {2} to {3}",
                       _configurationElement.Name,
                       args.ItemId,
                       args.DataSourceName,
                       args.BatchId);

                ItemChanged(this, args);
            }

            TraceUtil.Verbose("[{0}] Exit Notify Reset", _configurationElement.Name);
        }
    }
}
