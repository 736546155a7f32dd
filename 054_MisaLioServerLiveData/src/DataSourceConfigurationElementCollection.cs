/*
 * Reads the data sources of one partition, one level below the partition collection and built the
 * same way. Each dataSource child becomes a DataSourceConfigurationElement keyed by its name
 * attribute.
 */
using System.Configuration;


namespace MisaLio.Server.LiveData
{
    public class DataSourceConfigurationElementCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            get { return "dataSource"; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new DataSourceConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Elements read from the file are made by CreateNewElement, so the cast yields a data
            // source element.
            return (element as DataSourceConfigurationElement).Name;
        }
    }
}
