/*
 * Holds area elements keyed by their id attribute. BasicMap means each area appears directly
 * inside its container, with no add, remove or clear tags.
 */
using System;
using System.Configuration;

namespace MisaLio.Server.History
{
	public class AreaConfigurationElementCollection : ConfigurationElementCollection
	{
		public override ConfigurationElementCollectionType CollectionType
		{
			get { return ConfigurationElementCollectionType.BasicMap; }
		}

		protected override string ElementName
		{
			get { return "area"; }
		}

		protected override ConfigurationElement CreateNewElement()
		{
			return new AreaConfigurationElement();
		}

		protected override Object GetElementKey(ConfigurationElement element)
		{
			return (element as AreaConfigurationElement).Id;
		}
	}
}
