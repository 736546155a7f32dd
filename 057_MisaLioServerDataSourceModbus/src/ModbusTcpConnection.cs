/*
 * Keeps one TCP link to a Modbus TCP server at a single address and port, and carries the traffic
 * for each data source registered on it under its unit id. Open parses the address, connects and
 * starts a background refresh thread. That thread reconnects after a drop, drains pending requests
 * from the data sources into framed packets, and sends a ping when idle. Received bytes collect in
 * one shared buffer through a chain of asynchronous reads. ReadCallback cuts complete packets out
 * of that buffer, and ProcessBuffer hands each one to the data source with the matching unit id.
 * Socket, buffer position and refresh thread are guarded by locking the connection object, and the
 * data source map by locking the map itself.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.DataSource.Modbus
{
    /// <summary>
    /// Manages a physical connection to a server and multiple logical connections to slaves (data sources) which sits behind the server.
    /// </summary>
    class ModbusTcpConnection
    {
        ///// <summary>
        ///// key - slave unit id, value - "controlled"" data source
        ///// </summary>
        Dictionary<byte, ModbusTcpLiveDataSource> _dataSourceMap = new Dictionary<byte, ModbusTcpLiveDataSource>();
        /// <summary>
        /// Size of the receive buffer; a whole packet must fit in it, and MaxPacketLength is this
        /// size minus the header.
        /// </summary>
        const int RecvBufferSize = 16000;
        /// <summary>
        /// Bytes in the MBAP header: transaction id (2), protocol id (2), length (2) and unit id
        /// (1), so the PDU starts at offset 7.
        /// </summary>
        const int MbapHeaderLength = 7;
        /// <summary>
        /// Largest packet body accepted: 16000 - 7 = 15993, so header plus body exactly fills the
        /// receive buffer.
        /// </summary>
        const int MaxPacketLength = 15993;
        /// <summary>
        /// This single delegate is passed to every BeginReceive; the connection itself travels as
        /// the async state because ReadCallback is static.
        /// </summary>
        AsyncCallback _readCallback = new AsyncCallback(ReadCallback);
        byte[] _recvBuf = new byte[RecvBufferSize];
        /// <summary>
        /// Number of unconsumed bytes at the start of _recvBuf; each new read appends at this
        /// offset, and the offset goes back to 0 whenever the socket is destroyed.
        /// </summary>
        int _recvPos = 0;
        /// <summary>
        /// Manual-reset, so once StopRefreshThread sets it, it stays signaled and every later wait
        /// in RefreshThread returns at once.
        /// </summary>
        protected EventWaitHandle _shutDown = new EventWaitHandle(false, EventResetMode.ManualReset);
        Socket _socket;
        object _txnLock = new object();
        /// <summary>
        /// Last transaction id handed out; GetNextTxnId increments before returning, so the first
        /// id used is 2.
        /// </summary>
        ushort _txnId = 1;
        IPAddress _ipAddress;
        int _port;
        Thread _refreshThread;
        /// <summary>
        /// Milliseconds between refresh loop passes when the previous pass sent nothing.
        /// </summary>
        const int _refreshThreadInterval = 10;
        /// <summary>
        /// Minimum time in milliseconds between two pings.
        /// </summary>
        const int _pingInterval = 5000;
        /// <summary>
        /// Minimum time in milliseconds between reconnect attempts.
        /// </summary>
        const int _reconnectInterval = 1000;
        /// <summary>
        /// StopRefreshThread joins in slices of this many milliseconds and aborts the thread after
        /// _closeWaitTimeout milliseconds in total.
        /// </summary>
        const int _closeWaitInterval = 10;
        const int _closeWaitTimeout = 10000;

        public override string ToString()
        {
            return String.Format("ModbusTcpConnection {0}:{1}", _ipAddress, _port);
        }

        /// <summary>
        /// The dispatcher closes and drops this connection when the count reaches 0 after a
        /// removal.
        /// </summary>
        public int DataSourceCount
        {
            get
            {
                return _dataSourceMap.Count;
            }
        }

        /// <summary>
        /// Returns ids from 1 to 65535 in turn and never 0: after 65534 it returns 65535, and after
        /// 65535 it wraps to 1. The lock stops the refresh thread and other callers from getting
        /// the same id.
        /// </summary>
        internal ushort GetNextTxnId()
        {
            lock (_txnLock)
            {
                return (ushort)((_txnId != ushort.MaxValue) ? ++_txnId : (_txnId = 1));
            }
        }

        /// <summary>
        /// Keyed by unit id, so a second data source with the same unit id on this connection is
        /// ignored and the first one keeps getting the responses.
        /// </summary>
        internal void AddDataSource(ModbusTcpLiveDataSource dataSource)
        {
            lock (_dataSourceMap)
            {
                if (!_dataSourceMap.ContainsKey(dataSource.UnitId))
                {
                    _dataSourceMap.Add(dataSource.UnitId, dataSource);
                }
            }
        }

        /// <summary>
        /// Removes whatever source is registered under this unit id, even if it is a different
        /// object from the one passed in.
        /// </summary>
        internal void RemoveDataSource(ModbusTcpLiveDataSource dataSource)
        {
            lock (_dataSourceMap)
            {
                if (_dataSourceMap.ContainsKey(dataSource.UnitId))
                {
                    _dataSourceMap.Remove(dataSource.UnitId);
                }
            }
        }

        /// <summary>
        /// Loop of the background thread, which runs until _shutDown is set. With no socket it
        /// calls ReOpen at most once per _reconnectInterval; lastReconnect is stamped on every
        /// connected pass, so the first attempt after a drop comes about 1000 ms later. With a
        /// socket it sends pending requests and loops again without waiting if any went out.
        /// Otherwise it pings once more than 5000 ms have passed since the last ping, and the first
        /// idle pass pings at once. Exceptions are logged so that the thread keeps running.
        /// </summary>
        void RefreshThread()
        {
            DateTime lastReconnect = DateTime.MinValue;
            DateTime lastSend = DateTime.MinValue;
            var waitTime = _refreshThreadInterval;
            while (!_shutDown.WaitOne(waitTime, false))
            {
                waitTime = _refreshThreadInterval;
                var timestamp = DateTime.UtcNow;
                try
                {
                    if (_socket == null)
                    {
                        if (timestamp.Subtract(lastReconnect).TotalMilliseconds > _reconnectInterval)
                        {
                            ReOpen();
                            lastReconnect = timestamp;
                        }
                    }
                    else
                    {
                        lastReconnect = timestamp;
                        if (SendRequests() > 0)
                        {
                            waitTime = 0;
                        }
                        else
                        {
                            if (timestamp.Subtract(lastSend).TotalMilliseconds > _pingInterval)
                            {
                                SendPing();
                                lastSend = timestamp;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    TraceUtil.Error("RefreshThread: unexpected error. {0}", e.ToString());
                }
            }
        }

        /// <summary>
        /// Starts the refresh thread only if none is recorded, and the lock makes concurrent calls
        /// create at most one thread.
        /// </summary>
        void StartRefreshThread()
        {
            lock (this)
            {
                if (_refreshThread == null)
                {
                    _refreshThread = new Thread(RefreshThread);
                    _refreshThread.Start();
                }
            }
        }

        /// <summary>
        /// Takes the thread reference out under the lock so that a concurrent call sees null and
        /// returns. It then signals _shutDown and joins in 10 ms slices, aborting the thread after
        /// 10000 ms.
        /// </summary>
        void StopRefreshThread()
        {
            Thread refreshThread;
            lock (this)
            {
                refreshThread = _refreshThread;
                _refreshThread = null;
            }
            if (refreshThread != null)
            {
                _shutDown.Set();
                var timestamp = DateTime.UtcNow;
                try
                {
                    while (!refreshThread.Join(_closeWaitInterval))
                    {
                        if (DateTime.UtcNow.Subtract(timestamp).TotalMilliseconds >= _closeWaitTimeout)
                        {
                            TraceUtil.Warning("StopRefreshThread: aborting thread, has been waiting {0} ms", _closeWaitTimeout);
                            refreshThread.Abort();
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    TraceUtil.Error("StopRefreshThread: unexpected error. {0}", e.ToString());
                }
            }
        }

        /// <summary>
        /// Notifies every registered data source before a new socket is created; the refresh thread
        /// calls this whenever the socket is null.
        /// </summary>
        public void ReOpen()
        {
            lock (_dataSourceMap)
            {
                foreach (var dataSource in _dataSourceMap.Values)
                {
                    dataSource.NotifyReset();
                }
            }
            CreateSocket();
        }

        /// <summary>
        /// Connects synchronously while holding the connection lock, then starts the first
        /// asynchronous read at _recvPos. On any failure the socket is closed and left null, which
        /// makes the refresh thread retry through ReOpen. Does nothing if a socket already exists.
        /// </summary>
        void CreateSocket()
        {
            lock (this)
            {
                if (_socket == null)
                {
                    try
                    {
                        _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        _socket.Connect(_ipAddress, _port);
                        // Starts the read chain; each ReadCallback starts the next read.
                        _socket.BeginReceive(_recvBuf, _recvPos, _recvBuf.Length - _recvPos, SocketFlags.None, _readCallback, this);
                    }
                    catch (Exception e)
                    {
                        if (_socket != null)
                        {
                            _socket.Close();
                        }
                        _socket = null;
                        TraceUtil.Error("CreateSocket: cannot open TCP connection on port {0}, address {1}. Check that no other application is listening on this port. {2}", _port, _ipAddress, e.Message);
                    }
                }
            }
            TraceUtil.Info("CreateSocket: success, address {0} port {1}", _ipAddress, _port);
        }

        /// <summary>
        /// Resets _recvPos along with the close, so a partial packet from the old connection is not
        /// joined to bytes from the next one. The null _socket makes RefreshThread reconnect and
        /// stops ReadCallback from starting new reads.
        /// </summary>
        void DestroySocket()
        {
            lock (this)
            {
                if (_socket != null)
                {
                    try
                    {
                        _socket.Close();
                    }
                    catch (Exception e)
                    {
                        TraceUtil.Error("Connection.Close: cannot close connection. {0}", e.Message);
                    }
                    finally
                    {
                        _socket = null;
                        _recvPos = 0;
                    }
                }
            }
        }

        /// <summary>
        /// An address that cannot be parsed returns before the port is stored or the thread is
        /// started, so this connection never connects. If only the first connect fails, the refresh
        /// thread started here keeps retrying.
        /// </summary>
        public void Open(string address, int port)
        {
            try
            {
                _ipAddress = IPAddress.Parse(address);
            }
            catch (FormatException fe)
            {
                TraceUtil.Error("Connection.Open: cannot convert string {0} to IP address, invalid IP/IPv6 address format. {1}", address, fe.Message);
                return;
            }
            catch (Exception e)
            {
                TraceUtil.Error("Connection.Open: cannot convert string {0} to IP address. {1}", address, e.Message);
                return;
            }
            _port = port;
            CreateSocket();
            StartRefreshThread();
        }

        /// <summary>
        /// Stops the refresh thread before destroying the socket; in the other order the thread
        /// could see the null socket and open a new one.
        /// </summary>
        public void Close()
        {
            StopRefreshThread();
            DestroySocket();
        }

        /// <summary>
        /// Handles the completion of one asynchronous read. Under the connection lock it appends
        /// the new bytes, then lets ProcessBuffer consume one packet at a time from the buffer
        /// start and moves the rest down. Example: with 20 bytes available and a first packet of 12
        /// bytes, 8 bytes are copied to offset 0 and _recvPos becomes 8. A return of 0 means the
        /// next packet is incomplete. A zero-length read means the server closed the connection,
        /// and the socket is destroyed. In every case a new read then starts at _recvPos, unless
        /// the socket is gone.
        /// </summary>
        static void ReadCallback(IAsyncResult ar)
        {
            var connection = ar.AsyncState as ModbusTcpConnection;
            if (connection == null)
            {
                TraceUtil.Error("ReadCallback: unexpected error, async callback object is empty");
                return;
            }
            try
            {
                lock (connection)
                {
                    if (connection._socket != null)
                    {
                        var recvLen = connection._socket.EndReceive(ar);
                        if (recvLen > 0)
                        {
                            // _recvPos now counts all buffered bytes, including leftovers from
                            // earlier reads.
                            var availLen = connection._recvPos += recvLen;
                            while (availLen > 0)
                            {
                                var procLen = connection.ProcessBuffer(availLen); 
                                if (procLen <= 0)
                                {
                                    break;
                                }
                                // shift data to the beginning of buffer
                                var remLen = availLen - procLen;
                                if (remLen > 0)
                                {
                                    Buffer.BlockCopy(connection._recvBuf, procLen, connection._recvBuf, 0, remLen);
                                }
                                connection._recvPos -= procLen;
                                availLen = remLen;
                            }
                        }
                        else
                        {
                            connection.DestroySocket();
                        }
                    }
                    else
                    {
                        TraceUtil.Info("ReadCallback: {0}, no socket, probably due to connection shutdown", connection.ToString());
                    }
                }
            }
            catch (ModbusException e)
            {
                TraceUtil.Error("ReadCallback: {0}, cannot process data, {1}", connection.ToString(), e.Message);
            }
            catch (ObjectDisposedException)
            {
                // connection.Close() disposed the receiving socket during EndReceive() call
                TraceUtil.Info("ReadCallback: {0}, socket disposed, probably due to connection shutdown", connection.ToString());
            }
            catch (Exception e)
            {
                TraceUtil.Error("ReadCallback: {0}, cannot process data, {1}", connection.ToString(), e.ToString());
            }
            // This step also runs after a processing error, so one bad packet does not stop
            // further reads.
            try
            {
                lock (connection)
                {
                    if (connection._socket != null)
                    {
                        // Only the free space after the leftover bytes is offered to the read.
                        connection._socket.BeginReceive(connection._recvBuf, connection._recvPos,
                            connection._recvBuf.Length - connection._recvPos, SocketFlags.None, 
                            connection._readCallback, connection);
                    }
                    else
                    {
                        TraceUtil.Info("ReadCallback: {0}, no socket, probably due to connection shutdown", connection.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                TraceUtil.Error("ReadCallback: {0}, cannot start reading. Closing socket. {1}", connection.ToString(), e.Message);
                connection.DestroySocket();
                return;
            }
        }

        // returns the number of bytes of a parsed and processed packet
        int ProcessBuffer(int bufferLength)
        {
            // is the packet complete?
            if (bufferLength < MbapHeaderLength)
            {
                // wait for more data
                return 0;
            }
            // ProcessBuffer returns 0 to wait for more data, the packet size when it consumed one
            // packet, and bufferLength to drop everything buffered. A protocol id other than 0
            // takes that last path.
            var proto = (ushort)((_recvBuf[2] << 8) + _recvBuf[3]);
            if (proto != 0)
            {
                TraceUtil.Warning("ProcessBuffer: received a response with protocol {0} address {1}, but this protocol is not supported. Ignored. Cleaned up receive buffer.", proto, _ipAddress);
                return bufferLength;
            }
            // The length field counts the unit id plus the PDU; a length of 6 gives packetLen 5,
            // and the whole packet spans 7 + 5 = 12 bytes.
            var packetLen = (_recvBuf[4] << 8) + _recvBuf[5] - 1; // minus unit id byte
            var unitId = _recvBuf[6];
            ModbusTcpLiveDataSource dataSource = null;
            lock (_dataSourceMap)
            {
                if (_dataSourceMap.ContainsKey(unitId))
                {
                    dataSource = _dataSourceMap[unitId];
                }
                else
                {
                    // For an unknown unit it still waits until the packet is complete so it can be
                    // skipped exactly. An oversized length is not waited for, and the Min below
                    // drops no more than what is buffered.
                    if (MbapHeaderLength + packetLen > bufferLength && packetLen <= MaxPacketLength)
                    {
                        // wait for more data
                        return 0;
                    }
                    TraceUtil.Warning("ProcessBuffer: received a response from unit id {0}, address {1}, but there is no data source for this slave. Ignored.", unitId, _ipAddress);
                    // slave not found, cleanup the buffer
                    return Math.Min(MbapHeaderLength + packetLen, bufferLength);
                }
            }
            // Same wait-or-drop rule for a known unit: a length over MaxPacketLength could never
            // fit in the buffer, so everything buffered is dropped instead of being waited on.
            if (MbapHeaderLength + packetLen > bufferLength)
            {
                if (packetLen > MaxPacketLength)
                {
                    TraceUtil.Warning("ProcessBuffer: received a response from unit {0}, address {1}, packet length is {2} - too large. Ignored. Cleaned up receive buffer.", unitId, _ipAddress, packetLen);
                    return bufferLength;
                }
                else
                {
                    // wait for more data
                    return 0;
                }
            }
            var txnId = (ushort)((_recvBuf[0] << 8) + _recvBuf[1]);
            try
            {
                // The data source gets the buffer with the PDU offset and length, and matches the
                // response to its request by transaction id.
                dataSource.ProcessResponse(_recvBuf, MbapHeaderLength, packetLen, txnId);
            }
            catch (Exception e)
            {
                // the packet is consumed either way, so a bad one is not processed again
                TraceUtil.Error("ProcessBuffer: {0}, cannot process the response of unit {1}, {2}", ToString(), unitId, e.Message);
            }
            return MbapHeaderLength + packetLen;
        }

        /// <summary>
        /// Sends a keep-alive read-coils request only when every data source has UsePing set and
        /// none has unanswered requests; a single source that fails either test skips the ping. The
        /// ping goes to unit id 0, so unless some data source uses unit id 0, ProcessBuffer logs
        /// the reply as unknown and drops it.
        /// </summary>
        public void SendPing()
        {
            lock (_dataSourceMap)
            {
                foreach (var dataSource in _dataSourceMap.Values)
                {
                    lock (dataSource)
                    {
                        if (!dataSource.UsePing)
                        {
                            return; // all data sources should use the same setting
                        }
                        if (dataSource.HasUnansweredRequests)
                        {
                            return;
                        }
                    }
                }
            }
            var buffer = new Byte[12]; // MBAP header + subset of FC1 request (6 bytes)
            var txnId = GetNextTxnId();
            buffer[0] = (byte)(txnId >> 8); buffer[1] = (byte)(txnId & 0xff);
            buffer[2] = buffer[3] = 0;
            // Length 6 = unit id byte + function code + 2-byte start address + 2-byte quantity.
            buffer[4] = 0; buffer[5] = 6;
            buffer[6] = 0; // unit id
            buffer[7] = 0x01; // function: read coils
            // Start address 0x0000 and quantity 0x0001, so one coil is read.
            buffer[8] = 0x00;
            buffer[9] = 0x00;
            buffer[10] = 0x00;
            buffer[11] = 0x01;
            try
            {
                lock (this)
                {
                    if (_socket != null)
                    {
                        _socket.Send(buffer, buffer.Length, SocketFlags.None);
                    }
                }
            }
            catch (ArgumentNullException e)
            {
                TraceUtil.Warning("SendPing: cannot send ping, null socket. {0}", e.Message);
            }
            catch (ArgumentOutOfRangeException e)
            {
                TraceUtil.Warning("SendPing: cannot send ping, buffer size error. {0}", e.Message);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                TraceUtil.Warning("SendPing: cannot send ping, socket exception. {0}", e.Message);
            }
            catch (ObjectDisposedException e)
            {
                TraceUtil.Warning("SendPing: cannot send ping, socket was disposed, see previous errors. {0}", e.Message);
            }
        }

        /// <summary>
        /// Drains every pending request from all data sources while holding the map lock and each
        /// source's lock. Each request gets a fresh transaction id and its source's unit id, so
        /// that the response can be matched later. The packets are then built and sent outside
        /// those locks. Returns the number sent, and a positive count makes RefreshThread loop
        /// again at once.
        /// </summary>
        public int SendRequests()
        {
            var requests = new List<DataSourceRequestPair>();
            lock (_dataSourceMap)
            {
                foreach (var ds in _dataSourceMap.Values)
                {
                    lock (ds)
                    {
                        while (true)
                        {
                            var request = ds.GetNextPendingRequest();
                            if (request == null)
                            {
                                break;
                            }
                            requests.Add(new DataSourceRequestPair(ds, request));
                            ((IModbusRequest)request).TxnId = GetNextTxnId();
                            ((IModbusRequest)request).UnitId = ds.UnitId;
                        }
                    }
                }
            }
            var sendCount = 0;
            foreach (var item in requests)
            {
                byte[] buffer = null;
                try
                {
                    // The first call, with a null buffer, only measures the PDU length, and the
                    // second writes the PDU at offset 7. Example: a 5-byte PDU gives a 12-byte
                    // packet with a length field of 6.
                    var len = item.Request.GetRequestBytes(null, 0, 0);
                    buffer = new byte[7 + len];
                    var txnId = ((IModbusRequest)item.Request).TxnId;
                    var lenHeader = (ushort)(len + 1);
                    buffer[0] = (byte)(txnId >> 8); buffer[1] = (byte)(txnId & 0xff);
                    buffer[2] = buffer[3] = 0;
                    buffer[4] = (byte)(lenHeader >> 8); buffer[5] = (byte)(lenHeader & 0xff);
                    buffer[6] = ((IModbusRequest)item.Request).UnitId;
                    item.Request.GetRequestBytes(buffer, 7, buffer.Length);
                }
                catch (Exception e)
                {
                    // A request that cannot be framed is logged and skipped, and the others are
                    // still sent.
                    ReportSendRequestsError("unexpected error while preparing request packet", item, buffer, e.ToString());
                    continue;
                }
                try
                {
                    lock (this)
                    {
                        if (_socket != null)
                        {
                            _socket.Send(buffer, buffer.Length, SocketFlags.None);
                            ++sendCount;
                        }
                        else
                        {
                            // should not happen, but just in case
                            TraceUtil.Warning("SendRequests: connection was closed, packet not sent.");
                        }
                    }
                }
                catch (ArgumentNullException e)
                {
                    ReportSendRequestsError("null socket", item, buffer, e.Message);
                    break;
                }
                catch (ArgumentOutOfRangeException e)
                {
                    ReportSendRequestsError("buffer size error", item, buffer, e.Message);
                    continue;
                }
                catch (SocketException e)
                {
                    // A socket error destroys the socket and ends this batch, and the refresh
                    // thread then reconnects.
                    ReportSendRequestsError("socket exception", item, buffer, e.Message);
                    DestroySocket();
                    break;
                }
                catch (ObjectDisposedException e)
                {
                    ReportSendRequestsError("socket was disposed, see previous errors", item, buffer, e.Message);
                    break;
                }
            }
            return sendCount;
        }

        /// <summary>
        /// Each part is null-checked so that logging a failure cannot throw; the unit id is printed
        /// as two hex digits.
        /// </summary>
        void ReportSendRequestsError(string hintMsg, DataSourceRequestPair item, byte[] buffer, string exceptionMessage)
        {
            TraceUtil.Error("SendRequests: cannot send request, {0}. Request: {1} to device {2} unit {3}, request bytes {4}. {5}",
                hintMsg,
                (item != null && item.Request != null) ? item.Request.ToString() : "NULL",
                (item != null && item.DataSource != null && item.DataSource.Address != null) ? item.DataSource.Address.ToString() : "NULL",
                (item != null && item.DataSource != null) ? item.DataSource.UnitId.ToString("X2") : "NULL",
                (buffer != null) ? TraceUtil.ByteArrayToString(buffer, 0, buffer.Length) : "NULL",
                exceptionMessage);
        }
    }
}
