using System.Configuration;

namespace MisaLio.Server.DataSource.Modbus
{
    /// <summary>
    /// Configuration settings shared by Modbus data sources; times are in milliseconds.
    /// </summary>
    public abstract class ModbusLiveDataConfigurationElementBase : DataSourceConfigurationElementBase
    {
        static ConfigurationProperty _unitId;
        static ConfigurationProperty _useAsyncRequests;
        static ConfigurationProperty _updateRate;
        static ConfigurationProperty _updateFailureTimeout;
        static ConfigurationProperty _readFailureTimeout;
        static ConfigurationProperty _writeFailureTimeout;
        static ConfigurationProperty _maxRegistersPerRequest;
        static ConfigurationProperty _byteOrderingMode;

        protected static void InitializeModbusBase()
        {
            InitializeBase();
            _unitId = new ConfigurationProperty("unitId", typeof(int), null, ConfigurationPropertyOptions.None);
            _useAsyncRequests = new ConfigurationProperty("useAsyncRequests", typeof(bool), null, ConfigurationPropertyOptions.None);
            _updateRate = new ConfigurationProperty("updateRate", typeof(int), null, ConfigurationPropertyOptions.None);
            _updateFailureTimeout = new ConfigurationProperty("updateFailureTimeout", typeof(int), null, ConfigurationPropertyOptions.None);
            _readFailureTimeout = new ConfigurationProperty("readFailureTimeout", typeof(int), null, ConfigurationPropertyOptions.None);
            _writeFailureTimeout = new ConfigurationProperty("writeFailureTimeout", typeof(int), null, ConfigurationPropertyOptions.None);
            _maxRegistersPerRequest = new ConfigurationProperty("maxRegistersPerRequest", typeof(int), null, ConfigurationPropertyOptions.None);
            _byteOrderingMode = new ConfigurationProperty("byteOrderingMode", typeof(ByteOrderingModes), null, ConfigurationPropertyOptions.None);
            _properties.Add(_unitId);
            _properties.Add(_useAsyncRequests);
            _properties.Add(_updateRate);
            _properties.Add(_updateFailureTimeout);
            _properties.Add(_readFailureTimeout);
            _properties.Add(_writeFailureTimeout);
            _properties.Add(_maxRegistersPerRequest);
            _properties.Add(_byteOrderingMode);
        }

        [ConfigurationProperty("unitId", IsRequired = false)]
        public int UnitId
        {
            get { return (this[_unitId] == null) ? 1 : (int)this[_unitId]; }
            set { this[_unitId] = value; }
        }

        [ConfigurationProperty("useAsyncRequests", IsRequired = false)]
        public bool UseAsyncRequests
        {
            get { return (this[_useAsyncRequests] == null) ? false : (bool)this[_useAsyncRequests]; }
            set { this[_useAsyncRequests] = value; }
        }

        [ConfigurationProperty("updateRate", IsRequired = false)]
        public int UpdateRate
        {
            get { return (this[_updateRate] == null) ? 1000 : (int)this[_updateRate]; }
            set { this[_updateRate] = value; }
        }

        [ConfigurationProperty("updateFailureTimeout", IsRequired = false)]
        public int UpdateFailureTimeout
        {
            get { return (this[_updateFailureTimeout] == null) ? 2000 : (int)this[_updateFailureTimeout]; }
            set { this[_updateFailureTimeout] = value; }
        }

        [ConfigurationProperty("readFailureTimeout", IsRequired = false)]
        public int ReadFailureTimeout
        {
            get { return (this[_readFailureTimeout] == null) ? 2000 : (int)this[_readFailureTimeout]; }
            set { this[_readFailureTimeout] = value; }
        }

        [ConfigurationProperty("writeFailureTimeout", IsRequired = false)]
        public int WriteFailureTimeout
        {
            get { return (this[_writeFailureTimeout] == null) ? 2000 : (int)this[_writeFailureTimeout]; }
            set { this[_writeFailureTimeout] = value; }
        }

        [ConfigurationProperty("maxRegistersPerRequest", IsRequired = false)]
        public int MaxRegistersPerRequest
        {
            get { return (this[_maxRegistersPerRequest] == null) ? 125 : (int)this[_maxRegistersPerRequest]; }
            set { this[_maxRegistersPerRequest] = value; }
        }

        [ConfigurationProperty("byteOrderingMode", IsRequired = false)]
        public ByteOrderingModes ByteOrderingMode
        {
            get { return (this[_byteOrderingMode] == null) ? ByteOrderingModes.Hbhw : (ByteOrderingModes)this[_byteOrderingMode]; }
            set { this[_byteOrderingMode] = value; }
        }
    }
}
