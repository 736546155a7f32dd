using System;
using System.Configuration;

namespace MisaLio.Server.DataSource {

    /// <summary>
    /// Represents a complete configuration element for a given DataSource.
    /// </summary>
    /// <remarks>
    /// An implementation of ILiveDataSource will extract its configuration
    /// information from this element.
    /// </remarks>
    public abstract class DataSourceConfigurationElementBase : ConfigurationElement, IDataSourceConfigurationElement {

        // For access by derived implementations, these need name visibility.
        /// <summary>
        /// The property collection holding this element's configuration properties.
        /// </summary>
        protected static ConfigurationPropertyCollection _properties;

        /// <summary>
        /// The Name property.
        /// </summary>
        protected static ConfigurationProperty _name;

        /// <summary>
        /// The SampleBufferLength property.
        /// </summary>

        protected static ConfigurationProperty _sampleBufferLength;
        /// <summary>
        /// The AnalogDeadband property.
        /// </summary>

        protected static ConfigurationProperty _analogDeadband;

        /// <summary>
        /// The property collection holding this element's template configuration elements.
        /// </summary>

        protected static ConfigurationProperty _templates;


        /// <summary>
        /// Initializes the properties collection with
        /// configuration properties defined by this element.
        /// </summary>


        protected static void InitializeBase() {

             _name = new ConfigurationProperty("name", typeof(string), null, 
                    ConfigurationPropertyOptions.IsRequired);
            _sampleBufferLength = new ConfigurationProperty("sampleBufferLength", typeof(int), 16, 
                    ConfigurationPropertyOptions.None);
            _analogDeadband = new ConfigurationProperty("analogDeadband", typeof(double), null, 
                    ConfigurationPropertyOptions.None);
            _templates = new ConfigurationProperty("templates", typeof(TemplateConfigurationElementCollection), 
                    null, 
                    ConfigurationPropertyOptions.IsDefaultCollection | ConfigurationPropertyOptions.IsRequired);

            _properties = new ConfigurationPropertyCollection();
            _properties.Add(_name);
            _properties.Add(_sampleBufferLength);
            _properties.Add(_analogDeadband);
            _properties.Add(_templates);
        }


        /// <summary>
        /// Gets or sets the name property value.
        /// </summary>
        [ConfigurationPropertyAttribute("name", IsRequired = true)]
        public string Name { 
            get { return (string)this[_name]; }
            set { this[_name] = value; }
        }

        /// <summary>
        /// Gets or sets the sample buffer length.
        /// </summary>
        [ConfigurationPropertyAttribute("sampleBufferLength", IsRequired = false, DefaultValue = 16)]
        public int SampleBufferLength {
            get { 
                if (this[_sampleBufferLength] != null)
                    return (int)this[_sampleBufferLength];
                return 16;
            }
            set { 
                this[_sampleBufferLength] = value; 
            }
        }

        /// <summary>
        /// Gets or sets the analog deadband value.
        /// </summary>
        [ConfigurationPropertyAttribute("analogDeadband", IsRequired = false)]
        public double AnalogDeadband {
            get {
                if (this[_analogDeadband] != null)
                    return (double)this[_analogDeadband];
                return 0.0;
            }
            set {
                this[_analogDeadband] = Math.Abs(value);
            }
        }

        /// <summary>
        /// Gets or sets the template configuration element collection.
        /// </summary>
        [ConfigurationPropertyAttribute("templates", IsRequired = true)]
        public TemplateConfigurationElementCollection Templates {
            get { return (TemplateConfigurationElementCollection)this[_templates]; }
        }


    }
}
