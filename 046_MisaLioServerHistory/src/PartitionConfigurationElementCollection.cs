/*
 * Holds historyPartition elements keyed by the name attribute, so partitions are identified by
 * name rather than by database target. BasicMap means each historyPartition appears directly
 * inside its container, without add tags.
 */
using System;
using System.Configuration;

namespace MisaLio.Server.History
{
	public class PartitionConfigurationElementCollection : ConfigurationElementCollection
	{
		public override ConfigurationElementCollectionType CollectionType
		{
			get { return ConfigurationElementCollectionType.BasicMap; }
		}

		protected override string ElementName
		{
			get { return "historyPartition"; }
		}

		protected override ConfigurationElement CreateNewElement()
		{
			return new PartitionConfigurationElement();
		}

		protected override Object GetElementKey(ConfigurationElement element)
		{
			return (element as PartitionConfigurationElement).Name;
		}
	}
}
