/*
 * Declares the Modbus settings of a data source configuration element in two forms. Static
 * ConfigurationProperty objects are created by InitializeModbusBase and added to the base's
 * property collection. Attributed accessors read and write the element's values through those
 * objects. A derived element must run InitializeModbusBase before any accessor is used, since
 * until then every static field is null. InitializeModbusBase first runs InitializeBase, so the
 * shared settings are registered ahead of these.
 */
using System.Configuration;

namespace MisaLio.Server.DataSource.Modbus
{
    /// <summary>
    /// Configuration settings shared by Modbus data sources; times are in milliseconds.
    /// </summary>
    public abstract class ModbusLiveDataConfigurationElementBase : DataSourceConfigurationElementBase
    {
        /// <summary>
        /// These fields are static, so one set of property objects serves every instance of every
        /// derived element.
        /// </summary>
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
            // The names are the XML attribute names, the same as in the accessors' attributes
            // below.
            _unitId = new ConfigurationProperty("unitId", typeof(int), null, ConfigurationPropertyOptions.None);
            _useAsyncRequests = new ConfigurationProperty("useAsyncRequests", typeof(bool), null, ConfigurationPropertyOptions.None);
            _updateRate = new ConfigurationProperty("updateRate", typeof(int), null, ConfigurationPropertyOptions.None);
            _updateFailureTimeout = new ConfigurationProperty("updateFailureTimeout", typeof(int), null, ConfigurationPropertyOptions.None);
            _readFailureTimeout = new ConfigurationProperty("readFailureTimeout", typeof(int), null, ConfigurationPropertyOptions.None);
            _writeFailureTimeout = new ConfigurationProperty("writeFailureTimeout", typeof(int), null, ConfigurationPropertyOptions.None);
            _maxRegistersPerRequest = new ConfigurationProperty("maxRegistersPerRequest", typeof(int), null, ConfigurationPropertyOptions.None);
            // The enum type lets the configuration system parse the attribute text as a
            // ByteOrderingModes member name.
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

        [ConfigurationProperty("unitId", IsRequired = false, DefaultValue = 1)]
        public int UnitId
        {
            // This reads through the static property object rather than by name, so the accessor
            // depends on InitializeModbusBase having run.
            get { return (int)this[_unitId]; }
            set { this[_unitId] = value; }
        }

        [ConfigurationProperty("useAsyncRequests", IsRequired = false)]
        public bool UseAsyncRequests
        {
            get { return (bool)this[_useAsyncRequests]; }
            set { this[_useAsyncRequests] = value; }
        }

        [ConfigurationProperty("updateRate", IsRequired = false, DefaultValue = 1000)]
        public int UpdateRate
        {
            get { return (int)this[_updateRate]; }
            set { this[_updateRate] = value; }
        }

        /// <summary>
        /// Update, read and write failures each get their own timeout, each 2000 ms by default.
        /// </summary>
        [ConfigurationProperty("updateFailureTimeout", IsRequired = false, DefaultValue = 2000)]
        public int UpdateFailureTimeout
        {
            get { return (int)this[_updateFailureTimeout]; }
            set { this[_updateFailureTimeout] = value; }
        }

        [ConfigurationProperty("readFailureTimeout", IsRequired = false, DefaultValue = 2000)]
        public int ReadFailureTimeout
        {
            get { return (int)this[_readFailureTimeout]; }
            set { this[_readFailureTimeout] = value; }
        }

        [ConfigurationProperty("writeFailureTimeout", IsRequired = false, DefaultValue = 2000)]
        public int WriteFailureTimeout
        {
            get { return (int)this[_writeFailureTimeout]; }
            set { this[_writeFailureTimeout] = value; }
        }

        /// <summary>
        /// 125 is the most registers a single Modbus register read request may ask for.
        /// </summary>
        [ConfigurationProperty("maxRegistersPerRequest", IsRequired = false, DefaultValue = 125)]
        public int MaxRegistersPerRequest
        {
            get { return (int)this[_maxRegistersPerRequest]; }
            set { this[_maxRegistersPerRequest] = value; }
        }

        /// <summary>
        /// Hbhw, high byte and high word first, is big-endian order throughout.
        /// </summary>
        [ConfigurationProperty("byteOrderingMode", IsRequired = false, DefaultValue = ByteOrderingModes.Hbhw)]
        public ByteOrderingModes ByteOrderingMode
        {
            get { return (ByteOrderingModes)this[_byteOrderingMode]; }
            set { this[_byteOrderingMode] = value; }
        }
    }
}
