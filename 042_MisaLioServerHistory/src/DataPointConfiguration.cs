/*
 * Reads a history data-point configuration from an XML file and lets callers look up live data
 * item definitions by name. LoadFromFile deserializes the whole file with XmlSerializer into a
 * DataPointConfiguration holding an array of DataPointDefinition and an array of
 * LiveDataItemDefinition, each of which can carry LiveDataItemParameterDefinition name/value
 * entries. After deserializing, it fills each live item's TypeCode from its textual type
 * attribute, so TypeCode is populated only on objects returned by LoadFromFile.
 */
using Common=MisaLio.Common;
using System.Xml.Serialization;
using Config=System.Configuration;
using IO=System.IO;

namespace MisaLio.Server.History
{
    [XmlRoot(
         ElementName="dataPointConfiguration",
         Namespace="http://MisaLio/HistoryDataPoints.xsd",
         IsNullable=false)]
    public class DataPointConfiguration
    {
        [XmlArray(ElementName="dataPoints")]
        [XmlArrayItem(typeof(DataPointDefinition), ElementName="dataPoint")]
        public DataPointDefinition[] DataPointDefinitions;

        [XmlArray(ElementName="dataItems")]
        [XmlArrayItem(typeof(LiveDataItemDefinition), ElementName="dataItem")]
        public LiveDataItemDefinition[] LiveDataItemDefinitions;

        /// <summary>
        /// The reader is disposed before post-processing starts, and errors from opening or parsing
        /// the file reach the caller unchanged.
        /// </summary>
        public static DataPointConfiguration LoadFromFile(string filePath)
        {
            DataPointConfiguration   result;
            using (IO.StreamReader  reader = new IO.StreamReader(filePath))
            {
                XmlSerializer   serializer  = new XmlSerializer(typeof(DataPointConfiguration));
                result = (DataPointConfiguration) serializer.Deserialize(reader);
            }
            // The array can be null when the file has no dataItems element, hence the check;
            // DataPointDefinitions gets no post-processing at all.
            if (result.LiveDataItemDefinitions != null)
            {
                foreach (LiveDataItemDefinition def in result.LiveDataItemDefinitions)
                {
                    // TypeCode has no attribute mapping, so it is derived here from the type
                    // attribute text, replacing whatever deserialization left in the field.
                    def.TypeCode = Common.TypedValue.ResolveTypeCode(def.TypeCodeName);
                }
            }
            return result;
        }

        /// <summary>
        /// Linear search by exact, case-sensitive ordinal comparison of Name. It returns the first
        /// match when names repeat, and null when nothing matches or no items were loaded. A null
        /// name matches an item whose Name is null.
        /// </summary>
        public LiveDataItemDefinition FindLiveDataItemDefinition (string name)
        {
            if (this.LiveDataItemDefinitions == null)
                return null;
            foreach (LiveDataItemDefinition def in this.LiveDataItemDefinitions)
            {
                if (string.CompareOrdinal (def.Name, name) == 0)
                {
                    return def;
                }
            }
            return null;
        }
    }
    
    public class DataPointDefinition
    {
        [XmlAttribute("id")]
        public System.Guid  Id;
        [XmlAttribute("expression")]
        public string       Expression;
        [XmlAttribute("description")]
        public string       Description;
    }

    public class LiveDataItemDefinition
    {
        private const string    _ns = "http://MisaLio/DataItems.xsd";

        [XmlAttribute("id")]
        public System.Guid      Id;
        [XmlAttribute("name")]
        public string           Name;
        [XmlAttribute("description")]
        public string           Description;
        [XmlAttribute("type")]
        public string           TypeCodeName;
        public System.TypeCode  TypeCode;
        [XmlAttribute("dataSource")]
        public string           DataSource;
        [XmlAttribute("templateName")]
        public string           TemplateName;
        [XmlArray(ElementName="parameters")]
        [XmlArrayItem(typeof(LiveDataItemParameterDefinition), ElementName="parameter")]
        public LiveDataItemParameterDefinition[]  Parameters;

        /// <summary>
        /// Copies Parameters into name/value pairs in array order and keeps duplicate names. It
        /// returns null rather than an empty list when no parameters element was loaded.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>
        GetParameterList()
        {
            if (Parameters == null)
                return null;
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>
            result = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>
                (Parameters.Length);
            for (int i = 0; i < Parameters.Length; ++i)
            {
                result.Add (new System.Collections.Generic.KeyValuePair<string, string>(Parameters[i].Name, Parameters[i].Value));
            }
            return result;
        }
    }

    public class LiveDataItemParameterDefinition
    {
        [XmlAttribute("name")]
        public string     Name;
        [XmlAttribute("value")]
        public string     Value;
    }
}
