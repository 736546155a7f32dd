/*
 * Runs BACnet/IP traffic for live data sources through one shared dispatcher. Each data source
 * registers with the static UdpListener when it is opened. The dispatcher keeps one
 * BacnetIpConnection per UDP port, so data sources configured with the same port share a
 * connection, and that connection is closed once its last data source leaves. A single background
 * thread starts with the first data source and stops when the map empties. On each 100 ms tick it
 * has each connection broadcast WhoIs at the configured interval, prepare subscription requests
 * and send its queues. Data sources build their own frames: unicast requests go into their output
 * queue, and WhoIs broadcasts are returned as byte arrays.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MisaLio.Server.DataSource;
using MisaLio.Server.Diagnostics;
using System.Net.Sockets;
using System.Net;

namespace MisaLio.Server.DataSource.Bacnet
{
    internal class BacnetIpDispatcher
    {

        private const int _refreshThreadInterval = 100; 
        private const int _closeWaitInterval = 10; // miliseconds
        private const int _closeWaitTimeout = 10;  // seconds

        private Thread _refreshThread = null;

        /// <summary>
        /// Keyed by UDP port. Access is guarded by locking the map itself, and the refresh thread
        /// takes that same lock on each pass.
        /// </summary>
        private Dictionary<int, BacnetIpConnection> _connectionMap = new Dictionary<int, BacnetIpConnection>();
        public static BacnetIpDispatcher UdpListener = new BacnetIpDispatcher();
        /// <summary>
        /// Manual reset, so once set it stays signaled until StartRefreshThread resets it, and
        /// every later wait returns at once.
        /// </summary>
        protected EventWaitHandle _shutDown = new EventWaitHandle(false, EventResetMode.ManualReset);

        private BacnetIpDispatcher()
        {
        }

        public void AddDataSource(BacnetIpLiveDataSource dataSource)
        {
            BacnetIpConnection bc;
            // Holding this lock makes the check-and-start of the refresh thread atomic with
            // respect to the stop done in RemoveDataSource.
            lock (this)
            {
                if (_refreshThread == null)
                    StartRefreshThread();
                lock (_connectionMap)
                {
                    // The socket is opened only for the first data source on a port, and later
                    // sources on that port join the existing connection.
                    if (!_connectionMap.TryGetValue(dataSource.Port, out bc))
                    {
                        bc = new BacnetIpConnection();
                        bc.Open(dataSource.Port);
                        _connectionMap.Add(dataSource.Port, bc);
                    }
                    bc.AddDataSource(dataSource);
                }
            }
        }

        public void RemoveDataSource(BacnetIpLiveDataSource dataSource)
        {
            BacnetIpConnection bc = null;
            int port = dataSource.Port;
            lock (_connectionMap)
            {
                if (_connectionMap.TryGetValue(port, out bc))
                {
                    bc.RemoveDataSource(dataSource);
                    // When the last data source on the port leaves, the socket is closed and the
                    // entry dropped, so a later AddDataSource on that port opens a fresh
                    // connection.
                    if (bc.DataSourceCount == 0)
                    {
                        bc.Close();
                        _connectionMap.Remove(port);
                    }
                }
            }
            lock (this)
            {
                // Stops the thread only once no port is left. The lock on this matches the one
                // AddDataSource holds while starting the thread.
                if (_connectionMap.Count == 0)
                    StopRefreshThread();
            }
        }

        private void RefreshThread()
        {
            // Because the clock starts with the thread, the first WhoIs goes out only after one
            // full interval, not on the first tick.
            DateTime lastWhoIs = DateTime.UtcNow;
            TimeSpan whoIsInterval = new TimeSpan(0, 0, 1); 
            // WaitOne returns true once _shutDown is set, which ends the loop. Otherwise it times
            // out after 100 ms and one pass runs.
            while (!_shutDown.WaitOne(_refreshThreadInterval, false))
            {
                DateTime now = DateTime.UtcNow;
                // The comparison is strictly greater. With a 1000 ms interval and 100 ms ticks, a
                // WhoIs goes out on the first tick past one second, so broadcasts land slightly
                // later than the exact interval.
                if (now.Subtract(lastWhoIs) > whoIsInterval)
                {
                    lock (_connectionMap)
                    {
                        foreach (BacnetIpConnection bc in _connectionMap.Values)
                            bc.SendWhois();
                    }
                    lastWhoIs = now;
                }
                lock (_connectionMap)
                {
                    foreach (BacnetIpConnection bc in _connectionMap.Values)
                    {
                        // Both calls run for every connection under the map lock, so no connection
                        // is added or removed in the middle of a pass.
                        bc.PrepareSubscriptionRequests();
                        bc.SendQueues();
                    }
                }

                // The interval is taken from whichever connection the dictionary enumerates first,
                // and it applies from the next pass. With 5000 configured, later WhoIs broadcasts
                // are spaced about 5 seconds apart.
                lock (_connectionMap)
                {
                    if (_connectionMap.Values.Count > 0)
                    {
                        var enumerator = _connectionMap.Values.GetEnumerator();
                        if (enumerator.MoveNext())
                        {
                            BacnetIpConnection firstBacnetIpConnection = enumerator.Current;
                            if (firstBacnetIpConnection != null)
                            {
                                BacnetIpLiveDataConfigurationSection configurationSection = firstBacnetIpConnection.ConfigurationSection;
                                if (configurationSection != null)
                                    whoIsInterval = new TimeSpan(0, 0, 0, 0, configurationSection.WhoIsInterval);
                            }
                        }
                    }
                }
            }
        }

        private void StartRefreshThread()
        {
            if (_refreshThread != null)
                return;
            // Clears a Set left by a previous stop, which would otherwise end the new thread on
            // its first wait.
            _shutDown.Reset();
            _refreshThread = new Thread(RefreshThread);
            _refreshThread.Start();
        }

        private void StopRefreshThread()
        {
            if (_refreshThread == null)
                return;
            // Signals the loop to exit, then joins in 10 ms slices until the thread ends or 10
            // seconds pass, after which the thread is aborted.
            _shutDown.Set();
            DateTime t0 = DateTime.UtcNow;
            try
            {
                while (_refreshThread != null)
                {
                    if (_refreshThread.Join(_closeWaitInterval))
                        break;
                    DateTime t1 = DateTime.UtcNow;
                    if (t1.Subtract(t0) >= new TimeSpan(0, 0, _closeWaitTimeout))
                    {
                        TraceUtil.Warning("StopRefreshThread: aborting thread, has been waiting {0} sec", _closeWaitTimeout);
                        _refreshThread.Abort();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                TraceUtil.Error("StopRefreshThread: unexpected error. {0}", ex.ToString());
            }
            // Cleared in every outcome so that StartRefreshThread can start a new thread later.
            _refreshThread = null;
        }
    }


    internal class BacnetIpLiveDataSource: BacnetLiveDataSourceBase 
    {

        /// <summary>
        /// Null until the device's endpoint is resolved, and IsDeviceResolved tests only this
        /// field.
        /// </summary>
        public IPEndPoint DeviceEp = null;
        public IPAddress ResolvedBroadcastAddress = null;

        public int Port
        {
            get
            {
                return (_configurationElement as BacnetIpLiveDataConfigurationElement).IpPort;
            }
        }

        public string BroadcastAddress
        {
            get
            {
                return (_configurationElement as BacnetIpLiveDataConfigurationElement).BroadcastAddress;
            }
        }

        public override bool IsDeviceResolved 
        { 
            get 
            { 
                return (DeviceEp != null); 
            } 
        }

        public BacnetIpLiveDataConfigurationSection ConfigurationSection 
        { 
            get 
            { 
                return (BacnetIpLiveDataConfigurationSection)_configurationSection; 
            } 
        }

        protected override void InternalReset()
        {
            base.InternalReset();
            // A reset forgets the resolved endpoint, so the device must be resolved again.
            DeviceEp = null;
        }

        protected override void InternalOpen()
        {
            TraceUtil.Verbose("InternalOpen: data source {0}", _configurationElement.Name);
            base.InternalOpen();
            // Registration comes after the base open. It may open the UDP socket and start the
            // refresh thread.
            BacnetIpDispatcher.UdpListener.AddDataSource(this);
            TraceUtil.Verbose("InternalOpen: data source {0} success", _configurationElement.Name);
        }

        protected override void InternalClose()
        {
            TraceUtil.Verbose("InternalClose: data source {0}", _configurationElement.Name);
            // Unregistering first detaches this source from its connection before the endpoint is
            // cleared and the base close runs.
            BacnetIpDispatcher.UdpListener.RemoveDataSource(this);
            DeviceEp = null;
            base.InternalClose();
            TraceUtil.Verbose("InternalClose: data source {0} done", _configurationElement.Name);
        }

        protected override void SendApdu(Apdu apdu)
        {
            try
            {
                Bvlc bvlc;
                bvlc = new Bvlc();
                bvlc.Type = BvlcTypes.BACnetIP;
                bvlc.Function = BvlcFunctions.Unicast;
                Npdu npdu = new Npdu(NpduVersions.BACnetProtocolVersion1, NpduControls.ExpectingReply);
                // For a device reached through another network, the NPDU carries that device's
                // network number and MAC address. The hop count of 255 is the highest value a byte
                // holds.
                if (_deviceAddressPresent)
                {
                    npdu.DestinationPresent = true;
                    npdu.Dnet = _deviceNetworkId;
                    npdu.Dlen = (byte)_deviceMacAddress.Length;
                    npdu.Dadr = _deviceMacAddress;
                    npdu.HopCount = 255;
                }
                // The segment count of 0 and the 1476 size option are set on every request before
                // its length is measured.
                apdu.MaxResponseSegments = 0;
                apdu.MaxResponseSize = ResponseSizes.Up1476;
                // The BVLC length covers the whole frame, so all three parts are measured before
                // the buffer is allocated. They are then written in order, each write advancing
                // the offset.
                bvlc.BvlcLength = (ushort)(Bvlc.GetLength() + npdu.GetLength() + apdu.GetLength());
                byte[] buffer = new byte[bvlc.BvlcLength];
                int offset = 0;
                offset += bvlc.Write(buffer, 0, buffer.Length);
                offset += npdu.WriteHeaderAndAddressData(buffer, offset, buffer.Length);
                offset += apdu.WriteHeader(buffer, offset, buffer.Length);
                offset += apdu.WriteTaggedItems(buffer, offset, buffer.Length);
                // Only a fully built frame is queued. On any exception the error is logged and
                // nothing is queued.
                lock (_outputQueue)
                    _outputQueue.Enqueue(buffer);
            }
            catch (BacnetPacketException ex)
            {
                TraceUtil.Error("SendApdu: cannot build command {0} for data source {1}, packet error: {2}", apdu.ServiceChoice, _configurationElement.Name, ex.Message);
            }
            catch (Exception ex)
            {
                TraceUtil.Error("SendApdu: cannot build command {0} for data source {1}, unexpected error: {2}", apdu.ServiceChoice, _configurationElement.Name, ex.ToString());
            }
        }

        public override byte[] PrepareWhoIs()
        {
            byte[] buffer = null;
            try
            {
                Bvlc bvlc;
                bvlc = new Bvlc();
                bvlc.Type = BvlcTypes.BACnetIP;
                bvlc.Function = BvlcFunctions.BroadcastNpdu;
                Npdu npdu = new Npdu(NpduVersions.BACnetProtocolVersion1, NpduControls.DestinationSpecifier);
                // A DNET of 0xFFFF with a zero-length address is a BACnet global broadcast, which
                // reaches every network.
                npdu.Dnet = 0xFFFF;
                npdu.Dlen = 0;
                npdu.HopCount = 255;
                Apdu apdu = new Apdu();
                apdu.Type = PduTypes.UnconfirmedServiceRequest;
                apdu.ServiceChoice = ApduServices.WhoIs;
                apdu.TaggedItems = new List<TaggedItem>();
                // The low and high limits both equal DeviceId, so only the device with that
                // instance number is asked to answer.
                apdu.TaggedItems.Add(new DeviceInstanceLowTaggedItem(DeviceId));
                apdu.TaggedItems.Add(new DeviceInstanceHighTaggedItem(DeviceId));
                bvlc.BvlcLength = (ushort)(Bvlc.GetLength() + npdu.GetLength() + apdu.GetLength());
                buffer = new byte[bvlc.BvlcLength];
                int offset = 0;
                offset += bvlc.Write(buffer, 0, buffer.Length);
                offset += npdu.WriteHeaderAndAddressData(buffer, offset, buffer.Length);
                offset += apdu.WriteHeader(buffer, offset, buffer.Length);
                offset += apdu.WriteTaggedItems(buffer, offset, buffer.Length);
                return buffer;
            }
            catch (BacnetPacketException ex)
            {
                TraceUtil.Error("PrepareWhoIs: cannot build WhoIs command for data source {0}, packet error: {1}", _configurationElement.Name, ex.Message);
                // Null tells the caller there is no frame to send.
                return null;
            }
            catch (Exception ex)
            {
                TraceUtil.Error("PrepareWhoIs: cannot build WhoIs command for data source {0}, unexpected error: {1}", _configurationElement.Name, ex.ToString());
                return null;
            }
        }

    }



}
