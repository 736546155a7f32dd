/*
 * Shares one ModbusTcpConnection among all data sources with the same address and port, through
 * the single static Dispatcher instance. Adding a source opens a connection for a new address-port
 * key and registers the source by unit id. Removing the last source on a key drops and closes that
 * connection. All map changes happen under a lock on the connection map.
 */
using System.Collections.Generic;

namespace MisaLio.Server.DataSource.Modbus
{
    class ModbusTcpDispatcher
    {
        // key - ip address, value - connection
        Dictionary<string, ModbusTcpConnection> _connectionMap = new Dictionary<string, ModbusTcpConnection>();
        public static ModbusTcpDispatcher Dispatcher = new ModbusTcpDispatcher();

        private ModbusTcpDispatcher()
        {
        }

        /// <summary>
        /// The key is the configured address text joined to the port by a colon, so two spellings
        /// of one host give two connections.
        /// </summary>
        private string GetDataSourceConnectionKey(ModbusTcpLiveDataSource dataSource)
        {
            return dataSource.Address + ":" + dataSource.Port.ToString();
        }

        public void AddDataSource(ModbusTcpLiveDataSource dataSource)
        {
            ModbusTcpConnection connection;
            var key = GetDataSourceConnectionKey(dataSource);
            lock (_connectionMap)
            {
                if (!_connectionMap.TryGetValue(key, out connection))
                {
                    connection = new ModbusTcpConnection();
                    connection.Open(dataSource.Address, dataSource.Port);
                    _connectionMap.Add(key, connection);
                }
                connection.AddDataSource(dataSource);
            }
        }

        public void RemoveDataSource(ModbusTcpLiveDataSource dataSource)
        {
            ModbusTcpConnection connection = null;
            var key = GetDataSourceConnectionKey(dataSource);
            lock (_connectionMap)
            {
                if (_connectionMap.TryGetValue(key, out connection))
                {
                    connection.RemoveDataSource(dataSource);
                    if (connection.DataSourceCount == 0)
                    {
                        _connectionMap.Remove(key);
                        connection.Close();
                    }
                }
            }
        }
    }
}
