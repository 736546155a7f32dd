/*
 * Lets the configuration section hold several OPC data sources as opcLiveDataSource elements.
 * Because the collection is a BasicMap, they are written directly, without add, remove or clear
 * tags. Each element is made as an OpcLiveDataConfigurationElement and keyed by its Name.
 */
using System.Configuration;

namespace MisaLio.Server.DataSource.Opc
{
    [ConfigurationCollection(typeof(OpcLiveDataConfigurationElement))]
    public class OpcLiveDataConfigurationElementCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            get { return "opcLiveDataSource"; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new OpcLiveDataConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // The cast holds because CreateNewElement makes every element of this collection.
            return ((OpcLiveDataConfigurationElement)element).Name;
        }
    }
}
