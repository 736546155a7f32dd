/*
 * Modbus TCP form of the live data source. It reads its port, address and ping flag from its
 * configuration element, builds TCP read and write requests with the configured byte order, and is
 * registered with the shared dispatcher while open. Responses come back from the connection
 * through ProcessResponse and are matched by transaction id.
 */
using MisaLio.Common;
using MisaLio.Server.Diagnostics;
using System;
using System.Linq;

namespace MisaLio.Server.DataSource.Modbus
{
    class ModbusTcpLiveDataSource : ModbusLiveDataSourceBase
    {
        public int Port
        {
            get
            {
                // The as-cast yields null for any other element type, and this access then throws.
                return (_configurationElement as ModbusTcpLiveDataConfigurationElement).IpPort;
            }
        }

        public string Address
        {
            get
            {
                return (_configurationElement as ModbusTcpLiveDataConfigurationElement).IpAddress;
            }
        }

        public bool UsePing
        {
            get
            {
                return (_configurationElement as ModbusTcpLiveDataConfigurationElement).UsePing;
            }
        }

        protected override void InternalOpen()
        {
            TraceUtil.Verbose("InternalOpen: data source {0}", _configurationElement.Name);
            base.InternalOpen();
            // Registered after the base open, so the connection starts polling this source only
            // once the base open has run.
            ModbusTcpDispatcher.Dispatcher.AddDataSource(this);
            TraceUtil.Verbose("InternalOpen: data source {0} success", _configurationElement.Name);
        }

        protected override void InternalClose()
        {
            TraceUtil.Verbose("InternalClose: data source {0}", _configurationElement.Name);
            // Unregistered first, so the connection stops taking requests from this source before
            // the base close runs.
            ModbusTcpDispatcher.Dispatcher.RemoveDataSource(this);
            base.InternalClose();
            TraceUtil.Verbose("InternalClose: data source {0} done", _configurationElement.Name);
        }

        protected override ReadRequest CreateReadRequest(ModbusRegisterTypes registerType, ushort address, TypeCode typeCode)
        {
            return new ModbusTcpReadRequest(registerType, address, typeCode, _configurationElement.ByteOrderingMode);
        }

        protected override WriteRequest CreateWriteRequest(ModbusRegisterTypes registerType, ushort address, TypedValue value)
        {
            return new ModbusTcpWriteRequest(registerType, address, value, _configurationElement.ByteOrderingMode);
        }

        /// <summary>
        /// Looks for the request with this transaction id in the read queue, then the write queue,
        /// then the update queue, each under its own lock, and remembers which queue matched.
        /// Example: a reply with id 42 that is missing from the read queue but present in the write
        /// queue goes to the base class as a write response. A reply with no matching id in any
        /// queue is dropped without a log entry.
        /// </summary>
        public void ProcessResponse(Byte[] buffer, int dataOffset, int dataLength, ushort txnId)
        {
            RequestBase request = null;
            RequestQueueType type = RequestQueueType.Read;
            lock (_readRequests)
            {
                request = _readRequests.FirstOrDefault(o => ((ModbusTcpReadRequest)o).TxnId == txnId);
            }
            if (request == null)
            {
                type = RequestQueueType.Write;
                lock (_writeRequests)
                {
                    request = _writeRequests.FirstOrDefault(o => ((ModbusTcpWriteRequest)o).TxnId == txnId);
                }
            }
            if (request == null)
            {
                type = RequestQueueType.Update;
                lock (_updateRequests)
                {
                    request = _updateRequests.FirstOrDefault(o => ((ModbusTcpReadRequest)o).TxnId == txnId);
                }
            }
            if (request != null)
            {
                base.ProcessResponse(request, type, buffer, dataOffset, dataLength);
            }
        }
    }
}
