using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using MisaLio.Common;

namespace MisaLio.Server.Alarm
{
    /// <summary>
    /// Definition of a live (implicit) data item.
    /// </summary>
    public class LiveDataItemDefinition
    {
        private const string _ns = "http://MisaLio/DataItems.xsd";

        [XmlAttribute("id")]
        public Guid Id;

        [XmlAttribute("name")]
        public string Name;

        [XmlAttribute("description")]
        public string Description;

        [XmlAttribute("type")]
        public string TypeCodeName;

        public TypeCode TypeCode;

        [XmlAttribute("dataSource")]
        public string DataSource;

        [XmlAttribute("templateName")]
        public string TemplateName;

        [XmlArray(ElementName = "parameters")]
        [XmlArrayItem(typeof(LiveDataItemParameterDefinition), ElementName = "parameter")]
        public LiveDataItemParameterDefinition[] Parameters;

        /// <summary>
        /// Get the parameters as a list of key value pairs.
        /// Null is returned if parameter collection is not populated.
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePair<string, string>> GetParameterList()
        {
            // No parameters - return null
            if (this.Parameters == null)
            {   return null;
            }

            var list = new List<KeyValuePair<string, string>>(Parameters.Length);

            for (int i = 0; i < Parameters.Length; i++)
            {
                list.Add(new KeyValuePair<string, string>(Parameters[i].Name, Parameters[i].Value));
            }

            return list;
        }
    }

    /// <summary>
    /// Definition of a live data item parameter
    /// </summary>
    /// Defines an individual parameter for an implicit data item
    public class LiveDataItemParameterDefinition
    {
        [XmlAttribute("name")]
        public string Name;

        [XmlAttribute("value")]
        public string Value;
    }
}
