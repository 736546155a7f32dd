/*
 * Holds dataPoint elements keyed by id under an area's dataPoints element. BasicMap lets each
 * dataPoint sit directly inside that container, with no add, remove or clear tags.
 */
using System;
using System.Configuration;

namespace MisaLio.Server.History
{
	public class DataPointConfigurationElementCollection : ConfigurationElementCollection
	{
		public override ConfigurationElementCollectionType CollectionType
		{
			get { return ConfigurationElementCollectionType.BasicMap; }
		}

		protected override string ElementName
		{
			get { return "dataPoint"; }
		}

		protected override ConfigurationElement CreateNewElement() {
			return new DataPointConfigurationElement();
		}

		protected override Object GetElementKey(ConfigurationElement element) {
			return (element as DataPointConfigurationElement).Id;
		}
	}
}
