/*
 * Holds the settings of one database target as a System.Configuration element: provider and
 * connection strings, a set of optional command texts, integer intervals and limits, a query
 * delimiter and a batching flag. A static constructor builds one ConfigurationProperty descriptor
 * per attribute, and every accessor reads and writes its value through base[descriptor]. Optional
 * strings read back as empty strings, and the optional numbers and the flag fall back to fixed
 * defaults, so callers never see null for those. Required values are returned as stored, without a
 * fallback.
 */
using System.Configuration;

namespace MisaLio.Server.History
{
    public class DbTargetConfigurationElement : ConfigurationElement, IDbTargetConfigurationElement
    {
        /// <summary>
        /// Gathers all sixteen descriptors and is built once in the static constructor.
        /// </summary>
        private static ConfigurationPropertyCollection  _properties;
        
        /// <summary>
        /// The descriptors are static and shared by every instance; they serve as keys into the
        /// base class's per-instance value store.
        /// </summary>
        private static ConfigurationProperty    _name;
        private static ConfigurationProperty    _providerInvariantName;
        private static ConfigurationProperty    _connectionString;
        private static ConfigurationProperty    _createCommand;
        private static ConfigurationProperty    _writeCommand;
        private static ConfigurationProperty    _maintenanceCommand;
        private static ConfigurationProperty    _getObservationRangeCommand;
        private static ConfigurationProperty    _getObservationPrologCommand;
        private static ConfigurationProperty    _writeInterval;
        private static ConfigurationProperty    _maintenanceInterval;
        private static ConfigurationProperty    _maxObservationAge;
        private static ConfigurationProperty    _maxQueryLength;
        private static ConfigurationProperty    _queryDelimiter;
        private static ConfigurationProperty    _writeTxnBeginCommand;
        private static ConfigurationProperty    _writeTxnCommitCommand;
        private static ConfigurationProperty    _batchSelects;
        

        /// <summary>
        /// Runs once before the type is first used, so every descriptor exists before any accessor
        /// indexes base with it. The attribute names here must match the ConfigurationProperty
        /// attributes on the accessors. The defaults 5, 60, 3600 and true appear here, in those
        /// attributes and in the getters, so a change has to be made in all three places.
        /// </summary>
        static DbTargetConfigurationElement()
        {
            _name = new ConfigurationProperty ("name", typeof (string), null, ConfigurationPropertyOptions.IsRequired);
            _providerInvariantName = new ConfigurationProperty ("providerInvariantName", typeof (string), null, ConfigurationPropertyOptions.IsRequired);
            _connectionString = new ConfigurationProperty ("connectionString", typeof (string), null, ConfigurationPropertyOptions.IsRequired);
            _createCommand = new ConfigurationProperty ("createCommand", typeof (string), null, ConfigurationPropertyOptions.None);
            _writeCommand = new ConfigurationProperty ("writeCommand", typeof (string), null, ConfigurationPropertyOptions.None);
            _maintenanceCommand = new ConfigurationProperty ("maintenanceCommand", typeof (string), null, ConfigurationPropertyOptions.None);
            _getObservationRangeCommand = new ConfigurationProperty ("getObservationRangeCommand", typeof (string), null, ConfigurationPropertyOptions.None);
            _getObservationPrologCommand = new ConfigurationProperty ("getObservationPrologCommand", typeof (string), null, ConfigurationPropertyOptions.None);
            _writeInterval = new ConfigurationProperty ("writeInterval", typeof (int), 5, ConfigurationPropertyOptions.None);
            _maintenanceInterval = new ConfigurationProperty ("maintenanceInterval", typeof (int), 60, ConfigurationPropertyOptions.None);
            _maxObservationAge = new ConfigurationProperty ("maxObservationAge", typeof (int), 3600, ConfigurationPropertyOptions.None);
            // This descriptor has no default, so the value has to come from the configuration
            // file.
            _maxQueryLength = new ConfigurationProperty ("maxQueryLength", typeof (int), null, ConfigurationPropertyOptions.IsRequired);
            // This is required and has no default, like maxQueryLength.
            _queryDelimiter = new ConfigurationProperty ("queryDelimiter", typeof (string), null, ConfigurationPropertyOptions.IsRequired);
            _writeTxnBeginCommand = new ConfigurationProperty ("writeTxnBeginCommand", typeof (string), null, ConfigurationPropertyOptions.None);
            _writeTxnCommitCommand = new ConfigurationProperty ("writeTxnCommitCommand", typeof (string), null, ConfigurationPropertyOptions.None);
            _batchSelects = new ConfigurationProperty ("batchSelects", typeof (bool), true, ConfigurationPropertyOptions.None);
            
            _properties = new ConfigurationPropertyCollection();
            _properties.Add(_name);
            _properties.Add(_providerInvariantName);
            _properties.Add(_connectionString);
            _properties.Add(_createCommand);
            _properties.Add(_writeCommand);
            _properties.Add(_maintenanceCommand);
            _properties.Add(_getObservationRangeCommand);
            _properties.Add(_getObservationPrologCommand);
            _properties.Add(_writeInterval);
            _properties.Add(_maintenanceInterval);
            _properties.Add(_maxObservationAge);
            _properties.Add(_maxQueryLength);
            _properties.Add(_queryDelimiter);
            _properties.Add(_writeTxnBeginCommand);
            _properties.Add(_writeTxnCommitCommand);
            _properties.Add(_batchSelects);
        }


