/*
 * Models an alarm partition: a required name, a required primary alarm server, an optional backup
 * server and a required areas child. The partition collection reads repeated alarmPartition
 * elements and keys each one by its name. Each partition's areas then open the nested area and
 * alarm group tree, so a partition is the root of one independent slice of the plant layout.
 */
namespace MisaLio.Server.Alarm
{
    using System.Configuration;

    public class PartitionConfigurationElementCollection : ConfigurationElementCollection
    {

        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            // The collection reads only children named alarmPartition. Each one becomes a new
            // PartitionConfigurationElement that is then filled from its attributes.
            get { return "alarmPartition"; }
        }


        protected override ConfigurationElement CreateNewElement()
        {
            return new PartitionConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Partitions are keyed by name, which is required, so every loaded partition has a
            // key.
            return (element as PartitionConfigurationElement).Name;
        }

    }

    public class PartitionConfigurationElement : ConfigurationElement
    {


        /// <summary>
        /// Builds the partition descriptors once for the type. Of these, only the backup server
        /// attribute is optional; name, primary server and the areas child must all be present.
        /// </summary>
        static PartitionConfigurationElement()
        {
            PartitionConfigurationElement._name = new ConfigurationProperty("name", typeof(string), null,
                ConfigurationPropertyOptions.IsRequired);

            PartitionConfigurationElement._primaryAlarmServer = new ConfigurationProperty("primaryAlarmServer", typeof(string), null,
                ConfigurationPropertyOptions.IsRequired);

            PartitionConfigurationElement._secondaryAlarmServer = new ConfigurationProperty("secondaryAlarmServer", typeof(string), null,
                ConfigurationPropertyOptions.None);

            PartitionConfigurationElement._areas = new ConfigurationProperty("areas", typeof(AreaConfigurationElementCollection), null,
                 ConfigurationPropertyOptions.IsRequired);


            PartitionConfigurationElement._properties = new ConfigurationPropertyCollection();
            PartitionConfigurationElement._properties.Add(PartitionConfigurationElement._name);
            PartitionConfigurationElement._properties.Add(PartitionConfigurationElement._primaryAlarmServer);
            PartitionConfigurationElement._properties.Add(PartitionConfigurationElement._secondaryAlarmServer);
            PartitionConfigurationElement._properties.Add(PartitionConfigurationElement._areas);

        }

        private static ConfigurationPropertyCollection _properties;


        /// <summary>
        /// Returning the static collection fixes the set of attributes and children the
        /// configuration system reads for a partition.
        /// </summary>
        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return PartitionConfigurationElement._properties;
            }
        }

        private static ConfigurationProperty _name;
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get { return (string)this[PartitionConfigurationElement._name]; }
        }

        private static ConfigurationProperty _primaryAlarmServer;
        [ConfigurationProperty("primaryAlarmServer", IsRequired = true)]
        public string PrimaryAlarmServer
        {
            get { return (string)this[PartitionConfigurationElement._primaryAlarmServer]; }
        }

        private static ConfigurationProperty _secondaryAlarmServer;
        [ConfigurationProperty("secondaryAlarmServer", IsRequired = false)]
        public string SecondaryAlarmServer
        {
            // The default value is null, so this returns null when the secondaryAlarmServer
            // attribute is left out.
            get { return (string)this[PartitionConfigurationElement._secondaryAlarmServer]; }
        }

        private static ConfigurationProperty _areas;
        /// <summary>
        /// Unlike the nested areas of an area, this areas child is required, so every partition
        /// must declare its area tree.
        /// </summary>
        [ConfigurationProperty("areas", IsRequired = true)]
        public AreaConfigurationElementCollection Areas
        {
            get
            {
                return (AreaConfigurationElementCollection)this[PartitionConfigurationElement._areas];
            }
        }
    }
}
