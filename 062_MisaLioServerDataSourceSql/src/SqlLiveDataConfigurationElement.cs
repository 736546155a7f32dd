/*
 * Maps the XML attributes of one SQL live data source onto typed properties. These cover the
 * provider invariant name, the connection string, the update rate, the reset timeout, the maximum
 * query length and the query delimiter, plus two flags named batchSelects and
 * useZeroAndOneForBoolean. Each public property reads and writes through the element indexer,
 * keyed by a static ConfigurationProperty. The static constructor builds those descriptors once
 * and adds them to the inherited _properties collection, so the indexer keys and the registered
 * descriptors are the same objects. Optional values fall back in their getters to the same
 * defaults their descriptors declare.
 */
using System.Configuration;

namespace MisaLio.Server.DataSource.Sql
{
  public class SqlLiveDataConfigurationElement : DataSourceConfigurationElementBase
   {
       #region Configuration Propertyies
       [ConfigurationProperty("sqlProviderInvariantName", IsRequired = true)]
        public string SqlProviderInvariantName
        {
            get
            {
                // The indexer key must be the same ConfigurationProperty instance that the static
                // constructor registers, and the cast to string matches the typeof(string) given
                // to that descriptor.
                return (string)this[_sqlProviderInvariantName];
            }
            set
            {
                this[_sqlProviderInvariantName] = value;
            }
        }

        [ConfigurationProperty("connectionString", IsRequired = true)]
        public string ConnectionString
        {
            get
            {
                return (string)this[_connectionString];
            }
            set
            {
                this[_connectionString] = value;
            }
        }
        [ConfigurationProperty("updateRate", IsRequired = true)]
        public int UpdateRate
        {
            get
            {
                // Unboxes the stored value as an int, matching the typeof(int) in the _updateRate
                // descriptor; no range or unit check is applied here.
                return (int)this[_updateRate];
            }
            set
            {
                this[_updateRate] = value;
            }
        }

        [ConfigurationProperty("resetTimeout", IsRequired = false, DefaultValue = 10)]
        public int ResetTimeout
        {
            get
            {
                // Returns 10 when the indexer yields null, the same value as the descriptor
                // default, so an omitted resetTimeout attribute reads as 10 on either path.
                if (this[_resetTimeout] == null)
                    return 10;
                else
                    return ((int)this[_resetTimeout]);
            }
            set
            {
                this[_resetTimeout] = value;
            }
        }

        [ConfigurationProperty("maxQueryLength", IsRequired = true)]
        public int MaxQueryLength
        {
            get
            {
                // Like updateRate, this is a required int that is returned as stored, with no
                // bounds check in this class.
                return (int)this[_maxQueryLength];
            }
            set
            {
                this[_maxQueryLength] = value;
            }
        }
        [ConfigurationProperty("queryDelimiter", IsRequired = true)]
        public string QueryDelimiter
        {
            get
            {
                return (string)this[_queryDelimiter];
            }
            set
            {
                this[_queryDelimiter] = value;
            }
        }

        [ConfigurationProperty("batchSelects", IsRequired = false, DefaultValue = true)]
        public bool BatchSelects
        {
            get
            {
                // An omitted batchSelects attribute reads as true, both through this null check
                // and through the descriptor default of true.
                if (this[_batchSelects] == null)
                    return true;
                return (bool)this[_batchSelects];
            }
            set
            {
                this[_batchSelects] = value;
            }
        }
        
        [ConfigurationProperty("useZeroAndOneForBoolean", IsRequired = false, DefaultValue = true)]
        public bool UseZeroAndOneForBoolean
        {
            get
            {
                // Mirrors batchSelects: a null from the indexer or an omitted attribute both read
                // as true.
                if (this[_useZeroAndOneForBoolean] == null)
                    return true;
                return (bool)this[_useZeroAndOneForBoolean];
            }
            set
            {
                this[_useZeroAndOneForBoolean] = value;
            }
        }

        #endregion Configuration Properties

        #region Property declarations
        /// <summary>
        /// These static descriptors are shared by every instance and stay null until the static
        /// constructor runs, which happens before any instance is created, so the accessors never
        /// see them unset.
        /// </summary>
        private static ConfigurationProperty _sqlProviderInvariantName = null;
        private static ConfigurationProperty _connectionString = null;
        private static ConfigurationProperty _updateRate = null;
        private static ConfigurationProperty _resetTimeout = null;
        private static ConfigurationProperty _maxQueryLength = null;
        private static ConfigurationProperty _queryDelimiter = null;
        private static ConfigurationProperty _batchSelects = null;
        private static ConfigurationProperty _useZeroAndOneForBoolean = null;
              
    
        // Static c'tor
        static SqlLiveDataConfigurationElement()
        {
            // InitializeBase is called before the descriptors are built and before they are added
            // to the inherited _properties collection.
            InitializeBase();
            // Construct properties
            _sqlProviderInvariantName = new ConfigurationProperty("sqlProviderInvariantName",
                typeof(string), null, ConfigurationPropertyOptions.IsRequired);
            _connectionString = new ConfigurationProperty("connectionString",
                typeof(string), null, ConfigurationPropertyOptions.IsRequired);
            _updateRate = new ConfigurationProperty("updateRate",
                typeof(int), null, ConfigurationPropertyOptions.IsRequired);
            // Only resetTimeout, batchSelects and useZeroAndOneForBoolean use
            // ConfigurationPropertyOptions.None with a default value, while the other five are
            // marked IsRequired with no default.
            _resetTimeout = new ConfigurationProperty("resetTimeout",
                typeof(int), 10, ConfigurationPropertyOptions.None);
            _maxQueryLength = new ConfigurationProperty("maxQueryLength",
                typeof(int), null, ConfigurationPropertyOptions.IsRequired);
            _queryDelimiter = new ConfigurationProperty("queryDelimiter",
                typeof(string), null, ConfigurationPropertyOptions.IsRequired);
            _batchSelects = new ConfigurationProperty("batchSelects",
                typeof(bool), true, ConfigurationPropertyOptions.None);
            _useZeroAndOneForBoolean = new ConfigurationProperty("useZeroAndOneForBoolean",
                typeof(bool), true, ConfigurationPropertyOptions.None);
    
            // Add the properties in the static c'tors.
            _properties.Add(_sqlProviderInvariantName);
            // The add order differs from the field order, with updateRate added before
            // connectionString, and each of the eight descriptors is added exactly once.
            _properties.Add(_updateRate);
            _properties.Add(_connectionString);
            _properties.Add(_resetTimeout);
            _properties.Add(_maxQueryLength);
            _properties.Add(_queryDelimiter);
            _properties.Add(_batchSelects);
            _properties.Add(_useZeroAndOneForBoolean);
        }
        #endregion Property declarations


    }
}
