/*
 * Models one alarm group as a configuration element with two required attributes, an id and a
 * description. Its collection reads these elements as repeated alarmGroup children and keys each
 * one by its id. For each child it meets, the collection creates an empty element, lets it fill
 * itself from the attributes, then asks it for its key.
 */
namespace MisaLio.Server.Alarm
{
    using System.Configuration;

    public class AlarmGroupConfigurationElement : ConfigurationElement
    {
        private static ConfigurationPropertyCollection _properties;

        /// <summary>
        /// A static constructor runs once, before the type is first used, so every instance shares
        /// these descriptors. Both are marked required, so loading fails when either attribute is
        /// missing.
        /// </summary>
        static AlarmGroupConfigurationElement()
        {
            AlarmGroupConfigurationElement._alarmGroupId = new ConfigurationProperty("alarmGroupId", typeof(string), null,
                ConfigurationPropertyOptions.IsRequired);

            AlarmGroupConfigurationElement._description = new ConfigurationProperty("description", typeof(string), null,
                ConfigurationPropertyOptions.IsRequired);

            AlarmGroupConfigurationElement._properties = new ConfigurationPropertyCollection();
            AlarmGroupConfigurationElement._properties.Add(AlarmGroupConfigurationElement._alarmGroupId);
            AlarmGroupConfigurationElement._properties.Add(AlarmGroupConfigurationElement._description);


        }

        private static ConfigurationProperty _alarmGroupId;
        [ConfigurationProperty("alarmGroupId", IsRequired = true)]
        public string AlarmGroupId
        {
            get { return (string)this[AlarmGroupConfigurationElement._alarmGroupId]; }
        }

        private static ConfigurationProperty _description;
        [ConfigurationProperty("description", IsRequired = true)]
        public string Description
        {
            get { return (string)this[AlarmGroupConfigurationElement._description]; }
            set { this[AlarmGroupConfigurationElement._description] = value; }
        }
    }

    public class AlarmGroupConfigurationElementCollection : ConfigurationElementCollection
    {

        public override ConfigurationElementCollectionType CollectionType
        {
            // BasicMap means the alarmGroup children are listed directly, with no add, remove or
            // clear directives.
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            get { return "alarmGroup"; }
        }


        protected override ConfigurationElement CreateNewElement()
        {
            return new AlarmGroupConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Entries are looked up by alarm group id. The id is required, so a loaded element
            // always has one.
            return (element as AlarmGroupConfigurationElement).AlarmGroupId;
        }

    }
}
