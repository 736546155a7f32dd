/*
 * Describes one Modbus TCP data source in configuration: the inherited Modbus settings plus a
 * required port, a required address and an optional ping flag. The static constructor calls
 * InitializeModbusBase and then adds these three properties to _properties, once per type.
 */
using System.Configuration;

namespace MisaLio.Server.DataSource.Modbus
{
    public class ModbusTcpLiveDataConfigurationElement : ModbusLiveDataConfigurationElementBase
    {
        static ConfigurationProperty _ipPort;
        static ConfigurationProperty _ipAddress;
        static ConfigurationProperty _usePing;

        static ModbusTcpLiveDataConfigurationElement()
        {
            ModbusLiveDataConfigurationElementBase.InitializeModbusBase();
            _ipPort = new ConfigurationProperty("ipPort", typeof(int), null, ConfigurationPropertyOptions.IsRequired);
            _ipAddress = new ConfigurationProperty("ipAddress", typeof(string), null, ConfigurationPropertyOptions.IsRequired);
            _usePing = new ConfigurationProperty("usePing", typeof(bool), true, ConfigurationPropertyOptions.None);
            _properties.Add(_ipPort);
            _properties.Add(_ipAddress);
            _properties.Add(_usePing);
        }

        [ConfigurationProperty("ipPort", IsRequired = true)]
        public int IpPort
        {
            get { return (int)this[_ipPort]; }
            set { this[_ipPort] = value; }
        }

        [ConfigurationProperty("ipAddress", IsRequired = true)]
        public string IpAddress
        {
            get 
            {
                // A missing address reads as an empty string instead of null.
                if (this[_ipAddress] == null)
                {
                    return string.Empty;
                }
                return (string)this[_ipAddress]; 
            
            }
            set { this[_ipAddress] = value; }
        }

        [ConfigurationProperty("usePing", IsRequired = false, DefaultValue = true)]
        public bool UsePing
        {
            get
            {
                // An unset value reads as true, the same as the declared default, so pinging is on
                // unless it is turned off.
                return (this[_usePing] == null) ? true : (bool)this[_usePing];
            }
            set { this[_usePing] = value; }
        }
    }
}