        [ConfigurationProperty ("name", IsRequired=true)]
        public string   Name
        {
            get { return (string) base[_name]; }
            set { base[_name] = value; }
        }

        [ConfigurationProperty ("providerInvariantName", IsRequired=true)]
        public string   ProviderInvariantName
        {
            get { return (string) base[_providerInvariantName]; }
            set { base[_providerInvariantName] = value; }
        }

        [ConfigurationProperty ("connectionString", IsRequired=true)]
        public string   ConnectionString
        {
            get { return (string) base[_connectionString]; }
            set { base[_connectionString] = value; }
        }

        [ConfigurationProperty ("createCommand", IsRequired=false)]
        public string   CreateCommand
        {
            // For optional command texts the descriptor default is null, and the getter maps that
            // to string.Empty so callers can test the length instead of checking for null.
            get { return (base[_createCommand] != null ? (string) base[_createCommand] : string.Empty); }
            set { base[_createCommand] = value; }
        }

        [ConfigurationProperty ("writeCommand", IsRequired=false)]
        public string   WriteCommand
        {
            get { return (base[_writeCommand] != null ? (string) base[_writeCommand] : string.Empty); }
            set { base[_writeCommand] = value; }
        }

        [ConfigurationProperty ("maintenanceCommand", IsRequired=false)]
        public string   MaintenanceCommand
        {
            get { return (base[_maintenanceCommand] != null ? (string) base[_maintenanceCommand] : string.Empty); }
            set { base[_maintenanceCommand] = value; }
        }

        [ConfigurationProperty ("getObservationRangeCommand", IsRequired=false)]
        public string   GetObservationRangeCommand
        {
            get { return (base[_getObservationRangeCommand] != null ? (string) base[_getObservationRangeCommand] : string.Empty); }
            set { base[_getObservationRangeCommand] = value; }
        }

        [ConfigurationProperty ("getObservationPrologCommand", IsRequired=false)]
        public string   GetObservationPrologCommand
        {
            get { return (base[_getObservationPrologCommand] != null ? (string) base[_getObservationPrologCommand] : string.Empty); }
            set { base[_getObservationPrologCommand] = value; }
        }

        [ConfigurationProperty ("writeInterval", IsRequired=false, DefaultValue=5)]
        public int      WriteInterval
        {
            // If no value is stored, the null check returns 5, which matches the declared default.
            get { return (base[_writeInterval] != null ? (int) base[_writeInterval] : 5); }
            set { base[_writeInterval] = value; }
        }

        [ConfigurationProperty ("maintenanceInterval", IsRequired=false, DefaultValue=60)]
        public int      MaintenanceInterval
        {
            // The fallback is 60, the same as the descriptor default.
            get { return (base[_maintenanceInterval] != null ? (int) base[_maintenanceInterval] : 60); }
            set { base[_maintenanceInterval] = value; }
        }

        [ConfigurationProperty ("maxObservationAge", IsRequired=false, DefaultValue=3600)]
        public int      MaxObservationAge
        {
            // For example, an omitted maxObservationAge reads back as 3600 through either the
            // default or this fallback.
            get { return (base[_maxObservationAge] != null ? (int) base[_maxObservationAge] : 3600); }
            set { base[_maxObservationAge] = value; }
        }

        [ConfigurationProperty ("maxQueryLength", IsRequired=true)]
        public int      MaxQueryLength
        {
            // There is no fallback here: unboxing a null value to int throws
            // NullReferenceException, so this getter relies on the attribute being present.
            get { return (int) base[_maxQueryLength]; }
            set { base[_maxQueryLength] = value; }
        }

        [ConfigurationProperty ("queryDelimiter", IsRequired=true)]
        public string   QueryDelimiter
        {
            // Unlike the optional command getters, this returns the raw stored string, which is
            // null if nothing is stored.
            get { return (string) base[_queryDelimiter]; }
            set { base[_queryDelimiter] = value; }
        }

        [ConfigurationProperty ("writeTxnBeginCommand", IsRequired=false)]
        public string   WriteTxnBeginCommand
        {
            // The transaction begin text falls back to an empty string in the same way as the
            // other optional commands.
            get { return (base[_writeTxnBeginCommand] != null ? (string) base[_writeTxnBeginCommand] : string.Empty); }
            set { base[_writeTxnBeginCommand] = value; }
        }

        [ConfigurationProperty ("writeTxnCommitCommand", IsRequired=false)]
        public string   WriteTxnCommitCommand
        {
            get { return (base[_writeTxnCommitCommand] != null ? (string) base[_writeTxnCommitCommand] : string.Empty); }
            set { base[_writeTxnCommitCommand] = value; }
        }

        [ConfigurationProperty ("batchSelects", IsRequired=false, DefaultValue=true)]
        public bool     BatchSelects
        {
            // An omitted batchSelects reads back as true.
            get { return (base[_batchSelects] != null ? (bool) base[_batchSelects] : true); }
            set { base[_batchSelects] = value; }
        }
    }
}
