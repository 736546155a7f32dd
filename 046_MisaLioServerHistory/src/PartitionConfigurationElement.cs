/*
 * Describes one history partition: a required name, a required primary database target, an
 * optional secondary target, and a required areas collection holding the top level of the
 * partition's area tree. The descriptors are built once in the static constructor and exposed
 * through Properties. The read-only accessors fetch values through the base indexer.
 */
using System.Configuration;

namespace MisaLio.Server.History
{
	public class PartitionConfigurationElement : ConfigurationElement
	{
		private static ConfigurationPropertyCollection _properties;
		private static readonly ConfigurationProperty _name;
		private static readonly ConfigurationProperty _primaryDbTarget;
		private static readonly ConfigurationProperty _secondaryDbTarget;
		private static readonly ConfigurationProperty _areas;

		static PartitionConfigurationElement()
		{
			_name = new ConfigurationProperty("name", typeof(string), null,
				ConfigurationPropertyOptions.IsRequired);
			_primaryDbTarget = new ConfigurationProperty("primaryDbTarget", typeof(string), null,
				ConfigurationPropertyOptions.IsRequired);
			// Optional, so a partition that names only a primary target still loads.
			_secondaryDbTarget = new ConfigurationProperty("secondaryDbTarget", typeof(string), null,
				ConfigurationPropertyOptions.None);

			// Marked required here, unlike the areas element nested inside an area, which is
			// optional, so a partition must declare its areas element.
			_areas = new ConfigurationProperty("areas", typeof(AreaConfigurationElementCollection), null, ConfigurationPropertyOptions.IsRequired);

			_properties = new ConfigurationPropertyCollection();
			_properties.Add(_name);
			_properties.Add(_primaryDbTarget);
			_properties.Add(_secondaryDbTarget);
			_properties.Add(_areas);
		}

		protected override ConfigurationPropertyCollection Properties {
			get { return _properties; }
		}

		[ConfigurationProperty("name", IsRequired = true)]
		public string Name {
			get { return (string)base[_name]; }
		}

		[ConfigurationProperty("primaryDbTarget", IsRequired = true)]
		public string PrimaryDbTarget {
			get { return (string)base[_primaryDbTarget]; }
		}

		[ConfigurationProperty("secondaryDbTarget", IsRequired = false)]
		public string SecondaryDbTarget {
			get { return (string)base[_secondaryDbTarget]; }
		}

		[ConfigurationProperty("areas", IsRequired = true)]
		public AreaConfigurationElementCollection Areas
		{
			get { return (AreaConfigurationElementCollection)base[_areas]; }
		}
	}
}
