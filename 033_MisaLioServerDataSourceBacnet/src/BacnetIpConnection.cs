/*
 * Runs one UDP socket for BACnet/IP on a local port and shares it among data sources keyed by
 * device instance. One asynchronous receive is kept outstanding at a time. Each datagram lands in
 * a shared buffer, is parsed layer by layer (BVLC, NPDU, APDU) and routed to Who-Is, I-Am or
 * acknowledgement handling, and then the receive is re-armed. Outbound traffic is started by
 * external callers. SendWhois broadcasts discovery and expires silent devices,
 * PrepareSubscriptionRequests refills per-source queues, and SendQueues sends those queues to each
 * resolved device endpoint. Where locks nest, they are taken in the order connection, data source
 * map, data source.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.DataSource.Bacnet
{
    /// <summary>
    /// One instance is bound to one local port; any number of data sources with distinct device ids
    /// can share it, and Open must run before the send methods can succeed.
    /// </summary>
    internal class BacnetIpConnection
    {
        #region - fields -

        /// <summary>
        /// Set to null by Close and by a failed Open; ReadCallback checks for null to stop
        /// re-arming the receive.
        /// </summary>
        private Socket _socket;            //UDP socket for BACnet/IP channel
        /// <summary>
        /// Overwritten by every completed receive with the sender's address, and read afterwards by
        /// the APDU handlers to match or record device endpoints, so it is only valid while the
        /// current datagram is being processed.
        /// </summary>
        private EndPoint _receiveEp;       //EndPoint class is used for receive operations over all families of sockets
        /// <summary>
        /// An Any:0 endpoint copied into _receiveEp before each BeginReceiveFrom, since that call
        /// needs an endpoint of the right address family to fill in.
        /// </summary>
        private IPEndPoint _receiveEpStub;
        /// <summary>
        /// Taken from whichever data source was most recently added; it stays null until
        /// AddDataSource runs, and Who-Is answering depends on it.
        /// </summary>
        protected BacnetIpLiveDataConfigurationSection _configurationSection;
        protected int _port;

        /// <summary>
        /// The single receive buffer: every parser reads from it by offset, which is safe only
        /// because a new receive is started after the previous datagram is fully processed.
        /// </summary>
        private byte[] _recvBuf = new byte[8000];
        /// <summary>
        /// Keyed by BACnet device instance, so at most one data source per device id; the
        /// dictionary itself is also the lock object guarding the map and its iteration.
        /// </summary>
        private Dictionary<uint, BacnetIpLiveDataSource> _dataSourceMap = new Dictionary<uint, BacnetIpLiveDataSource>();

        //callback driven async read
        private AsyncCallback _readCallback = new AsyncCallback(ReadCallback);
        #endregion

        #region - methods processing ApDUs -

        /// <summary>
        /// The BVLC header is parsed from offset 0; the parse limit passed on is the smaller of the
        /// bytes actually received and the length the header declares, so trailing bytes are
        /// ignored. For example, a 50-byte datagram declaring 40 bytes is parsed only up to offset
        /// 40.
        /// </summary>
        private void ProcessReceivedBuffer(int totalBytesRead)
        {
            //start with BVLC header which contains NPDU size
            Bvlc bvlc = new Bvlc();
            // bufPtr becomes the size of the BVLC header, which is where the NPDU starts.
            int bufPtr = bvlc.Read(_recvBuf, 0, _recvBuf.Length);
            // Only these three BVLC functions carry an NPDU; any other BVLC function is dropped
            // without a trace message.
            if (bvlc.Function == BvlcFunctions.BvlcForwardedNpdu ||
                bvlc.Function == BvlcFunctions.BvlcOriginalBroadcastNpdu ||
                bvlc.Function == BvlcFunctions.BvlcOriginalUnicastNpdu)
            {
                //NPDU may contain routing information
                ProcessReceivedNpdu((int)bufPtr, Math.Min(totalBytesRead, (int)bvlc.BvlcLength));
            }
        }

        /// <summary>
        /// totalBytesRead here is an absolute end offset within _recvBuf, not a remaining count,
        /// because it is passed on unchanged while bufPtr advances.
        /// </summary>
        private void ProcessReceivedNpdu(int bufPtr, int totalBytesRead)
        {
            Npdu npdu = new Npdu();
            // Advances past the NPDU control fields and any source or destination network
            // addresses, so bufPtr lands on the APDU header.
            bufPtr += (int)npdu.ReadHeaderAndAddressData(_recvBuf, bufPtr, totalBytesRead);
            if (npdu.ContainsApdu)
            {
                //application data is available in this NPDU (otherwise it contains network layer messages)
                ProcessReceivedApdu((int)bufPtr, totalBytesRead, npdu);
            }
        }

        /// <summary>
        /// Acknowledgements and errors are mapped onto pseudo-service values so they share one
        /// switch with real service choices; anything not listed falls to default and is dropped.
        /// </summary>
        private void ProcessReceivedApdu(int bufPtr, int totalBytesRead, Npdu npdu)
        {
            //unpack apdu header
            Apdu apdu = new Apdu();
            bufPtr += (int)apdu.ReadHeader(_recvBuf, bufPtr, totalBytesRead);
            //acknowledgements and errors carry the service they answer: dispatch them on their pdu type
            switch (apdu.Type == PduTypes.SimpleAck ? ApduServices.SimpleAck :
                    apdu.Type == PduTypes.ComplexAck ? ApduServices.ComplexAck :
                    apdu.Type == PduTypes.Error ? ApduServices.Error : apdu.ServiceChoice)
            {
                // These services are recognised and deliberately ignored, the same outcome as the
                // default branch.
                case ApduServices.UnconfirmedCovNotification:
                case ApduServices.UnconfirmedEventNotification:
                case ApduServices.UnconfirmedPrivateTransfer:
                case ApduServices.UnconfirmedTextMessage:
                case ApduServices.AtomicReadFile:
                case ApduServices.AtomicWriteFile:
                    break;

                // None means the header carried no service choice; a Reject is still forwarded to
                // the data sources so they can match its invoke id.
                case ApduServices.None:
                    if (apdu.Type == PduTypes.Reject)
                    {
                        ProcessCommonApdu(apdu, bufPtr, totalBytesRead);
                        TraceUtil.Warning(string.Format("ProcessReceivedApdu: received Reject apdu, Invoke id {0}", apdu.InvokeId));
                        break;
                    }
                    else
                    {
                        TraceUtil.Warning(string.Format("ProcessReceivedIApdu: received apdu of unknown type {0}", apdu.Type.ToString()));
                        break;
                    }

                // I-Am replies to Who-Is are what resolve a device's IP endpoint.
                case ApduServices.IAm: //Unconfirmed
                    ProcessReceivedIAmApdu(apdu, npdu, bufPtr, totalBytesRead);
                    break;

                // All three are forwarded to every resolved data source whose device has the
                // sender's IP address.
                case ApduServices.SimpleAck:
                case ApduServices.ComplexAck:
                case ApduServices.Error:
                    ProcessCommonApdu(apdu, bufPtr, totalBytesRead);
                    break;

                // Who-Is requests from other devices can be answered with this server's own I-Am.
                case ApduServices.WhoIs: //Unconfirmed
                    ProcessReceivedWhoIsApdu(apdu, npdu, bufPtr, totalBytesRead);
                    break;

                // Any other service, including confirmed requests, is not handled.
                default:
                    break;
            }
        }


        /// <summary>
        /// Matching is by sender IP address only, not by invoke id or port. Every resolved data
        /// source on that address receives the APDU and must decide for itself whether the invoke
        /// id is its own.
        /// </summary>
        private void ProcessCommonApdu(Apdu apdu, int bufPtr, int totalBytesRead)
        {
            //handle abort, simpleack, complexack, error
            //all these apdus have invoke id, need to be dispatched to corresponding data source
            lock (_dataSourceMap)
                //pass Abort, SimpleAck, ComplexAck, Error processing to data sources of same device (by IP address), if any
                foreach (BacnetIpLiveDataSource dataSource in _dataSourceMap.Values)
                    if (dataSource.IsDeviceResolved && (_receiveEp as IPEndPoint).Address.Equals(dataSource.DeviceEp.Address))
                    {
                        // Tagged items are decoded again for each matching data source; the buffer
                        // is unchanged, so each decode reads the same data.
                        apdu.DeserializeTaggedItems(apdu.ServiceChoice, _recvBuf, bufPtr, totalBytesRead);
                        dataSource.ProcessCommonApdu(apdu);
                    }
        }

        /// <summary>
        /// Replies only when the Who-Is carries a device range. The request must target either all
        /// networks (Dnet 0xFFFF) or the configured network id, and the configured server device id
        /// must fall inside the range. For example, with a range of 100 to 200, a server id of 150
        /// answers and 250 does not.
        /// </summary>
        private void ProcessReceivedWhoIsApdu(Apdu apdu, Npdu npdu, int bufPtr, int totalBytesRead)
        {
            apdu.DeserializeTaggedItems(apdu.ServiceChoice, _recvBuf, bufPtr, totalBytesRead);

            // A Who-Is without a range, meaning all devices, has no tagged items and is therefore
            // not answered.
            if (apdu.TaggedItems != null && apdu.TaggedItems.Count >= 2)
            {
                if (apdu.TaggedItems[0] is DeviceInstanceLowTaggedItem && apdu.TaggedItems[1] is DeviceInstanceHighTaggedItem)
                {
                    uint rangeLow = (apdu.TaggedItems[0] as DeviceInstanceLowTaggedItem).DeviceId;
                    uint rangeHigh = (apdu.TaggedItems[1] as DeviceInstanceHighTaggedItem).DeviceId;

                    // A null section means no data source has been added yet, so nothing is sent
                    // and nothing is traced.
                    if (_configurationSection != null)
                    {
                        // Answering is enabled only when both network id and server device id are
                        // non-zero.
                        if (_configurationSection.NetworkId != 0 && _configurationSection.ServerDeviceId != 0)
                        {
                            if ((npdu.Dnet == 0xFFFF || npdu.Dnet == (ushort)_configurationSection.NetworkId) &&
                                (rangeLow <= _configurationSection.ServerDeviceId && _configurationSection.ServerDeviceId <= rangeHigh))
                                SendIAm((ushort)_configurationSection.NetworkId, (uint)_configurationSection.ServerDeviceId, (uint)_configurationSection.VendorId);
                        }
                        else
                            TraceUtil.Verbose("ProcessReceivedWhoIsApdu: no network id or server device id specified, ignoring.");
                    }
                }
                else
                    TraceUtil.Verbose("ProcessReceivedWhoIsApdu: Who-Is does not contain device id range, ignoring.");
            }
            else
                TraceUtil.Verbose("ProcessReceivedWhoIsmApdu: Who-Is does not contain 2 tagged items, ignoring.");
        }

        /// <summary>
        /// The I-Am is broadcast using the broadcast address and port of the first data source the
        /// map enumerates; if the map is empty, nothing is sent.
        /// </summary>
        private void SendIAm(ushort networkId, uint serverDeviceId, uint vendorId)
        {
            // Returns null when packet building failed; that case has already been traced by
            // PrepareIAm.
            byte[] iAmBytes = PrepareIAm(networkId, serverDeviceId, vendorId);

            if (iAmBytes != null)
                lock (_dataSourceMap)
                    if (_dataSourceMap.Values.Count > 0)
                    {
                        IEnumerator<BacnetIpLiveDataSource> enumerator = _dataSourceMap.Values.GetEnumerator();
                        if (enumerator.MoveNext())
                        {
                            BacnetIpLiveDataSource dataSource = enumerator.Current;
                            // The resolved address is cached on the data source, so later I-Am and
                            // Who-Is broadcasts reuse it.
                            if (dataSource.ResolvedBroadcastAddress == null)
                                //resolve once, don't need to resolve for every { subscription, write }
                                ResolveBroadcastAddress(dataSource);
                            // Still null when resolution failed, for example when the host has no
                            // IPv4 address; the send is then skipped.
                            if (dataSource.ResolvedBroadcastAddress != null)
                                try
                                {
                                    // Socket errors are caught and traced so that one failed
                                    // broadcast does not interrupt receive processing, which calls
                                    // this method from ReadCallback.
                                    _socket.SendTo(iAmBytes, SocketFlags.None, new IPEndPoint(dataSource.ResolvedBroadcastAddress, dataSource.Port));
                                }
                                catch (Exception ex)
                                {
                                    TraceUtil.Error(string.Format("SendIAm: cannot send IAm command, broadcast address {0}, port {1}, error: {2}", dataSource.BroadcastAddress, dataSource.Port, ex.Message));
                                }
                        }
                    }
        }

        /// <summary>
        /// Builds a complete BVLC, NPDU and APDU datagram in memory. Any exception while building
        /// is traced and turns the result into null instead of propagating.
        /// </summary>
        private byte[] PrepareIAm(ushort networkId, uint serverDeviceId, uint vendorId)
        {
            byte[] packet = null;
            try
            {
                Bvlc bvlc = new Bvlc();
                bvlc.Type = BvlcTypes.BvlcForR110;
                bvlc.Function = BvlcFunctions.BvlcOriginalBroadcastNpdu;

                // Both destination and source specifiers are set, so the NPDU carries a global
                // broadcast destination and this server's network as source.
                Npdu npdu = new Npdu(NpduVersions.ProtocolVersion, NpduControls.PriorityNormalMessage | NpduControls.DestinationSpecifier | NpduControls.SourceSpecifier);
                npdu.Dnet = 0xFFFF;
                npdu.Dlen = 0; //broadcast
                npdu.HopCount = 255;
                npdu.Snet = networkId;
                npdu.Slen = 0; //no source MAC address

                Apdu apdu = new Apdu();
                apdu.Type = PduTypes.Unconfirmed;
                apdu.ServiceChoice = ApduServices.IAm; //I-Am-Request
                apdu.TaggedItems = new List<TaggedItem>();
                // The first tagged item identifies this server as a Device object with the
                // configured instance; Who-Is senders read it back the way ProcessReceivedIAmApdu
                // does.
                apdu.TaggedItems.Add(new ObjectIdentifierItem(new Tag((byte)0xC4), ApduObjectTypes.Device, serverDeviceId));
                apdu.TaggedItems.Add(new UnsignedIntegerItem(480)); //always value 480
                EnumeratedItem segmentationItem = new EnumeratedItem(new Tag((byte)0x91));
                segmentationItem.Value = (uint)SegmentationTypes.NoSegmentation;
                apdu.TaggedItems.Add(segmentationItem);
                apdu.TaggedItems.Add(new UnsignedIntegerItem(vendorId));

                // The total length is computed from the three layers before writing so the packet
                // array is exactly sized and the BVLC header carries the correct length.
                bvlc.BvlcLength = (UInt16)(Bvlc.GetLength() + npdu.GetLength() + apdu.GetLength());

                // The writes must follow the order BVLC, NPDU header, APDU header, tagged items;
                // each returns the bytes written, which advances the offset for the next layer.
                packet = new byte[bvlc.BvlcLength];
                int bufferPosition = 0;
                bufferPosition += bvlc.Write(packet, 0, (Int32)packet.Length);
                bufferPosition += npdu.WriteHeaderAndAddressData(packet, bufferPosition, (Int32)packet.Length);
                bufferPosition += apdu.WriteHeader(packet, bufferPosition, (Int32)packet.Length);
                bufferPosition += apdu.WriteTaggedItems(packet, bufferPosition, (Int32)packet.Length);
            }
            catch (BacnetPacketException exc)
            {
                packet = null;
                TraceUtil.Error(string.Format("PrepareIAm: cannot build IAm response, packet error: {0}", exc.Message));
            }
            catch (Exception exc)
            {
                packet = null;
                TraceUtil.Error(string.Format("PrepareIAm: cannot build IAm response, unexpected error: {0}", exc.ToString()));
            }

            return packet;
        }

        /// <summary>
        /// Looks up the data source by the device instance in the first tagged item. On the first
        /// I-Am it records the sender endpoint. On a later I-Am from a different endpoint (address
        /// or port) it replaces the endpoint and reports a communication failure, so subscriptions
        /// get rebuilt.
        /// </summary>
        private void ProcessReceivedIAmApdu(Apdu apdu, Npdu npdu, int bufPtr, int totalBytesRead)
        {
            apdu.DeserializeTaggedItems(apdu.ServiceChoice, _recvBuf, bufPtr, totalBytesRead);
            if (apdu.TaggedItems != null && apdu.TaggedItems.Count > 0)
            {
                if (apdu.TaggedItems[0] is ObjectIdentifierItem && ((apdu.TaggedItems[0] as ObjectIdentifierItem).ApduType == ApduObjectTypes.Device))
                {
                    // I-Am messages for device ids with no data source are ignored.
                    uint deviceId = (apdu.TaggedItems[0] as ObjectIdentifierItem).Instance;
                    //check if we have a data source for this device
                    BacnetIpLiveDataSource dataSource = null;
                    // The map lock is taken before the data source lock, the same order SendWhois
                    // uses.
                    lock (_dataSourceMap)
                        if (_dataSourceMap.TryGetValue(deviceId, out dataSource))
                            lock (dataSource)
                            {
                                // Runs before the resolution check, so the data source can update
                                // its own I-Am state (its trace fields and LastIAmReceived) from
                                // the message.
                                dataSource.ProcessReceivedIAmApdu(apdu, npdu);

                                //record the device's IP address, important for routers and point-to-point subordinate networks (MSTP, Token ring)
                                //update the timestamp of last I-Am
                                if (!dataSource.IsDeviceResolved)
                                {
                                    // A copy is not needed here because the next receive assigns a
                                    // fresh endpoint object to _receiveEp instead of mutating this
                                    // one.
                                    dataSource.DeviceEp = _receiveEp as IPEndPoint;
                                    TraceUtil.Info(string.Format("ProcessReceivedIAmApdu: IP address of device id {0} resolved {1}, max APDU length {2}, segmentation {3}, vendor id {4}",
                                        dataSource.DeviceId,
                                        (_receiveEp as IPEndPoint).Address.ToString(),
                                        dataSource.MaxApduLength,
                                        dataSource.SegmentationType,
                                        dataSource.VendorId));
                                }
                                else if (!(_receiveEp as IPEndPoint).Equals(dataSource.DeviceEp))
                                {
                                    // The endpoint is updated before NotifyError, so the error
                                    // message already contains the new address.
                                    dataSource.DeviceEp = _receiveEp as IPEndPoint;
                                    //notify subscriptions that data source went into error state, subscriptions must be re-created when data source comes up
                                    dataSource.NotifyError(Common.ItemStatusCode.Comm_Failure, string.Format("Device ({0} IP address changed to {1}", dataSource.DeviceId, dataSource.DeviceEp.Address.ToString()));
                                    TraceUtil.Warning(string.Format("ProcessReceivedIAmApdu: IP address of device id {0} changed to {1}",
                                        dataSource.DeviceId,
                                        (_receiveEp as IPEndPoint).Address.ToString()));
                                }
                            }
                }
                else
                    TraceUtil.Verbose("ProcessReceivedIAmApdu: I-Am does not contain device id, ignoring.");
            }
            else
                TraceUtil.Verbose("ProcessReceivedIAmApdu: I-Am does not contain tagged items, ignoring.");
        }

        /// <summary>
        /// Static completion handler for BeginReceiveFrom; the connection arrives as the async
        /// state. Processing and re-arming are in separate try blocks, so a parse failure still
        /// leads to the next receive being started.
        /// </summary>
        private static void ReadCallback(IAsyncResult ar)
        {
            // Null only if BeginReceiveFrom was called with some other state object; receiving
            // then stops for good.
            BacnetIpConnection connection = ar.AsyncState as BacnetIpConnection;

            //read datagram from BACnet network
            if (connection == null)
            {
                TraceUtil.Error("ReadCallback: unexpected error, async callback object is empty");
                return;
            }

            //process datagram
            try
            {
                // Holding the connection lock keeps Close from nulling the socket while the
                // datagram is read, and it also prevents re-entry into _recvBuf.
                lock (connection)
                    if (connection._socket != null)
                    {
                        // EndReceiveFrom is always called, even if processing later fails, to
                        // complete the pending receive.
                        int totalBytesRead = connection._socket.EndReceiveFrom(ar, ref connection._receiveEp); //this will populate _receiveEp with IP address of sender's EP

                        // Clamped to the buffer size so the parsers never see a length larger than
                        // _recvBuf.
                        connection.ProcessReceivedBuffer((int)Math.Min(totalBytesRead, connection._recvBuf.Length));
                    }
                    else
                        TraceUtil.Info(string.Format("ReadCallback: {0}, null socket, probably due to connection shutdown", connection.ToString()));
            }
            catch (BacnetException exc)
            {
                // Protocol-level parse errors are traced, and the datagram is discarded.
                TraceUtil.Error(string.Format("ReadCallback: {0}, cannot process data, {1}", connection.ToString(), exc.Message));
            }
            catch (ObjectDisposedException)
            {
                //very typical
                TraceUtil.Info(string.Format("ReadCallback: {0}, socket disposed, probably due to connection shutdown", connection.ToString()));
            }
            catch (Exception exc)
            {
                // Any other failure, including a socket error from EndReceiveFrom, is traced with
                // its stack, and reading still resumes below.
                TraceUtil.Error(string.Format("ReadCallback: {0}, cannot process data, {1}", connection.ToString(), exc.ToString()));
            }

            //fire another read (both callback and read must be in try-catch blocks)
            try
            {
                // Re-arming happens only after processing, so there is never more than one receive
                // outstanding on the shared buffer.
                lock (connection)
                    if (connection._socket != null)
                    {
                        // Reset to the Any:0 template so the next receive reports its own sender.
                        connection._receiveEp = connection._receiveEpStub;
                        connection._socket.BeginReceiveFrom(connection._recvBuf, 0, connection._recvBuf.Length, SocketFlags.None, ref connection._receiveEp, 
                            connection._readCallback, connection);
                    }
                    else
                        TraceUtil.Info(string.Format("ReadCallback: {0}, no socket, probably due to connection shutdown", connection.ToString()));
            }
            catch (NullReferenceException)
            {
                //very typical
                TraceUtil.Info(string.Format("ReadCallback: {0}, no socket, probably due to connection shutdown", connection.ToString()));
            }
            catch (ObjectDisposedException)
            {
                //very typical
                TraceUtil.Info(string.Format("ReadCallback: {0}, socket disposed, probably due to connection shutdown", connection.ToString()));
            }
            catch (Exception exc)
            {
                // If this fails, no further receive is pending and the connection stops receiving
                // until Open is called again.
                TraceUtil.Error(string.Format("ReadCallback: {0}, cannot start reading, {1}", connection.ToString(), exc.Message));
            }
        }
        #endregion

        #region - public properties and methods  -

        /// <summary>
        /// The port identifies the connection in trace messages.
        /// </summary>
        public override string ToString()
        {
            return string.Format("BacnetIpConnection {0}", _port);
        }

        /// <summary>
        /// True only after a successful Open and before Close; a failed Open leaves the socket
        /// null.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // Monitor.Enter with a ref flag releases the lock only if it was actually taken,
                // which is equivalent to a lock statement.
                bool tl = false;
                try
                {
                    Monitor.Enter(this, ref tl);
                    return _socket != null && _socket.IsBound;
                }
                finally
                {
                    if (tl)
                        Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Null until a data source is added.
        /// </summary>
        public BacnetIpLiveDataConfigurationSection ConfigurationSection
        {
            get { return _configurationSection; }
        }

        /// <summary>
        /// A second data source with an already registered device id is ignored, and the first one
        /// stays registered. Each newly added source replaces the shared configuration section.
        /// </summary>
        internal void AddDataSource(BacnetIpLiveDataSource dataSource)
        {
            bool tl = false;
            try
            {
                Monitor.Enter(_dataSourceMap, ref tl);
                if (!_dataSourceMap.ContainsKey(dataSource.DeviceId))
                {
                    _dataSourceMap.Add(dataSource.DeviceId, dataSource);
                    _configurationSection = dataSource.ConfigurationSection;
                }
            }
            finally
            {
                if (tl)
                    Monitor.Exit(_dataSourceMap);
            }
        }

        /// <summary>
        /// Removal is by device id, so whichever source holds that id is removed, not necessarily
        /// the instance passed in.
        /// </summary>
        internal void RemoveDataSource(BacnetIpLiveDataSource dataSource)
        {
            bool tl = false;
            try
            {
                Monitor.Enter(_dataSourceMap, ref tl);
                if (_dataSourceMap.ContainsKey(dataSource.DeviceId))
                    _dataSourceMap.Remove(dataSource.DeviceId);
            }
            finally
            {
                if (tl)
                    Monitor.Exit(_dataSourceMap);
            }
        }

        /// <summary>
        /// Reads the count without taking the map lock.
        /// </summary>
        public int DataSourceCount
        {
            get { return _dataSourceMap.Count; }
        }

        /// <summary>
        /// Creates an IPv4 UDP socket bound to the given port on all interfaces and starts the
        /// first asynchronous receive. Failures are traced and swallowed, so callers must check
        /// IsConnected.
        /// </summary>
        public void Open(int port)
        {
            bool tl = false;
            try
            {
                Monitor.Enter(this, ref tl);
                // Stored before binding so trace output names the port even when Open fails.
                _port = port;

                //open connection
                try
                {
                    //open connection for specific IP address, can have multiple connections to same IP! but different ports
                    _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                    // Created before the first receive because ReadCallback copies it into
                    // _receiveEp before every later receive.
                    _receiveEpStub = new IPEndPoint(IPAddress.Any, 0);

                    //bind to local port
                    _socket.Bind(new IPEndPoint(IPAddress.Any, port));

                    //read
                    _receiveEp = _receiveEpStub;
                    // Passing this as the async state is what lets the static ReadCallback find
                    // the connection.
                    _socket.BeginReceiveFrom(_recvBuf, 0, _recvBuf.Length, SocketFlags.None, ref _receiveEp, _readCallback, this);
                }
                catch (Exception exc)
                {
                    // The socket is closed and nulled on failure so that IsConnected reports false
                    // and the send methods skip it.
                    if (_socket != null)
                        _socket.Close();
                    _socket = null;
                    TraceUtil.Error(string.Format("Connection.Open: cannot open UDP connection on port {0}. Check that no other application is listening on this port. {1}", port, exc.Message));
                    return;
                }
            }
            finally
            {
                if (tl)
                    Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Closing cancels the pending receive; ReadCallback then sees either
        /// ObjectDisposedException or a null socket and stops re-arming.
        /// </summary>
        public void Close()
        {
            bool tl = false;
            try
            {
                Monitor.Enter(this, ref tl);
                try
                {
                    // If the socket is already null, the resulting exception is caught and traced,
                    // and the socket stays null.
                    _socket.Close();
                }
                catch (Exception exc)
                {
                    TraceUtil.Error(string.Format("Connection.Close: cannot close UDP connection {0}. {1}", ToString(), exc.Message));
                }
                finally
                {
                    // Cleared even if Close threw, so no further receives are started.
                    _socket = null;
                }
            }
            finally
            {
                if (tl)
                    Monitor.Exit(this);
            }
        }

        /// <summary>
        /// For each data source, first expires a resolved device that has been silent too long,
        /// then broadcasts that source's own Who-Is. Each source is locked individually inside the
        /// map lock.
        /// </summary>
        public void SendWhois()
        {
            bool tl;
            lock (_dataSourceMap)
                foreach (BacnetIpLiveDataSource dataSource in _dataSourceMap.Values)
                {
                    tl = false;
                    try
                    {
                        Monitor.Enter(dataSource, ref tl);

                        //if device address not resolved, reset it
                        //we cannot assume that because device was not resolved a little while ago that it is resolved now
                        //so we set device address to NULL in NotifyError method and thus re-start device address detection logic
                        if (dataSource.IsDeviceResolved)
                        {
                            // Measured from the data source's LastIAmReceived.
                            TimeSpan elapsedTime = DateTime.UtcNow.Subtract(dataSource.LastIAmReceived);

                            //device resolution timeout must be at least 3 who-is cycles (and at least 1 second)
                            int deviceResolutionTimeout = dataSource.KeepAliveTimeout;
                            // WhoIsInterval is divided by 1000 to compare against seconds. For
                            // example, an interval of 10000 gives 30; with a KeepAliveTimeout of
                            // 20 the timeout becomes 30, so a device silent for 31 seconds is
                            // unresolved.
                            int timeToWait = Math.Max(_configurationSection.WhoIsInterval * 3 / 1000, 1);
                            if (dataSource.KeepAliveTimeout < timeToWait)
                                deviceResolutionTimeout = timeToWait;

                            // Clearing DeviceEp makes the source unresolved, so SendQueues and
                            // PrepareSubscriptionRequests skip it until a new I-Am arrives.
                            if (deviceResolutionTimeout < elapsedTime.TotalSeconds)
                            {
                                dataSource.DeviceEp = null;
                                dataSource.NotifyError(Common.ItemStatusCode.Bad, string.Format("No I-Am response from device {0}", dataSource.DeviceId));
                                TraceUtil.Warning(string.Format("SendWhoIs: device id {0} did not reply with I-Am for {1} seconds (timeout is {2} seconds), marking as unresolved, re-setting data source",
                                    dataSource.DeviceId, (int)elapsedTime.TotalSeconds, deviceResolutionTimeout));
                            }
                        }

                        // The Who-Is is sent whether or not the device was resolved, so a resolved
                        // device keeps refreshing LastIAmReceived and an expired one can be found
                        // again.
                        byte[] whoIsBytes = dataSource.PrepareWhoIs();
                        if (whoIsBytes != null)
                        {
                            // The broadcast address is resolved once per data source and cached; a
                            // failed resolution is retried on the next call.
                            if (dataSource.ResolvedBroadcastAddress == null)
                                //resolve once, don't need to resolve for every { subscription, write }
                                ResolveBroadcastAddress(dataSource);
                            if (dataSource.ResolvedBroadcastAddress != null)
                                try
                                {
                                    // Sent to the data source's configured port on the resolved
                                    // broadcast address, not to the port this connection is bound
                                    // to.
                                    _socket.SendTo(whoIsBytes, SocketFlags.None, new IPEndPoint(dataSource.ResolvedBroadcastAddress, dataSource.Port));
                                }
                                catch (Exception ex)
                                {
                                    // A send failure affects only this data source; the loop
                                    // continues with the next one.
                                    TraceUtil.Error(string.Format("SendWhoIs: cannot send WhoIs command for device id {0}, broadcast address {1}, port {2}, error: {3}", dataSource.DeviceId, dataSource.BroadcastAddress, dataSource.Port, ex.Message));
                                }
                        }
                    }
                    finally
                    {
                        if (tl)
                            Monitor.Exit(dataSource);
                    }
                }
        }

        /// <summary>
        /// Uses the configured broadcast address when present, which IPAddress.Parse may reject
        /// with an exception. Otherwise it derives a classful broadcast address from this host's
        /// IPv4 address. It leaves ResolvedBroadcastAddress null when the host has no usable
        /// address.
        /// </summary>
        private void ResolveBroadcastAddress(BacnetIpLiveDataSource dataSource)
        {
            if (!string.IsNullOrEmpty(dataSource.BroadcastAddress))
                dataSource.ResolvedBroadcastAddress = IPAddress.Parse(dataSource.BroadcastAddress);
            else
            {
                // The host's own address is found through a DNS lookup of its host name.
                string myAddress = Dns.GetHostName();
                IPHostEntry myHost = Dns.GetHostEntry(myAddress);
                if (myHost == null || myHost.AddressList.Length == 0)
                {
                    TraceUtil.Error("GetBroadcastAddress: this host does not have any IP addresses");
                    return;
                }
                // The loop keeps the last IPv4 address in the list and traces a warning for each
                // candidate it passes.
                IPAddress myIPAddress = null;
                foreach (IPAddress address in myHost.AddressList)
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        myIPAddress = address;
                        TraceUtil.Warning(string.Format("GetBroadcastAddress: this host may have multiple IP addresses, selected {0}", myIPAddress.ToString()));
                    }
                if (myIPAddress == null)
                {
                    TraceUtil.Error("GetBroadcastAddress: this host does not have IPv4 address");
                    return;
                }

                //try to guess broadcast address
                byte[] ipBytes = myIPAddress.GetAddressBytes();
                uint ipBytesU = (uint)(((uint)ipBytes[ 0]<<24) + ((uint)ipBytes[1]<<16) + ((uint)ipBytes[2]<<8) + ipBytes[3]);
                if ((ipBytesU & 0x80000000) == 0)
                    //class A
                    dataSource.ResolvedBroadcastAddress = new IPAddress(SwapBytes(((long)ipBytesU & 0xFF000000) | 0x00FFFFFF));
                else if ((ipBytesU & 0xC0000000) == 0x80000000)
                    //class B
                    dataSource.ResolvedBroadcastAddress = new IPAddress(SwapBytes(((long)ipBytesU & 0xFFFF0000) | 0x0000FFFF));
                else if ((ipBytesU & 0xE0000000) == 0xC0000000)
                    //class C
                    dataSource.ResolvedBroadcastAddress = new IPAddress(SwapBytes(((long)ipBytesU & 0xFFFFFF00) | 0x000000FF));
                else if ((ipBytesU & 0xF0000000) == 0xE0000000)
                    //class D
                    dataSource.ResolvedBroadcastAddress = new IPAddress(SwapBytes(((long)ipBytesU & 0xF0000000) | 0x0FFFFFFF));
                else //class E
                    dataSource.ResolvedBroadcastAddress = new IPAddress(0xFFFFFFFF);

                // Logged as a warning because a guessed broadcast address may not match the real
                // subnet mask.
                TraceUtil.Warning(string.Format("GetBroadcastAddress: broadcast address was not specified for device {0}, using {1}",
                    dataSource.DeviceId, dataSource.ResolvedBroadcastAddress.ToString()));
            }
        }

        /// <summary>
        /// Reverses the four low bytes: a big-endian packed address is turned into the byte order
        /// IPAddress(long) expects, where the lowest byte is the first octet. For example,
        /// 0xC0A801FF becomes 0xFF01A8C0.
        /// </summary>
        private static long SwapBytes(long value)
        {
            return (value >> 24) + ((value & 0xFF0000) >> 8) + ((value & 0xFF00) << 8) + ((value & 0xFF) << 24);
        }

        public void SendQueues()
        {
            //run this method from timer: send all pending requests of all data sources
            List<KeyValuePair<IPEndPoint, byte[][]>> requestList = new List<KeyValuePair<IPEndPoint, byte[][]>>();

            //collect all requests
            lock (_dataSourceMap)
                foreach (BacnetIpLiveDataSource dataSource in _dataSourceMap.Values)
                    //only send request if device was resolved by source address
                    if (dataSource.IsDeviceResolved)
                        requestList.Add(new KeyValuePair<IPEndPoint, byte[][]>(dataSource.DeviceEp, dataSource.FlushOutputQueue()));

            // Sending happens after the map lock is released, so slow socket I/O does not block
            // receive processing or data source registration.
            foreach (KeyValuePair<IPEndPoint, byte[][]> request in requestList)
            {
                //device must be resolved already, we check this in the previous loop
                if (request.Key != null)
                {
                    // The try wraps the whole packet loop, so the first failed send skips that
                    // device's remaining packets, which were already flushed from its queue and
                    // are lost.
                    try
                    {
                        foreach (byte[] packet in request.Value)
                            _socket.SendTo(packet, packet.Length, SocketFlags.None, request.Key);
                    }
                    catch (Exception exc)
                    {
                        // The count in the message is every packet flushed for that device, not
                        // only the ones that failed.
                        TraceUtil.Warning(string.Format("SendApdu: cannot send {0} requests to device {1}, socket error. {2}", request.Value.Length, request.Key, exc.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Only fills the output queues of resolved data sources; nothing is sent until SendQueues
        /// is called afterwards.
        /// </summary>
        public void PrepareSubscriptionRequests()
        {
            //find subscriptions due for transmission on all data sources, re-populate output queues
            //output queues will be sent next time timer expires
            lock (_dataSourceMap)
                foreach (BacnetIpLiveDataSource dataSource in _dataSourceMap.Values)
                    if (dataSource.IsDeviceResolved)
                        dataSource.PrepareSubscriptionRequests();
        }

        #endregion
    }
}
