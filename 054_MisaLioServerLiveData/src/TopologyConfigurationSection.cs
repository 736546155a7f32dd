/*
 * Defines the root section of the topology configuration. It has one required property that holds
 * the partition collection. That property's metadata is built once in the static constructor and
 * returned by the Properties override. Callers reach each PartitionConfigurationElement through
 * LiveDataPartitions.
 */
using System.Configuration;

namespace MisaLio.Server.LiveData
{
    public class TopologyConfigurationSection : ConfigurationSection
    {
        private static ConfigurationPropertyCollection _properties;
        private static readonly ConfigurationProperty _liveDataPartitions;

        static TopologyConfigurationSection()
        {
            // IsDefaultCollection lets liveDataPartition elements sit directly inside the section
            // element with no wrapper element, and IsRequired makes loading fail when the
            // collection is missing.
            _liveDataPartitions = new ConfigurationProperty("liveDataPartitions", typeof(PartitionConfigurationElementCollection), null, ConfigurationPropertyOptions.IsDefaultCollection | ConfigurationPropertyOptions.IsRequired);
            
            _properties = new ConfigurationPropertyCollection();
            _properties.Add( _liveDataPartitions );
        }

        protected override ConfigurationPropertyCollection Properties
        {
            get { return _properties; }
        }

        [ConfigurationProperty( "liveDataPartitions", IsRequired = true )]
        public ConfigurationElementCollection LiveDataPartitions
        {
            get { return ( ConfigurationElementCollection )this[ _liveDataPartitions ]; }
        }
    }
}
