/*
 * Pairs a pending request with the data source it came from, so that a failed send can be logged
 * with both.
 */
namespace MisaLio.Server.DataSource.Modbus
{
    class DataSourceRequestPair
    {
        public ModbusTcpLiveDataSource DataSource;
        public RequestBase Request;

        public DataSourceRequestPair(ModbusTcpLiveDataSource dataSource, RequestBase request)
        {
            DataSource = dataSource;
            Request = request;
        }
    }
}
