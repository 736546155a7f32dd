/*
 * Defines a configuration section that System.Configuration reads into a required string attribute
 * and a required collection of OpcLiveDataConfigurationElementCollection elements. The static
 * constructor builds both property descriptors once and registers them in a shared collection. The
 * section exposes that collection through Properties, and both getters read through those same
 * descriptors.
 */
using System;
using System.Configuration;
using MisaLio.Server.DataSourceModel;

namespace MisaLio.Server.DataSource.Opc
{
    /// <summary>
    /// DataSource configuration section.
    /// </summary>
    public class OpcLiveDataConfigurationSection : ConfigurationSection , IDataSourceConfigurationSection
    {
        private static readonly ConfigurationProperty _propertyType;
        private static readonly ConfigurationProperty _propertyDataSource;
        private static readonly ConfigurationPropertyCollection _properties;

        /// <summary>
        /// Initializes the static members of the <see cref="OpcLiveDataConfigurationSection"/> class.
        /// </summary>
        static OpcLiveDataConfigurationSection()
        {
            // The attribute name comes from DataSourceConfigurationSectionConstants.PropertyType,
            // and IsRequired makes loading fail when it is absent.
            _propertyType = new ConfigurationProperty(DataSourceConfigurationSectionConstants.PropertyType,
                                                          typeof(string), null, ConfigurationPropertyOptions.IsRequired);
            // The empty name together with IsDefaultCollection lets the child elements sit
            // directly inside the section element, with no wrapping element.
            _propertyDataSource = new ConfigurationProperty("",
                                                              typeof(
                                                                  OpcLiveDataConfigurationElementCollection),
                                                              null,
                                                              ConfigurationPropertyOptions.IsDefaultCollection |
                                                              ConfigurationPropertyOptions.IsRequired);
            // Both properties must be added here, or Properties would not expose them and the
            // getters would have nothing to read.
            _properties = new ConfigurationPropertyCollection();
            _properties.Add(_propertyType);
            _properties.Add(_propertyDataSource);
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        [ConfigurationProperty("type", IsRequired = true)]
        public String Type
        {
            get { return (String)this[_propertyType]; }
        }

        /// <summary>
        /// Gets the data sources.
        /// </summary>
        /// <value>The data sources.</value>
        public ConfigurationElementCollection DataSources
        {
            // Exposes the collection through its base type, so callers needing OPC-specific
            // members must cast it.
            get { return (ConfigurationElementCollection)this[_propertyDataSource]; }
        }

        /// <summary>
        /// Gets the property bag.
        /// </summary>
        /// <value>The property bag.</value>
        protected override ConfigurationPropertyCollection Properties
        {
            get { return _properties; }
        }
    }
}
