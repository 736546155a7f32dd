/*
 * Models a plant area with a required id and name, an optional list of alarm groups and an
 * optional list of child areas. The child list uses this same area collection type, so areas nest
 * into a tree of any depth. Each area collection reads repeated area elements and keys them by id,
 * and each alarm group collection inside an area does the same by group id.
 */
namespace MisaLio.Server.Alarm
{
    using System.Configuration;

    public class AreaConfigurationElement : ConfigurationElement
    {

        /// <summary>
        /// Builds, once per type, the four descriptors shared by all areas. Only id and name are
        /// required, so a leaf area may omit both the alarmGroups and the areas children.
        /// </summary>
        static AreaConfigurationElement()
        {
            AreaConfigurationElement._id = new ConfigurationProperty("id", typeof(string), null,
                ConfigurationPropertyOptions.IsRequired);

            AreaConfigurationElement._name = new ConfigurationProperty("name", typeof(string), null,
                ConfigurationPropertyOptions.IsRequired);

            AreaConfigurationElement._alarmGroups = new ConfigurationProperty("alarmGroups", typeof(AlarmGroupConfigurationElementCollection), null,
                ConfigurationPropertyOptions.None);

            AreaConfigurationElement._areas = new ConfigurationProperty("areas", typeof(AreaConfigurationElementCollection), null,
                 ConfigurationPropertyOptions.None);


            AreaConfigurationElement._properties = new ConfigurationPropertyCollection();
            AreaConfigurationElement._properties.Add(AreaConfigurationElement._id);
            AreaConfigurationElement._properties.Add(AreaConfigurationElement._name);
            AreaConfigurationElement._properties.Add(AreaConfigurationElement._alarmGroups);
            AreaConfigurationElement._properties.Add(AreaConfigurationElement._areas);

        }

        private static ConfigurationPropertyCollection _properties;


        /// <summary>
        /// Returning the prebuilt static collection makes the configuration system read exactly
        /// these four properties for every area element.
        /// </summary>
        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return AreaConfigurationElement._properties;
            }
        }



        private static ConfigurationProperty _id;
        [ConfigurationProperty("id", IsRequired = true)]
        public string Id
        {
            get { return (string)this[AreaConfigurationElement._id]; }
            set { this[AreaConfigurationElement._id] = value; }
        }

        private static ConfigurationProperty _name;
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get { return (string)this[AreaConfigurationElement._name]; }
        }

        private static ConfigurationProperty _areas;

        /// <summary>
        /// This property holds child areas, so an area element can contain further area elements of
        /// the same shape, down to any depth.
        /// </summary>
        [ConfigurationProperty("areas", IsRequired = false)]
        public AreaConfigurationElementCollection Areas
        {
            get
            {
                return (AreaConfigurationElementCollection)this[AreaConfigurationElement._areas]; 
            }
        }

        private static ConfigurationProperty _alarmGroups;

        [ConfigurationProperty("alarmGroups", IsRequired = false)]
        public AlarmGroupConfigurationElementCollection AlarmGroups
        {
            // When the alarmGroups child is absent, the configuration system still supplies an
            // empty collection for this element-typed property.
            get { return (AlarmGroupConfigurationElementCollection)this[AreaConfigurationElement._alarmGroups]; }
        }
    }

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

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Areas are keyed by their required id, so each sibling area within one areas element
            // is found by that id.
            return (element as AreaConfigurationElement).Id;
        }

    }
}
