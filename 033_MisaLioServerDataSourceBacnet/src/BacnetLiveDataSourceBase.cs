/*
 * The core of a BACnet data source, below the transport (BACnet/IP in BacnetIpProvider.cs). It reads
 * and writes the present value (or another property) of the objects of one device, found by its device
 * instance through I-Am. Subscribed items are read with ReadProperty every update rate while the device
 * is resolved; one-off reads and writes send ReadProperty / WriteProperty and wait for the answer. Each
 * confirmed request gets an invoke id from one counter shared by all data sources, because the
 * connection offers every acknowledgement from a device's IP address to each data source of that address;
 * the answer is matched to its request by that id. Packets are queued here and sent by the connection.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using MisaLio.Common;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Server.DataSource;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.DataSource.Bacnet
{
    public abstract class BacnetLiveDataSourceBase : ILiveDataSource
    {
        /// <summary>
        /// Writes command the lowest priority.
        /// </summary>
        private const byte WritePriority = 16;

        private static int _lastInvokeId;

        protected BacnetLiveDataConfigurationElementBase _configurationElement;
        protected IDataSourceConfigurationSection _configurationSection;

        /// <summary>
        /// The device sits behind a router: requests carry its network and MAC address.
        /// </summary>
        protected bool _deviceAddressPresent;
        protected ushort _deviceNetworkId;
        protected byte[] _deviceMacAddress;

        /// <summary>
        /// Packets waiting to be sent to the device.
        /// </summary>
        protected Queue<byte[]> _outputQueue = new Queue<byte[]>();

        private SubscriptionItemMap _map = new SubscriptionItemMap();
        private Dictionary<byte, PendingRequest> _requests = new Dictionary<byte, PendingRequest>();

        private class PendingRequest
        {
            public BacnetLiveDataItem Item;
            public bool IsUpdate;
            public TypedValue Value;
            public string Error;
            public ManualResetEvent Answered = new ManualResetEvent(false);
        }

        public event ItemChangedHandler ItemChanged;

        public DateTime LastIAmReceived;
        public uint MaxApduLength;
        public SegmentationTypes SegmentationType = SegmentationTypes.Unknown;
        public uint VendorId;

        public uint DeviceId
        {
            get { return (uint)_configurationElement.DeviceId; }
        }

        /// <summary>
        /// Seconds without I-Am after which the device counts as lost.
        /// </summary>
        public int KeepAliveTimeout
        {
            get { return _configurationElement.KeepAliveTimeout; }
        }

        public abstract bool IsDeviceResolved { get; }

        public int TotalSubscriptionItems
        {
            get { return _map.Count; }
        }

        protected abstract void SendApdu(Apdu apdu);

        public abstract byte[] PrepareWhoIs();

        protected virtual void InternalOpen()
        {
        }

        protected virtual void InternalClose()
        {
        }

        /// <summary>
        /// Forgets the device's address and what was sent to it.
        /// </summary>
        protected virtual void InternalReset()
        {
            _deviceAddressPresent = false;
            lock (_outputQueue)
                _outputQueue.Clear();
            lock (_requests)
                _requests.Clear();
        }

        public void Open(ConfigurationElement configurationElement, IDataSourceConfigurationSection configurationSection)
        {
            _configurationElement = configurationElement as BacnetLiveDataConfigurationElementBase;
            _configurationSection = configurationSection;
            InternalOpen();
        }

        public void Close()
        {
            InternalClose();
        }

        public bool Subscribe(Guid batchId, Guid itemId, string itemPath, TypeCode itemTypeCode)
        {
            BacnetLiveDataItem item;
            // a new item gets its value at its first update, an existing one sends what it has
            if (!_map.AddItemSubscription(batchId, itemId, itemPath, itemTypeCode, out item) && item != null && item.Value != null)
                Notify(item, s => s.BatchId == batchId && s.ItemId == itemId);
            return item != null;
        }

        public void Unsubscribe(Guid batchId, Guid itemId, string itemPath)
        {
            _map.RemoveItemSubscription(batchId, itemId, itemPath);
        }

        public SyncReadResponseItem Read(string itemPath, TypeCode itemTypeCode)
        {
            SyncReadResponseItem response = new SyncReadResponseItem();
            response.Value = Request(itemPath, itemTypeCode, null, out response.ErrorDescription);
            return response;
        }

        public SyncWriteResponseItem Write(string itemPath, TypedValue value)
        {
            SyncWriteResponseItem response = new SyncWriteResponseItem();
            Request(itemPath, value.TypeCode, value, out response.ErrorDescription);
            return response;
        }

        /// <summary>
        /// Reads, or writes when a value is given, the property the path names and waits for the answer.
        /// </summary>
        private TypedValue Request(string itemPath, TypeCode typeCode, TypedValue value, out string error)
        {
            BacnetLiveDataItem target = new BacnetLiveDataItem();
            PendingRequest request;
            try
            {
                target.Initialize(itemPath, typeCode);
                request = Send(target, value == null ? null : ToTaggedItem(target.ObjectType, value), false);
            }
            catch (Exception ex)
            {
                error = string.Format("Cannot request [{0}] of data source '{1}': {2}", itemPath, _configurationElement.Name, ex.Message);
                TraceUtil.Error(error);
                return null;
            }
            if (!request.Answered.WaitOne(_configurationElement.RequestTimeout))
                request.Error = string.Format("Timed out: device {0} did not answer for [{1}] within {2} ms", DeviceId, itemPath, _configurationElement.RequestTimeout);
            error = request.Error;
            if (error != null)
                TraceUtil.Error(error);
            return request.Value;
        }

        /// <summary>
        /// The value item of a WriteProperty: present values are REAL for analog objects, ENUMERATED for
        /// binary objects (inactive 0, active 1) and UNSIGNED for multi-state objects.
        /// </summary>
        private static TaggedItem ToTaggedItem(ApduObjectTypes objectType, TypedValue value)
        {
            switch (objectType)
            {
                case ApduObjectTypes.AnalogInput:
                case ApduObjectTypes.AnalogOutput:
                case ApduObjectTypes.AnalogValue:
                    return new RealItem((float)value.ToDouble());
                case ApduObjectTypes.BinaryInput:
                case ApduObjectTypes.BinaryOutput:
                case ApduObjectTypes.BinaryValue:
                    EnumeratedItem item = new EnumeratedItem(new Tag(0x91));
                    item.Value = value.ToBool() ? 1u : 0u;
                    return item;
                case ApduObjectTypes.MultiStateInput:
                case ApduObjectTypes.MultiStateOutput:
                    return new UnsignedIntegerItem(value.ToUInt());
                default:
                    throw new BacnetConversionException(string.Format("Cannot write objects of type {0}", objectType));
            }
        }

        private PendingRequest Send(BacnetLiveDataItem target, TaggedItem value, bool isUpdate)
        {
            Apdu apdu = new Apdu();
            apdu.Type = PduTypes.ConfirmedRequest;
            apdu.ServiceChoice = value == null ? ApduServices.ReadProperty : ApduServices.WriteProperty;
            apdu.InvokeId = (byte)Interlocked.Increment(ref _lastInvokeId);
            apdu.TaggedItems = new List<TaggedItem>();
            apdu.TaggedItems.Add(new ObjectIdentifierItem(Tag.Tag0C, target.ObjectType, target.Instance));
            apdu.TaggedItems.Add(new PropertyIdentifierItem(Tag.Tag19, target.Property));
            if (target.Index >= 0)
                apdu.TaggedItems.Add(new UnsignedIntegerItem(new Tag(0x29)) { Value = (uint)target.Index }); // context tag 2: array index
            if (value != null)
                apdu.TaggedItems.AddRange(new TaggedItem[] { new WriteSingleValueOpeningItem(), value, new WriteSingleValueClosingItem(), new UnsignedIntegerTaggedItem(WritePriority) });
            PendingRequest request = new PendingRequest { Item = target, IsUpdate = isUpdate };
            lock (_requests)
                _requests[apdu.InvokeId] = request;
            SendApdu(apdu);
            return request;
        }

        /// <summary>
        /// Handles the answer to a request: a simple or complex acknowledgement, an error, a reject.
        /// </summary>
        public void ProcessCommonApdu(Apdu apdu)
        {
            PendingRequest request;
            lock (_requests)
            {
                if (!_requests.TryGetValue(apdu.InvokeId, out request))
                    return;
                _requests.Remove(apdu.InvokeId);
            }
            request.Error = Interpret(apdu, request.Item.ItemTypeCode, out request.Value);
            request.Answered.Set();
            if (request.IsUpdate)
                Update(request.Item, request.Value, request.Error == null ? ItemStatusCode.Good : ItemStatusCode.Bad, request.Error);
        }

        private static string Interpret(Apdu apdu, TypeCode typeCode, out TypedValue value)
        {
            value = null;
            switch (apdu.Type)
            {
                case PduTypes.SimpleAck:
                    return null;
                case PduTypes.ComplexAck:
                    if (apdu.TaggedItems != null)
                        foreach (TaggedItem item in apdu.TaggedItems)
                            if (item is NumericTaggedItem)
                            {
                                try
                                {
                                    value = ((NumericTaggedItem)item).ToTypedValue(typeCode);
                                }
                                catch (ArgumentException ex)
                                {
                                    return ex.Message;
                                }
                                return value == null ? "The value cannot be converted to " + typeCode : null;
                            }
                    return "The answer holds no value";
                case PduTypes.Error:
                    if (apdu.TaggedItems != null && apdu.TaggedItems.Count >= 2 && apdu.TaggedItems[0] is EnumeratedItem && apdu.TaggedItems[1] is EnumeratedItem)
                        return string.Format("BACnet error {0}, {1}", (ErrorClasses)((EnumeratedItem)apdu.TaggedItems[0]).Value, (ErrorCodes)((EnumeratedItem)apdu.TaggedItems[1]).Value);
                    return "BACnet error";
                default:
                    return "BACnet " + apdu.Type;
            }
        }

        private void Update(BacnetLiveDataItem item, TypedValue value, ItemStatusCode status, string error)
        {
            bool changed;
            lock (item)
            {
                changed = item.ItemStatusCode != status || (value == null ? item.Value != null : !value.Equals(item.Value));
                item.Value = value;
                item.ItemStatusCode = status;
                item.DataSourceErrorDescription = error;
            }
            if (changed)
                Notify(item, s => true);
        }

        private void Notify(BacnetLiveDataItem item, Predicate<LiveDataItemSubscription> to)
        {
            List<ItemChangedEventArgs> events = new List<ItemChangedEventArgs>();
            lock (item)
                lock (item.Subscriptions)
                    foreach (LiveDataItemSubscription subscription in item.Subscriptions)
                        if (to(subscription))
                            events.Add(new ItemChangedEventArgs
                            {
                                BatchId = subscription.BatchId,
                                ItemId = subscription.ItemId,
                                DataSourceName = _configurationElement.Name,
                                Timestamp = DateTime.UtcNow,
                                ItemStatus = item.ItemStatusCode,
                                DataSourceErrorDescription = item.DataSourceErrorDescription,
                                Value = item.Value,
                                ItemPath = item.ItemPath
                            });
            ItemChangedHandler handler = ItemChanged;
            if (handler != null)
                foreach (ItemChangedEventArgs args in events)
                    handler(this, args);
        }

        /// <summary>
        /// The device is lost or moved: every item takes the status, and the device is looked for anew.
        /// </summary>
        public void NotifyError(ItemStatusCode status, string description)
        {
            InternalReset();
            List<BacnetLiveDataItem> items;
            lock (_map)
                items = new List<BacnetLiveDataItem>(_map.Values);
            foreach (BacnetLiveDataItem item in items)
                Update(item, null, status, description);
        }

        /// <summary>
        /// Takes the device's routing address and properties from its I-Am.
        /// </summary>
        public void ProcessReceivedIAmApdu(Apdu apdu, Npdu npdu)
        {
            LastIAmReceived = DateTime.UtcNow;
            _deviceAddressPresent = npdu.SourcePresent;
            _deviceNetworkId = npdu.Snet;
            _deviceMacAddress = npdu.Sadr;
            if (apdu.TaggedItems.Count >= 4 && apdu.TaggedItems[1] is UnsignedIntegerItem && apdu.TaggedItems[2] is EnumeratedItem && apdu.TaggedItems[3] is UnsignedIntegerItem)
            {
                MaxApduLength = ((UnsignedIntegerItem)apdu.TaggedItems[1]).Value;
                SegmentationType = (SegmentationTypes)((EnumeratedItem)apdu.TaggedItems[2]).Value;
                VendorId = ((UnsignedIntegerItem)apdu.TaggedItems[3]).Value;
            }
        }

        /// <summary>
        /// Queues a ReadProperty for each subscribed item not read for the update rate.
        /// </summary>
        public void PrepareSubscriptionRequests()
        {
            DateTime now = DateTime.UtcNow;
            lock (_map)
                foreach (BacnetLiveDataItem item in _map.Values)
                    if (now.Subtract(item.LastRequested).TotalMilliseconds >= _configurationElement.UpdateRate)
                    {
                        item.LastRequested = now;
                        Send(item, null, true);
                    }
        }

        public byte[][] FlushOutputQueue()
        {
            lock (_outputQueue)
            {
                byte[][] packets = _outputQueue.ToArray();
                _outputQueue.Clear();
                return packets;
            }
        }
    }
}
