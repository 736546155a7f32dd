/*
 * Defines the configuration section that lists database targets and names the active one, plus the
 * read-only interfaces through which the section and each target are exposed. The section keeps
 * its two property descriptors in a static collection and returns it from Properties. That
 * collection defines what the framework parses: the activeDbTarget attribute and the default
 * collection of dbTarget entries.
 */
using System.Configuration;

namespace MisaLio.Server.History
{
    public class DbTargetConfigurationSection : ConfigurationSection, IDbTargetConfigurationSection
    {
        private static ConfigurationPropertyCollection  _properties;

        private static ConfigurationProperty            _dbTargets;
        private static ConfigurationProperty            _activeDbTarget;
        
        static DbTargetConfigurationSection()
        {
            _activeDbTarget = new ConfigurationProperty("activeDbTarget", typeof(string), null, ConfigurationPropertyOptions.None);
            // The empty name combined with IsDefaultCollection lets dbTarget elements sit directly
            // inside the section element. IsRequired makes the collection mandatory.
            _dbTargets      = new ConfigurationProperty("",               typeof(DbTargetConfigurationElementCollection),
                null,
                ConfigurationPropertyOptions.IsDefaultCollection | ConfigurationPropertyOptions.IsRequired);

            _properties     = new ConfigurationPropertyCollection();
            _properties.Add (_activeDbTarget);
            _properties.Add (_dbTargets);
        }
        
        /// <summary>
        /// This has no fallback, so it returns null when the attribute is omitted, and the getter
        /// does not check the name against DbTargets.
        /// </summary>
        [ConfigurationProperty("activeDbTarget", IsRequired=false)]
        public string   ActiveDbTarget
        {
            get { return (string) base[_activeDbTarget]; }
        }

        /// <summary>
        /// It is exposed as the base collection type, but its items are created as
        /// DbTargetConfigurationElement objects keyed by Name.
        /// </summary>
        public ConfigurationElementCollection   DbTargets
        {
            get { return (ConfigurationElementCollection) base[_dbTargets]; }
        }

        protected override ConfigurationPropertyCollection  Properties
        {
            get { return _properties; }
        }
    }

    public interface IDbTargetConfigurationSection
    {
        string      ActiveDbTarget
        {
            get;
        }
        
        ConfigurationElementCollection  DbTargets
        {
            get;
        }
    }

    /// <summary>
    /// DbTargetConfigurationElement implements this view of one target. It has getters only, so the
    /// settings cannot be changed through it.
    /// </summary>
    public interface IDbTargetConfigurationElement
    {
        // Validate Required
        string      Name
        {
            get;
        }

        // Validate Required
        string      ProviderInvariantName
        {
            get;
        }

        // Validate Required
        string      ConnectionString
        {
            get;
        }

        string      WriteCommand
        {
            get;
        }

        int         WriteInterval
        {
            get;
        }

        int         MaxQueryLength
        {
            get;
        }

        string      QueryDelimiter
        {
            get;
        }

        string      WriteTxnBeginCommand
        {
            get;
        }

        string      WriteTxnCommitCommand
        {
            get;
        }

        string      CreateCommand
        {
            get;
        }

        string      MaintenanceCommand
        {
            get;
        }

        int         MaintenanceInterval
        {
            get;
        }

        int         MaxObservationAge
        {
            get;
        }

        string      GetObservationRangeCommand
        {
            get;
        }

        string      GetObservationPrologCommand
        {
            get;
        }

        bool        BatchSelects
        {
            get;
        }
    }
}
