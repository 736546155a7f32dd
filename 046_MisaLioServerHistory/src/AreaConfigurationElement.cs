/*
 * Describes one area: a required id and name, an optional list of data points and an optional list
 * of child areas, so areas can nest to any depth. The static constructor builds the property
 * descriptors once for the type. The Properties override hands them to the configuration system.
 * Each accessor then reads its value through the base indexer using the same descriptor object.
 */
using System.Configuration;

namespace MisaLio.Server.History
{
	public class AreaConfigurationElement : ConfigurationElement
	{
		private static ConfigurationPropertyCollection _properties;
		private static readonly ConfigurationProperty _id;
		private static readonly ConfigurationProperty _name;
		private static readonly ConfigurationProperty _dataPoints;
		private static readonly ConfigurationProperty _areas;

		/// <summary>
		/// Runs once before the type is first used, so every instance shares these descriptors. A
		/// missing id or name attribute makes loading fail with a configuration error because both
		/// are marked required.
		/// </summary>
		static AreaConfigurationElement() {
			_id = new ConfigurationProperty("id", typeof(string), null,
				ConfigurationPropertyOptions.IsRequired);
			_name = new ConfigurationProperty("name", typeof(string), null,
				ConfigurationPropertyOptions.IsRequired);
			
			_dataPoints = new ConfigurationProperty("dataPoints", typeof(DataPointConfigurationElementCollection), null, ConfigurationPropertyOptions.None);
			// This reuses the area collection type, which gives the recursion: an area's areas
			// element holds area elements of this same class.
			_areas = new ConfigurationProperty("areas", typeof(AreaConfigurationElementCollection), null, ConfigurationPropertyOptions.None);

			_properties = new ConfigurationPropertyCollection();
			_properties.Add(_id);
			_properties.Add(_name);
			_properties.Add(_dataPoints);
			_properties.Add(_areas);
		}

		protected override ConfigurationPropertyCollection Properties {
			get { return _properties; }
		}

		[ConfigurationProperty("id", IsRequired=true)]
		public string Id {
			get { return (string)base[_id]; }
			set { base[_id] = value; }
		}

		[ConfigurationProperty("name", IsRequired = true)]
		public string Name {
			get { return (string)base[_name]; }
		}

		[ConfigurationProperty("areas", IsRequired = false)]
		public AreaConfigurationElementCollection Areas
		{
			get { return (AreaConfigurationElementCollection)base[_areas]; }
		}

		[ConfigurationProperty("dataPoints", IsRequired = false)]
		public DataPointConfigurationElementCollection DataPoints
		{
			get { return (DataPointConfigurationElementCollection)base[_dataPoints]; }
		}
	}
}
