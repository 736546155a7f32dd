/*
 * Reads the list of partitions. Each liveDataPartition child element becomes a
 * PartitionConfigurationElement, and the collection keys it by its name attribute.
 */
using System.Configuration;


namespace MisaLio.Server.LiveData
{
    public class PartitionConfigurationElementCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            // With BasicMap, items appear under their own element name, with no add, remove or
            // clear tags.
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            get { return "liveDataPartition"; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new PartitionConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return (element as PartitionConfigurationElement).Name;
        }
    }
}
