using System.Configuration;

namespace MisaLio.Server.DataSource {
    /// <summary>
    /// Represents a complete template configuration element collection for a given DataSource.
    /// </summary>
    /// <remarks>
    /// This class's contructor initializes a device template (i.e. device type) definition
    /// combining an unused device instance with a device template name.  The template is
    /// recorded into the configuration information so that subsequent device parameter binds
    /// can transition the template for such new devices (but now with a full path through
    /// their device address).
    /// </remarks>
    public class TemplateConfigurationElementCollection:ConfigurationElementCollection {

        /// <summary>
        /// The custom configuration section base type used to read and write the collection.
        /// </summary>
        public override ConfigurationElementCollectionType CollectionType {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        /// <summary>
        /// The child element name used to serialize to the configuration section.
        /// </summary>
        protected override string ElementName {
            get { return "template"; }
        }

        /// <summary>
        /// Constructs a new template configuration element.
        /// </summary>
        /// <returns>The new template configuration element.</returns>
        
        protected override ConfigurationElement CreateNewElement() {
            return new TemplateConfigurationElement();
        }

        /// <summary>
        /// Create the collection's element key.
        /// </summary>
        /// <param name="element">The template configuration element for this key.</param>
        /// <returns>The key to use (currently the element's name attribute).</returns>
        protected override object GetElementKey(ConfigurationElement element) {
            return ((TemplateConfigurationElement)element).Name;
        }
    }
}
