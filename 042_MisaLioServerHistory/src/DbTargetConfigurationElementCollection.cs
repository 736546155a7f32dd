/*
 * Maps the dbTarget child elements of a configuration section to DbTargetConfigurationElement
 * objects keyed by their name attribute. BasicMap means that entries appear directly as dbTarget
 * elements, not through add, remove or clear tags.
 */
using System.Configuration;

namespace MisaLio.Server.History
{
    public class DbTargetConfigurationElementCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType  CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string   ElementName
        {
            get { return "dbTarget"; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new DbTargetConfigurationElement();
        }

        protected override object   GetElementKey (ConfigurationElement element)
        {
            return (element as DbTargetConfigurationElement).Name;
        }
    }
}
