/*
 * Binds the attributes of one OPC data source element in the configuration file to typed
 * properties. Each property reads and writes its value through the element's indexer, keyed by the
 * static ConfigurationProperty object that the static constructor builds for that attribute name.
 * Only progId is marked required, both in its descriptor and in its property attribute. The
 * property attributes declare the defaults: caseSensitive true, hostName empty,
 * keepAliveCheckRate, maxGroupSize and resetTimeout 10, and subscriptionUpdateRate 1000. The
 * element collection keys these elements by the base class's Name.
 */
using System.Configuration;

namespace MisaLio.Server.DataSource.Opc
{
    /// <summary>
    /// An OPC DA data source: the server (ProgId or CLSID, on HostName), how often the connection is checked
    /// (seconds), the update rate of subscription groups (milliseconds), items per group, the wait before
    /// reconnecting (seconds), whether synchronous reads come from the server's cache and whether values of
    /// less than good quality are passed on.
    /// </summary>
    public class OpcLiveDataConfigurationElement : DataSourceConfigurationElementBase
    {
        /// <summary>
        /// One descriptor per attribute. The properties below pass these objects, not the attribute
        /// names, to the indexer, so each descriptor's name ties a property to its attribute in the
        /// file.
        /// </summary>
        private static ConfigurationProperty _caseSensitive;
        private static ConfigurationProperty _progId;
        private static ConfigurationProperty _hostName;
        private static ConfigurationProperty _keepAliveCheckRate;
        private static ConfigurationProperty _subscriptionUpdateRate;
        private static ConfigurationProperty _maxGroupSize;
        private static ConfigurationProperty _resetTimeout;
        private static ConfigurationProperty _useCacheOnSyncRead;
        private static ConfigurationProperty _ignoreOpcQuality;

        /// <summary>
        /// The base class's InitializeBase runs first, and the nine descriptors are added after it.
        /// _properties is used from this static constructor, so it is static and shared by every
        /// instance of the element.
        /// </summary>
        static OpcLiveDataConfigurationElement()
        {
            InitializeBase();
            _caseSensitive = new ConfigurationProperty("caseSensitive", typeof(bool), null, ConfigurationPropertyOptions.None);
            // Marked IsRequired: System.Configuration reports an error when an element lacks
            // progId.
            _progId = new ConfigurationProperty("progId", typeof(string), null, ConfigurationPropertyOptions.IsRequired);
            _hostName = new ConfigurationProperty("hostName", typeof(string), null, ConfigurationPropertyOptions.None);
            _keepAliveCheckRate = new ConfigurationProperty("keepAliveCheckRate", typeof(int), null, ConfigurationPropertyOptions.None);
            _subscriptionUpdateRate = new ConfigurationProperty("subscriptionUpdateRate", typeof(int), null, ConfigurationPropertyOptions.None);
            _maxGroupSize = new ConfigurationProperty("maxGroupSize", typeof(int), null, ConfigurationPropertyOptions.None);
            _resetTimeout = new ConfigurationProperty("resetTimeout", typeof(int), null, ConfigurationPropertyOptions.None);
            _useCacheOnSyncRead = new ConfigurationProperty("useCacheOnSyncRead", typeof(bool), null, ConfigurationPropertyOptions.None);
            _ignoreOpcQuality = new ConfigurationProperty("ignoreOpcQuality", typeof(bool), null, ConfigurationPropertyOptions.None);
            _properties.Add(_caseSensitive);
            _properties.Add(_progId);
            _properties.Add(_hostName);
            _properties.Add(_keepAliveCheckRate);
            _properties.Add(_subscriptionUpdateRate);
            _properties.Add(_maxGroupSize);
            _properties.Add(_resetTimeout);
            _properties.Add(_useCacheOnSyncRead);
            _properties.Add(_ignoreOpcQuality);
        }

        /// <summary>
        /// Declared to default to true; the two other booleans declare no default in their
        /// attributes.
        /// </summary>
        [ConfigurationProperty("caseSensitive", IsRequired = false, DefaultValue = true)]
        public bool CaseSensitive
        {
            get { return (bool)this[_caseSensitive]; }
            set { this[_caseSensitive] = value; }
        }

        [ConfigurationProperty("progId", IsRequired = true)]
        public string ProgId
        {
            get { return (string)this[_progId]; }
            set { this[_progId] = value; }
        }

        [ConfigurationProperty("hostName", IsRequired = false, DefaultValue = "")]
        public string HostName
        {
            get { return (string)this[_hostName]; }
            set { this[_hostName] = value; }
        }

        [ConfigurationProperty("keepAliveCheckRate", IsRequired = false, DefaultValue = 10)]
        public int KeepAliveCheckRate
        {
            get { return (int)this[_keepAliveCheckRate]; }
            set { this[_keepAliveCheckRate] = value; }
        }

        [ConfigurationProperty("subscriptionUpdateRate", IsRequired = false, DefaultValue = 1000)]
        public int SubscriptionUpdateRate
        {
            get { return (int)this[_subscriptionUpdateRate]; }
            set { this[_subscriptionUpdateRate] = value; }
        }

        [ConfigurationProperty("maxGroupSize", IsRequired = false, DefaultValue = 10)]
        public int MaxGroupSize
        {
            get { return (int)this[_maxGroupSize]; }
            set { this[_maxGroupSize] = value; }
        }

        [ConfigurationProperty("resetTimeout", IsRequired = false, DefaultValue = 10)]
        public int ResetTimeout
        {
            get { return (int)this[_resetTimeout]; }
            set { this[_resetTimeout] = value; }
        }

        /// <summary>
        /// The summary ties this flag to synchronous reads: it chooses whether they are served from
        /// the server's cache.
        /// </summary>
        [ConfigurationProperty("useCacheOnSyncRead", IsRequired = false)]
        public bool UseCacheOnSyncRead
        {
            get { return (bool)this[_useCacheOnSyncRead]; }
            set { this[_useCacheOnSyncRead] = value; }
        }

        /// <summary>
        /// The summary ties this flag to quality: it chooses whether values of less than good
        /// quality are still passed on.
        /// </summary>
        [ConfigurationProperty("ignoreOpcQuality", IsRequired = false)]
        public bool IgnoreOpcQuality
        {
            get { return (bool)this[_ignoreOpcQuality]; }
            set { this[_ignoreOpcQuality] = value; }
        }
    }
}
