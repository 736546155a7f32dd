using System.Configuration;
using MisaLio.Server.DataSource;

namespace MisaLio.Server.DataSource.Bacnet
{
    /// <summary>
    /// Provides configuration support for Bacnet/IP provider configuration element in the MisaLio.Server.Configuration.xml file. 
    /// This class can be used to access Bacnet/IP provider configuration information from the configuration file at runtime. 
    /// </summary>
    public class BacnetIpLiveDataConfigurationElement : BacnetLiveDataConfigurationElementBase
    {
        private static ConfigurationProperty _ipPort;
        private static ConfigurationProperty _broadcastAddress;

        /// <summary>
        ///  Initialization
        /// </summary>
        static BacnetIpLiveDataConfigurationElement()
        {
            BacnetLiveDataConfigurationElementBase.InitializeBacnetBase();

            _ipPort = new ConfigurationProperty("ipPort", typeof(int), null, ConfigurationPropertyOptions.IsRequired);
            _broadcastAddress = new ConfigurationProperty("broadcastAddress", typeof(string), null, ConfigurationPropertyOptions.None);

            _properties.Add(_ipPort);
            _properties.Add(_broadcastAddress);
        }

        /// <summary>
        /// Local port of this DS.
        /// This is the port to bind to during connection.
        /// </summary>
        [ConfigurationProperty("ipPort", IsRequired = true)]
        public int IpPort
        {
            get { return (int)this[_ipPort]; }
            set { this[_ipPort] = value; }
        }

        /// <summary>
        /// Bacnet/IP broadcast address to send WhoIs request, for example 203.0.113.255.
        /// If empty, the host's IPv4 address class will be used with extension (xFF.xFF.xFF.xFF)
        /// For example, if it's 127.0.0.1, broadcast address will be 127.255.255.255.
        /// If class A, B, C or D addresses are not detected, 255.255.255.255 will be used.
        /// </summary>
        [ConfigurationProperty("broadcastAddress", IsRequired = false)]
        public string BroadcastAddress
        {
            get
            {
                if (this[_broadcastAddress] == null)
                    return string.Empty;

                return (string)this[_broadcastAddress];
            }
            set { this[_broadcastAddress] = value; }
        }
    }

    /// <summary>
    /// Defines a collection of Bacnet/IP provider data sources.
    /// </summary>
    public class BacnetIpLiveDataConfigurationElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Gets the type of collection.
        /// </summary>
        /// <returns>the <see cref="T:System.Configuration.ConfigurationElementCollectionType">ConfigurationElementCollectionType</see>.</returns>
        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                return ConfigurationElementCollectionType.BasicMap;
            }
        }

        /// <summary>
        /// Gets the XML tag name associated with this elemnt.
        /// </summary>
        /// <returns>the tag name</returns>
        protected override string ElementName
        {
            get
            {
                return "bacnetIpLiveDataSource";
            }
        }

        /// <summary>
        /// Creates a new bacnet ip live data configuration element.
        /// </summary>
        protected override ConfigurationElement CreateNewElement()
        {
            return new BacnetIpLiveDataConfigurationElement();
        }

        /// <summary>
        /// Gets the element key for the specified element.
        /// </summary>
        /// <param name="element">the specified element</param>
        /// <returns>element key</returns>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((element as BacnetIpLiveDataConfigurationElement) as BacnetIpLiveDataConfigurationElement).Name;
        }
    }
}
