/*
 * Holds the modbusTcpLiveDataSource elements as a basic map, so they appear directly without add,
 * remove or clear tags, and keys each element by its Name.
 */
using System.Configuration;

namespace MisaLio.Server.DataSource.Modbus
{
    [ConfigurationCollection(typeof(ModbusTcpLiveDataConfigurationElement))]
    public class ModbusTcpLiveDataConfigurationElementCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                return ConfigurationElementCollectionType.BasicMap;
            }
        }

        protected override string ElementName
        {
            get { return "modbusTcpLiveDataSource"; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ModbusTcpLiveDataConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // The cast assumes every element was built by CreateNewElement.
            return ((element as ModbusTcpLiveDataConfigurationElement).Name);
        }
    }
}
