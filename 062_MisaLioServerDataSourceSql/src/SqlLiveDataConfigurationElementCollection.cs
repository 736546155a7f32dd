/*
 * Holds the configured SQL live data sources as a basic map of child elements named
 * sqlLiveDataSource, creating a SqlLiveDataConfigurationElement for each one and keying it by its
 * Name.
 */
using System.Configuration;

namespace MisaLio.Server.DataSource.Sql
{
   public class SqlLiveDataConfigurationElementCollection : ConfigurationElementCollection
   {
       public override ConfigurationElementCollectionType CollectionType
       {
           get
           {
               // With BasicMap, the entries appear directly as sqlLiveDataSource elements rather
               // than through add, remove and clear tags.
               return ConfigurationElementCollectionType.BasicMap;
           }
       }

       protected override string ElementName
       {
           get
           {
               return "sqlLiveDataSource";
           }
       }

       protected override ConfigurationElement  CreateNewElement()
       {
           return new SqlLiveDataConfigurationElement();           
       }

       protected override object GetElementKey(ConfigurationElement element)
       {
           return (element as SqlLiveDataConfigurationElement).Name;
       }


   }
}
