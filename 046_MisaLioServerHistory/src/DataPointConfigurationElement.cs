/*
 * Describes one data point with a required id and a required description, each read and written
 * through the base indexer.
 */
using System.Configuration;

namespace MisaLio.Server.History
{
    public class DataPointConfigurationElement : ConfigurationElement
    {
		private static ConfigurationPropertyCollection _properties;
		private static readonly ConfigurationProperty _id;
		private static readonly ConfigurationProperty _description;

        /// <summary>
        /// Builds the descriptors once for the type. Because both are required, a dataPoint without
        /// an id or description attribute makes loading fail.
        /// </summary>
        static DataPointConfigurationElement() {
			_id = new ConfigurationProperty("id", typeof(string), null,
				ConfigurationPropertyOptions.IsRequired);
			_description = new ConfigurationProperty("description", typeof(string), null,
				ConfigurationPropertyOptions.IsRequired);

			_properties = new ConfigurationPropertyCollection();
			_properties.Add(_id);
			_properties.Add(_description);
		}

		[ConfigurationProperty("id", IsRequired = true)]
		public string Id
		{
			get { return (string)base[_id]; }
			set { base[_id] = value; }
		}


		[ConfigurationProperty("description", IsRequired = true)]
        public string Description
        {
			get { return (string)base[_description]; }
			set { base[_description] = value; }
        }
    }
}
