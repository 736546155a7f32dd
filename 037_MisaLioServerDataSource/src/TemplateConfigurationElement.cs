using System;
using System.Configuration;

namespace MisaLio.Server.DataSource {

    /// <summary>
    /// Represents a complete template configuration element for a given DataSource.
    /// </summary>
    /// <remarks>
    /// This element corresponds to a device's read/write address plus
    /// the APL C Library name for the device type.  Since the C-Library name
    /// is added to the device path, it is effectively a template for the device.
    /// The template name is how it will be known by the elapi library.  It is
    /// in this class in order to give the datasource implementation (i.e. LiveData)
    /// the hook to know if the device type is a configured type.  Otherwise, it
    /// can reject subscription to devices (and their corresponding device parameters)
    /// not belonging to it. This is important because multiple datasource implementations
    /// dlls may be registered with LiveData, but each one only knows of its own device
    /// types and addressing.
    /// </remarks>
    public class TemplateConfigurationElement: ConfigurationElement {
        private static ConfigurationPropertyCollection _properties;

        private static readonly ConfigurationProperty _name;
        private static readonly ConfigurationProperty _type;
        private static readonly ConfigurationProperty _readPath;
        private static readonly ConfigurationProperty _writePath;
        private static readonly ConfigurationProperty _canWrite;

        static TemplateConfigurationElement() {
            _name = new ConfigurationProperty("name", typeof(string), null, ConfigurationPropertyOptions.IsRequired);
            _type = new ConfigurationProperty("type", typeof(string), null, ConfigurationPropertyOptions.IsRequired);
            _readPath = new ConfigurationProperty("readPath", typeof(string), null, ConfigurationPropertyOptions.IsRequired);
            _writePath = new ConfigurationProperty("writePath", typeof(string), null, ConfigurationPropertyOptions.None);
            _canWrite = new ConfigurationProperty("canWrite", typeof(bool), null, ConfigurationPropertyOptions.None);

            _properties = new ConfigurationPropertyCollection();
            _properties.Add(_name);
            _properties.Add(_type);
            _properties.Add(_readPath);
            _properties.Add(_writePath);
            _properties.Add(_canWrite);
        }

        /// <summary>
        /// The template's name.
        /// </summary>
        [ConfigurationPropertyAttribute("name", IsRequired=true)]
        public string Name { 
            get { return (string)this[_name]; }
            set { this[_name] = value; }
        }

        /// <summary>
        /// The retrieved state variable type for this device when it is sampled.
        /// </summary>
        [ConfigurationPropertyAttribute("type", IsRequired=true)]
        public TypeCode Type {
            get { 
               string s = this[_type].ToString();
               if ( s.Equals("Int32"))
                    return TypeCode.Int32;
                if ( s.Equals("UInt32"))
                    return TypeCode.UInt32;
                if ( s.Equals("Int16"))
                    return TypeCode.Int16;
                if ( s.Equals("UInt16"))
                    return TypeCode.UInt16;
                if ( s.Equals("Byte"))
                    return TypeCode.Byte;
                if ( s.Equals("SByte"))
                    return TypeCode.SByte;
                if ( s.Equals("Int64"))
                    return TypeCode.Int64;
                if ( s.Equals("UInt64"))
                    return TypeCode.UInt64;
                if ( s.Equals("Boolean"))
                    return TypeCode.Boolean;
                if ( s.Equals("String"))
                    return TypeCode.String;
                if ( s.Equals("Double"))
                    return TypeCode.Double;
                if ( s.Equals("Single"))
                    return TypeCode.Single;
		        throw new ArgumentException("Type not supported " + s);
            }
            set { 
                this[_type] = value.ToString();
            }
        }

        /// <summary>
        /// True when parameter value may be changed.
        /// </summary>
        [ConfigurationPropertyAttribute("canWrite", IsRequired=false)]
        public bool CanWrite {
            get { 
                if (this[_canWrite] == null)
                    return false;
                return (bool)this[_canWrite];
            }
            set { 
                this[_canWrite] = value;
            }
        }

        /// <summary>
        /// The path used by elapi to read from the device.
        /// </summary>
        /// <remarks>
        /// Combine it with the device's or device type's template name to
        /// obtain the full path for the device's C-Libray API.
        /// </remarks>
        [ConfigurationPropertyAttribute("readPath", IsRequired=true)]
        public string ReadPath {
            get { return (string)this[_readPath]; }
            set { this[_readPath] = value; }
        }

        /// <summary>
        /// The path used by elapi to write to the device.
        /// </summary>
        /// <remarks>
        /// Combine it with the device's or device type's template name to
        /// obtain the full path for the device's C-Libray API.
        /// </remarks>
        [ConfigurationPropertyAttribute("writePath", IsRequired=false)]
        public string WritePath {
            get { return (string)this[_writePath]; }
            set { this[_writePath] = value; }
        }

    }
}
