/*
 * Serves as the configuration section at the root of the layout. It holds one required collection
 * of alarm partitions, which in turn lead to areas and alarm groups.
 */
namespace MisaLio.Server.Alarm
{
    using System.Configuration;

    public class TopologyConfigurationSection : ConfigurationSection
    {
        private static ConfigurationPropertyCollection _properties;

        static TopologyConfigurationSection()
        {
            // IsDefaultCollection makes the alarmPartition elements sit directly under the section
            // element, with no separate wrapper element around them.
            TopologyConfigurationSection._alarmPartitions = new ConfigurationProperty("alarmPartitions", typeof(PartitionConfigurationElementCollection), null, 
                ConfigurationPropertyOptions.IsDefaultCollection | ConfigurationPropertyOptions.IsRequired);

            TopologyConfigurationSection._properties = new ConfigurationPropertyCollection();
            TopologyConfigurationSection._properties.Add(TopologyConfigurationSection._alarmPartitions);

        }

        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return TopologyConfigurationSection._properties;
            }
        }

        private static System.Configuration.ConfigurationProperty _alarmPartitions;

        [ConfigurationProperty("alarmPartitions", IsRequired = true)]
        public ConfigurationElementCollection AlarmPartitions
        {
            get
            {
                // This returns the base collection type, so items must be cast to
                // PartitionConfigurationElement to read their name, servers and areas.
                return (ConfigurationElementCollection)this[TopologyConfigurationSection._alarmPartitions];
            }
        }
    }
}
