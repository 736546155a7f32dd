/*
 * Root of the topology section; it exposes the partition collection, which leads down to areas and
 * then data points.
 */
using System.Configuration;

namespace MisaLio.Server.History
{
	public class TopologyConfigurationSection : ConfigurationSection
	{
		private static ConfigurationPropertyCollection _properties;
		private static readonly ConfigurationProperty _historyPartitions;

		static TopologyConfigurationSection()
		{
			// IsDefaultCollection lets historyPartition elements sit directly inside the section
			// element, without a wrapping historyPartitions element.
			_historyPartitions = new ConfigurationProperty("historyPartitions", typeof(PartitionConfigurationElementCollection), null,
				ConfigurationPropertyOptions.IsRequired |
				ConfigurationPropertyOptions.IsDefaultCollection);

			_properties = new ConfigurationPropertyCollection();
			_properties.Add(_historyPartitions);
		}

		protected override ConfigurationPropertyCollection Properties {
			get { return TopologyConfigurationSection._properties; }
		}

		[ConfigurationProperty("historyPartitions", IsRequired = true)]
		public PartitionConfigurationElementCollection HistoryPartitions
		{
			get { return (PartitionConfigurationElementCollection)base[_historyPartitions]; }
		}
    }
}
