/*
 * Defines the configuration section for BACnet/IP live data: a required type string, an unnamed
 * default collection of data source elements, and optional integer settings for the WhoIs
 * interval, network id, server device id and vendor id. A static constructor registers the six
 * ConfigurationProperty objects in one collection, and the Properties override hands that
 * collection to the configuration system, which reads the section's XML against it. The typed
 * getters read values from the base indexer through those same objects, and the dispatcher reads
 * WhoIsInterval from here to pace its WhoIs broadcasts.
 */
using System;
using System.Configuration;
using MisaLio.Server.DataSource;
using MisaLio.Server.DataSource.Bacnet;

namespace MisaLio.Server.DataSource.Bacnet
{
    public class BacnetIpLiveDataConfigurationSection : ConfigurationSection, IDataSourceConfigurationSection
    {
        private static ConfigurationPropertyCollection _properties;
        private static ConfigurationProperty _type = new ConfigurationProperty("type", typeof(string), null, ConfigurationPropertyOptions.IsRequired);
        /// <summary>
        /// The empty name together with IsDefaultCollection lets data source elements sit directly
        /// inside the section element, with no wrapper element, and all of them are gathered into
        /// this one collection.
        /// </summary>
        private static ConfigurationProperty _dataSources = new ConfigurationProperty("", typeof(BacnetIpLiveDataConfigurationElementCollection), null,
                    ConfigurationPropertyOptions.IsRequired | ConfigurationPropertyOptions.IsDefaultCollection);
        /// <summary>
        /// The value is in milliseconds because the dispatcher turns it into a TimeSpan. The
        /// default of 1000 therefore means a WhoIs about once a second.
        /// </summary>
        private static ConfigurationProperty _whoIsInterval = new ConfigurationProperty("whoIsInterval", typeof(int), 1000, ConfigurationPropertyOptions.None);
        private static ConfigurationProperty _networkId = new ConfigurationProperty("networkId", typeof(int), null, ConfigurationPropertyOptions.None);
        private static ConfigurationProperty _serverDeviceId = new ConfigurationProperty("serverDeviceId", typeof(int), null, ConfigurationPropertyOptions.None);
        private static ConfigurationProperty _vendorId = new ConfigurationProperty("vendorId", typeof(int), null, ConfigurationPropertyOptions.None);

        /// <summary>
        /// Runs once before the section is first used, so every instance shares the same property
        /// collection.
        /// </summary>
        static BacnetIpLiveDataConfigurationSection()
        {
            _properties = new ConfigurationPropertyCollection();
            _properties.Add(_type);
            _properties.Add(_dataSources);
            _properties.Add(_whoIsInterval);
            _properties.Add(_networkId);
            _properties.Add(_serverDeviceId);
            _properties.Add(_vendorId);
        }

        [ConfigurationProperty("type", IsRequired = true)]
        public string Type
        {
            get
            {
                return (string)base[_type];
            }
        }

        [ConfigurationProperty("whoIsInterval", IsRequired = false)]
        public int WhoIsInterval
        {
            get
            {
                // Falls back to the same 1000 ms as the property default when the indexer holds no
                // value.
                if (base[_whoIsInterval] == null)
                    return 1000;
                return (int)base[_whoIsInterval];
            }
            set
            {
                base[_whoIsInterval] = value;
            }
        }

        [ConfigurationProperty("networkId", IsRequired = false)]
        public int NetworkId
        {
            get
            {
                // A missing value reads as 0, and ServerDeviceId and VendorId follow the same
                // pattern.
                if (base[_networkId] == null)
                    return 0; 
                return (int)base[_networkId];
            }
            set
            {
                base[_networkId] = value;
            }
        }

        [ConfigurationProperty("serverDeviceId", IsRequired = false)]
        public int ServerDeviceId
        {
            get
            {
                if (base[_serverDeviceId] == null)
                    return 0;
                return (int)base[_serverDeviceId];
            }
            set
            {
                base[_serverDeviceId] = value;
            }
        }

        [ConfigurationProperty("vendorId", IsRequired = false)]
        public int VendorId
        {
            get
            {
                if (base[_vendorId] == null)
                    return 0;
                return (int)base[_vendorId];
            }
            set
            {
                base[_vendorId] = value;
            }
        }

        public ConfigurationElementCollection DataSources
        {
            get
            {
                return (ConfigurationElementCollection)base[_dataSources];
            }
        }


        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return _properties;
            }
        }

    }

}
