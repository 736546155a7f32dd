/*
 * Builds the BACnet settings as ConfigurationProperty objects, which a derived element registers
 * by calling InitializeBacnetBase after InitializeBase adds the common ones to _properties. Each
 * property then reads and writes its value through the element indexer, keyed by that object.
 * deviceId is required; keepAliveTimeout, updateRate and requestTimeout are optional ints.
 */
using System.Configuration;
using MisaLio.Server.DataSource;

namespace MisaLio.Server.DataSource.Bacnet
{
    /// <summary>
    /// Configuration settings shared by BACnet data sources: the device instance the data source reads and
    /// writes, how long it stays resolved without an I-Am (seconds), how often subscribed items are read
    /// and how long a request waits for its answer (milliseconds).
    /// </summary>
    public abstract class BacnetLiveDataConfigurationElementBase : DataSourceConfigurationElementBase
    {
        private static ConfigurationProperty _deviceId;
        private static ConfigurationProperty _keepAliveTimeout;
        private static ConfigurationProperty _updateRate;
        private static ConfigurationProperty _requestTimeout;

        /// <summary>
        /// Call this from the derived type's setup before any property is read, because the getters
        /// index with these static fields, which stay null until then.
        /// </summary>
        protected static void InitializeBacnetBase()
        {
            InitializeBase();
            _deviceId = new ConfigurationProperty("deviceId", typeof(int), null, ConfigurationPropertyOptions.IsRequired);
            _keepAliveTimeout = new ConfigurationProperty("keepAliveTimeout", typeof(int), null, ConfigurationPropertyOptions.None);
            _updateRate = new ConfigurationProperty("updateRate", typeof(int), null, ConfigurationPropertyOptions.None);
            _requestTimeout = new ConfigurationProperty("requestTimeout", typeof(int), null, ConfigurationPropertyOptions.None);
            _properties.Add(_deviceId);
            _properties.Add(_keepAliveTimeout);
            _properties.Add(_updateRate);
            _properties.Add(_requestTimeout);
        }

        [ConfigurationProperty("deviceId", IsRequired = true)]
        public int DeviceId
        {
            get { return (int)this[_deviceId]; }
            set { this[_deviceId] = value; }
        }

        [ConfigurationProperty("keepAliveTimeout", IsRequired = false, DefaultValue = 60)]
        public int KeepAliveTimeout
        {
            get { return (int)this[_keepAliveTimeout]; }
            set { this[_keepAliveTimeout] = value; }
        }

        [ConfigurationProperty("updateRate", IsRequired = false, DefaultValue = 1000)]
        public int UpdateRate
        {
            get { return (int)this[_updateRate]; }
            set { this[_updateRate] = value; }
        }

        [ConfigurationProperty("requestTimeout", IsRequired = false, DefaultValue = 3000)]
        public int RequestTimeout
        {
            get { return (int)this[_requestTimeout]; }
            set { this[_requestTimeout] = value; }
        }
    }
}
