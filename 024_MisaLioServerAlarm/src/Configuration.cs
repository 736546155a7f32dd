/*
 * Reads an alarm configuration from XML with XmlSerializer, then checks and fills in the values
 * that the serializer cannot. LoadFromFile sets each live data item's type code and checks every
 * priority level's colors. It turns the priority names into a map that threshold definitions use
 * to find their numeric priority, and it requires exactly one active deployment state. The map has
 * to be complete before the thresholds are read. The other serializable classes only describe the
 * shape of the XML. The database target classes instead read an application configuration section
 * through System.Configuration: a section names the active target and holds a default collection
 * of dbTarget elements keyed by name.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using MisaLio.Common;
using MisaLio.Common.Dto.Alarm;

namespace MisaLio.Server.Alarm
{
    /// <summary>
    /// The root element has to match this name and namespace, or Deserialize throws
    /// InvalidOperationException; child elements without their own namespace take this one.
    /// </summary>
    [XmlRoot(ElementName = "alarmConfiguration",
        Namespace = "http://MisaLio/Alarms.xsd",
        IsNullable = false)]
    public class AlarmConfiguration
    {
        /// <summary>
        /// An int attribute: if it is missing, the field stays 0, and a non-numeric value makes
        /// deserialization fail.
        /// </summary>
        [XmlAttribute("maxMessageLength")]
        public int MaxMessageLength;

        [XmlAttribute("batchSessionLifeSpan")]
        public int BatchSessionLifeSpan;

        // This controls which alarms are load to memory
        [XmlArray(ElementName = "alarmGroups")]
        [XmlArrayItem(typeof(AlarmDefinitionGroup), ElementName = "alarmGroup")]
        public AlarmDefinitionGroup[] AlarmDefinitionGroups;

        /// <summary>
        /// Each item's TypeCode field is left unset by the serializer and is only filled in by
        /// LoadFromFile from TypeCodeName.
        /// </summary>
        [XmlArray(ElementName = "dataItems")]
        [XmlArrayItemAttribute(typeof(LiveDataItemDefinition), ElementName = "dataItem")]
        public LiveDataItemDefinition[] LiveDataItemDefinitions;

        /// <summary>
        /// Names must be unique, because LoadFromFile adds them to a dictionary with Add; two
        /// levels named "High" throw ArgumentException.
        /// </summary>
        [XmlArray(ElementName = "priorityLevels")]
        [XmlArrayItem(typeof(PriorityLevel), ElementName = "priorityLevel")]
        public PriorityLevel[] PriorityLevels;

        /// <summary>
        /// LoadFromFile accepts this array only if exactly one entry has IsActive set and no entry
        /// has an empty name.
        /// </summary>
        [XmlArray(ElementName = "deploymentStates")]
        [XmlArrayItem(typeof(DeploymentState), ElementName = "deploymentState")]
        public DeploymentState[] DeploymentStates;

        /// <summary>
        /// This field is private, so the serializer ignores it; only LoadFromFile assigns it, after
        /// all states are checked.
        /// </summary>
        private DeploymentState _currentDeploymentState;
        /// <summary>
        /// The property is get-only, so the XML cannot set it. On an object returned by
        /// LoadFromFile it is never null, but on one built any other way it stays null.
        /// </summary>
        public DeploymentState CurrentDeploymentState
        {
            get { return _currentDeploymentState; }
        }

        /// <summary>
        /// Loads the configuration from the file. Validates references between different
        /// config file sections and resolves particular values
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static AlarmConfiguration LoadFromFile(string filePath)
        {
            // Built in stages: first deserialized, then changed in place by each check below. A
            // caller never sees it half done, because any failure throws before the return.
            AlarmConfiguration rval;

            // Load the XML first
            using (StreamReader reader = new StreamReader(filePath))
            {
                // Deserialize and every check below run inside the using block, so the reader is
                // closed whether the load succeeds or throws.
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(AlarmConfiguration));
                rval = (AlarmConfiguration)xmlSerializer.Deserialize(reader);

                // Resolve live data item types 
                foreach (LiveDataItemDefinition liveDataItem in rval.LiveDataItemDefinitions)
                {
                    // The resolved code is stored on the item itself, so later readers use
                    // TypeCode and not the string.
                    liveDataItem.TypeCode = TypedValue.ResolveTypeCode(liveDataItem.TypeCodeName);
                }

                // Build a hashmap of priority levels. Check if the colors are proper
                Dictionary<string, int> priorityMap = new Dictionary<string, int>();
                // A missing priorityLevels section leaves this array null, and foreach over a null
                // array throws NullReferenceException; the same holds for the alarm group and
                // deployment state loops.
                foreach (PriorityLevel plItem in rval.PriorityLevels)
                {
                    // Color.FromName does not fail on an unknown name; it returns a color whose
                    // IsKnownColor is false, and that check is what turns a typo into an error.
                    System.Drawing.Color bgColor = System.Drawing.Color.FromName(plItem.Background);
                    if (!bgColor.IsKnownColor)
                    {
                        throw new ArgumentException(
                            String.Format("Cannot convert priority level background color '{0}' to a known color.", plItem.Background));
                    }

                    // Both colors are checked here once, so that ToDto can later convert them
                    // without checking again.
                    System.Drawing.Color fgColor = System.Drawing.Color.FromName(plItem.Foreground);
                    if (!fgColor.IsKnownColor)
                    {
                        throw new ArgumentException(
                            String.Format("Cannot convert priority level foreground color '{0}' to a known color.", plItem.Foreground));
                    }

                    // The map goes from name to Value. For example, a level named "High" with
                    // value 3 makes a threshold with priority "High" get Priority 3.
                    priorityMap.Add(plItem.Name, plItem.Value);
                }



                // Resolve priority level names of the alarm thresholds
                // This basically checks all alarm definitions
                foreach (AlarmDefinitionGroup group in rval.AlarmDefinitionGroups)
                {
                    // This runs only after priorityMap is complete, since each threshold looks its
                    // priority up by name in that map.
                    foreach (AlarmDefinition alarmDef in group.AlarmDefinitions)
                    {
                        // A null array, which is what the serializer leaves when the thresholds
                        // element is missing, and an empty one are both rejected, so every alarm
                        // that loads has at least one threshold.
                        if (alarmDef.ThresholdDefinitions == null || alarmDef.ThresholdDefinitions.Length == 0)
                        {
                            throw new ArgumentException(
                                String.Format("Alarm {0} has no thresholds. Please add at least one.",
                                alarmDef.Id));
                        }

                        foreach (AlarmThresholdDefinition thDef in alarmDef.ThresholdDefinitions)
                        {
                            // The alarm definition is passed in only so that an error message can
                            // name the alarm's Id.
                            thDef.ResolvePriorityName(alarmDef, priorityMap);
                        }
                    }
                }

                // Final proof of concept - deployment states
                rval._currentDeploymentState = null;
                // At most one active state is allowed. For example, with A active, B inactive and
                // C active, A is stored first and the loop throws at C, naming A and C.
                foreach (DeploymentState state in rval.DeploymentStates)
                {
                    // A state with an empty name is rejected even if it is not active.
                    if (String.IsNullOrEmpty(state.Name))
                    {
                        throw new ArgumentException(
                            "Deployment state name cannot be empty");
                    }

                    if (state.IsActive)
                    {   if (rval._currentDeploymentState == null)
                        {   rval._currentDeploymentState = state;
                        }
                        else
                        {   throw new ArgumentException(
                            String.Format("Cannot have multiple active deployment states: {0} and {1}",
                            rval._currentDeploymentState.Name, state.Name));
                        }       
                    }
                }

                // This covers both the case with no active state and the case of an empty
                // deploymentStates array.
                if (rval._currentDeploymentState == null)
                {   throw new ArgumentException(
                        "None of the deployment states is marked as active");
                }
            }

            // By this point every threshold has its numeric Priority and exactly one deployment
            // state is current.
            return rval;
        }

        /// <summary>
        /// Returns null if element not found.
        /// </summary>
        public LiveDataItemDefinition FindLiveDataDefinition(string name)
        {
            // Linear search with an ordinal, case-sensitive match: "Temp" does not find "temp". If
            // names repeat, the first match is returned.
            foreach (LiveDataItemDefinition item in this.LiveDataItemDefinitions)
            {
                if (String.CompareOrdinal(item.Name, name) == 0)
                {
                    return item;
                }
            }

            return null;
        }
    }


    /// <summary>
    /// Defines a group of alarm entities
    /// </summary>
    public class AlarmDefinitionGroup
    {
        [XmlAttribute("id")]
        public Guid Id;

        [XmlAttribute("description")]
        public string Description;

        [XmlArray(ElementName = "alarms")]
        [XmlArrayItem(typeof(AlarmDefinition), ElementName = "alarm")]
        public AlarmDefinition[] AlarmDefinitions;
    }


    /// <summary>
    /// Defines the behavior of an alarm entity
    /// </summary>
    public class AlarmDefinition
    {
        [XmlAttribute("id")]
        public Guid Id;
 
        [XmlAttribute("expression")]
        public String Expression;
 
        [XmlAttribute("description")]
        public String Description;

        [XmlAttribute("continuous")]
        public Boolean Continuous;

        [XmlAttribute("saveHistory")]
        public Boolean SaveHistory;

        [XmlAttribute("delay")]
        public int Delay;

        /// <summary>
        /// GroupId has no XmlAttribute, so the serializer treats it as a child element called
        /// GroupId and not as an attribute of alarm.
        /// </summary>
        public Guid GroupId;

        [XmlArray(ElementName = "thresholds")]
        [XmlArrayItem(typeof(AlarmThresholdDefinition), ElementName = "threshold")]
        public AlarmThresholdDefinition[] ThresholdDefinitions;
    }

    /// <summary>
    /// Definition of a priority level
    /// </summary>
    public class PriorityLevel
    {
        [XmlAttribute("name")]
        public String Name;

        [XmlAttribute("value")]
        public int Value;

        [XmlAttribute("background")]
        public String Background;

        [XmlAttribute("foreground")]
        public String Foreground;

        /// <summary>
        /// Converts the color names to ARGB integers for PriorityLevelItem. Nothing is checked
        /// here; the colors are only checked when LoadFromFile runs.
        /// </summary>
        public PriorityLevelItem ToDto()
        {
            var bgColor = System.Drawing.Color.FromName(this.Background);
            var fgColor = System.Drawing.Color.FromName(this.Foreground);

            return new PriorityLevelItem(Name, Value, bgColor.ToArgb(), fgColor.ToArgb());
        }
    }


    /// <summary>
    /// Deployment state definition. Includes definition of a variable/constant and its value.
    /// </summary>

    public class DeploymentState
    {
        [XmlAttribute("name")]
        public String Name;

     
        /// <summary>
        /// If the attribute is missing, it reads as false; LoadFromFile needs exactly one state
        /// with true.
        /// </summary>
        [XmlAttribute("isActive")]
        public Boolean IsActive;

        [XmlArray(ElementName = "deploymentVariables")]
        [XmlArrayItem(typeof(DeploymentVariableDefinition), ElementName = "deploymentVariable")]
        public DeploymentVariableDefinition[] DeploymentVariables;
    }   


    /// <summary>
    /// Definition of a deployment variable.
    /// </summary>
    public class DeploymentVariableDefinition
    {
        [XmlAttribute("name")]
        public String Name;

        [XmlAttribute("type")]
        public String TypeCodeName;

        [XmlAttribute("value")]
        public String StringValue;
    }


    /// <summary>
    /// Defines a threshold of an alarm entity
    /// </summary>
    public class AlarmThresholdDefinition
    {
        /// <summary>
        /// The bounds arrive as expression strings; the numeric LowerBound and UpperBound fields
        /// below have no XmlAttribute, so the serializer reads them as child elements and not from
        /// these attributes.
        /// </summary>
        [XmlAttribute("lowerBound")]
        public String LowerBoundExpression;

        public double LowerBound;

        [XmlAttribute("lowerBoundIncluded")]
        public Boolean LowerBoundIncluded;

        [XmlAttribute("upperBound")]
        public String UpperBoundExpression;

        public double UpperBound;

        [XmlAttribute("upperBoundIncluded")]
        public Boolean UpperBoundIncluded;

        /// <summary>
        /// CheckBounds accepts values from 0 to 65535, both included.
        /// </summary>
        [XmlAttribute("deadband")]
        public double Deadband;

        [XmlAttribute("message")]
        public String MessageFormat;

        /// <summary>
        /// This holds the priority name from the XML; ResolvePriorityName looks it up in the
        /// priority map and stores the number in Priority.
        /// </summary>
        [XmlAttribute("priority")]
        public String PriorityLevel;

        /// <summary>
        /// Set only by ResolvePriorityName; until that runs it stays 0.
        /// </summary>
        public int Priority;

        /// <summary>
        /// Check if two threshold definitions are similar
        /// Treat messagess as something that can be dynamically changed when alarm configurationh is reloaded
        /// </summary>
        /// <param name="thDef"></param>
        /// <returns></returns>
        public bool Equals(AlarmThresholdDefinition thDef)
        {
            // An overload taking this type, not an override of object.Equals, so collections that
            // use the default equality do not call it.
            if (thDef == null)
            {   return false;
            }

            // Compares the bound expressions, inclusion flags, priority name, message format and
            // deadband. The resolved numeric LowerBound, UpperBound and Priority are not compared.
            // CompareOrdinal treats two null strings as equal and a null and a non-null string as
            // different.
            if (String.CompareOrdinal(this.LowerBoundExpression, thDef.LowerBoundExpression) != 0 ||
                this.LowerBoundIncluded != thDef.LowerBoundIncluded ||
                String.CompareOrdinal(this.UpperBoundExpression, thDef.UpperBoundExpression) != 0 ||
                this.UpperBoundIncluded != thDef.UpperBoundIncluded ||
                String.CompareOrdinal(this.PriorityLevel, thDef.PriorityLevel) != 0 ||
                String.CompareOrdinal(this.MessageFormat, thDef.MessageFormat) != 0 ||
                this.Deadband != thDef.Deadband)
            {   return false;
            }
            else {   return true;
            }
        }

        /// <summary>
        /// Check if the boundaries and deadband are sane
        /// </summary>
        /// <param name="alarmId"></param>
        public void CheckBounds(Guid alarmId)
        {
            // Equal bounds are rejected as well: lower 10 and upper 10 throws, while lower 10 and
            // upper 10.5 passes.
            if (this.UpperBound <= this.LowerBound)
            {
                throw new ArgumentException(String.Format("UpperBound must be greater that LowerBound, alarm {0}", alarmId));
            }

            // For example, 0 and 65535 pass, while -0.5 and 65535.5 throw.
            if (this.Deadband < 0.0 || this.Deadband > 65535.0)
            {
                throw new ArgumentException(String.Format("Deadband must be between zero and 65535, alarm {0}", alarmId));
            }
        }
        
        /// <summary>
        /// Resolve priority name defined as a string into a PriorityLevel.Value
        /// </summary>
        public void ResolvePriorityName(AlarmDefinition alarmDef, Dictionary<string, int> map)
        {
            // Both null and "" are caught here, before the dictionary lookup, so the lookup below
            // can only fail on a missing key.
            if (String.IsNullOrEmpty(this.PriorityLevel))
            {
                throw new ArgumentOutOfRangeException(null, String.Format("Attribute priorityLevel is not set for threshold {0} - {1} of alarm {2}",
                    this.LowerBound, this.UpperBound, alarmDef.Id));
            }

            try
            {
                // The default Dictionary comparer is ordinal and case-sensitive, so "high" does
                // not match a level named "High".
                this.Priority = map[this.PriorityLevel];
            }
            catch (Exception)
            {
                // The KeyNotFoundException is swapped for an ArgumentOutOfRangeException whose
                // message gives the priority name; no parameter name is passed.
                throw new ArgumentOutOfRangeException(null, String.Format("Cannot map priority called '{0}', please check your priorityLevels configuration section",
                    this.PriorityLevel));
            }
        }
    }

    #region Database Target Configuration classes

    /// <summary>
    /// Defines the database storage target settings
    /// </summary>
    public class DbTargetConfigurationElement : System.Configuration.ConfigurationElement, IDbTargetConfigurationElement
    {
        #region implementation
        /// <summary>
        /// These are static, so the property objects are built once for the type and shared by
        /// every instance.
        /// </summary>
        private static System.Configuration.ConfigurationPropertyCollection _properties;
        private static System.Configuration.ConfigurationProperty _name;
        private static System.Configuration.ConfigurationProperty _providerInvariantName;
        private static System.Configuration.ConfigurationProperty _connectionString;
        private static System.Configuration.ConfigurationProperty _createCommand;
        private static System.Configuration.ConfigurationProperty _writeCommand;
        private static System.Configuration.ConfigurationProperty _maintenanceCommand;
        private static System.Configuration.ConfigurationProperty _getLastAlarmEventIdCommand;
        private static System.Configuration.ConfigurationProperty _writeInterval;
        private static System.Configuration.ConfigurationProperty _maintenanceInterval;
        private static System.Configuration.ConfigurationProperty _maxEventAge;
        private static System.Configuration.ConfigurationProperty _maxQueryLength;
        private static System.Configuration.ConfigurationProperty _queryDelimiter;
        private static System.Configuration.ConfigurationProperty _writeTxnBeginCommand;
        private static System.Configuration.ConfigurationProperty _writeTxnCommitCommand;

        /// <summary>
        /// Required properties get null as the default value; the three intervals get numeric
        /// defaults, and the two transaction commands are optional strings.
        /// </summary>
        static DbTargetConfigurationElement()
        {
            _name = new System.Configuration.ConfigurationProperty("name", typeof(string), null, System.Configuration.ConfigurationPropertyOptions.IsRequired);
            _providerInvariantName = new System.Configuration.ConfigurationProperty("providerInvariantName", typeof(string), null, System.Configuration.ConfigurationPropertyOptions.IsRequired);
            _connectionString = new System.Configuration.ConfigurationProperty("connectionString", typeof(string), null, System.Configuration.ConfigurationPropertyOptions.IsRequired);
            _createCommand = new System.Configuration.ConfigurationProperty("createCommand", typeof(string), null, System.Configuration.ConfigurationPropertyOptions.IsRequired);
            _writeCommand = new System.Configuration.ConfigurationProperty("writeCommand", typeof(string), null, System.Configuration.ConfigurationPropertyOptions.IsRequired);
            _maintenanceCommand = new System.Configuration.ConfigurationProperty("maintenanceCommand", typeof(string), null, System.Configuration.ConfigurationPropertyOptions.IsRequired);
            _getLastAlarmEventIdCommand = new System.Configuration.ConfigurationProperty("getLastAlarmEventIdCommand", typeof(string), null, System.Configuration.ConfigurationPropertyOptions.IsRequired);

            _writeInterval = new System.Configuration.ConfigurationProperty("writeInterval", typeof(int), 5, System.Configuration.ConfigurationPropertyOptions.None);
            _maintenanceInterval = new System.Configuration.ConfigurationProperty("maintenanceInterval", typeof(int), 60, System.Configuration.ConfigurationPropertyOptions.None);
            // The default is 60 * 60, which is 3600.
            _maxEventAge = new System.Configuration.ConfigurationProperty("maxEventAge", typeof(int), 60 * 60, System.Configuration.ConfigurationPropertyOptions.None);
            _maxQueryLength = new System.Configuration.ConfigurationProperty("maxQueryLength", typeof(int), null, System.Configuration.ConfigurationPropertyOptions.IsRequired);
            _queryDelimiter = new System.Configuration.ConfigurationProperty("queryDelimiter", typeof(string), null, System.Configuration.ConfigurationPropertyOptions.IsRequired);

            _writeTxnBeginCommand = new System.Configuration.ConfigurationProperty("writeTxnBeginCommand", typeof(string), null, System.Configuration.ConfigurationPropertyOptions.None);
            _writeTxnCommitCommand = new System.Configuration.ConfigurationProperty("writeTxnCommitCommand", typeof(string), null, System.Configuration.ConfigurationPropertyOptions.None);

            // The same property objects are the keys that the accessors below pass to the base
            // indexer.
            _properties = new System.Configuration.ConfigurationPropertyCollection();
            _properties.Add(_name);
            _properties.Add(_providerInvariantName);
            _properties.Add(_connectionString);
            _properties.Add(_createCommand);
            _properties.Add(_writeCommand);
            _properties.Add(_maintenanceCommand);
            _properties.Add(_getLastAlarmEventIdCommand);
            _properties.Add(_writeInterval);
            _properties.Add(_maintenanceInterval);
            _properties.Add(_maxEventAge);
            _properties.Add(_maxQueryLength);
            _properties.Add(_queryDelimiter);
            _properties.Add(_writeTxnBeginCommand);
            _properties.Add(_writeTxnCommitCommand);
        }

        /// <summary>
        /// Each accessor reads and writes through the base ConfigurationElement indexer, keyed by
        /// the static property object made for the same name.
        /// </summary>
        [System.Configuration.ConfigurationPropertyAttribute("name", IsRequired = true)]
        public string Name
        {
            get { return (string)this[_name]; }
            set { this[_name] = value; }
        }

        [System.Configuration.ConfigurationPropertyAttribute("providerInvariantName", IsRequired = true)]
        public string ProviderInvariantName
        {
            get { return (string)this[_providerInvariantName]; }
            set { this[_providerInvariantName] = value; }
        }

        [System.Configuration.ConfigurationPropertyAttribute("connectionString", IsRequired = true)]
        public string ConnectionString
        {
            get { return (string)this[_connectionString]; }
            set { this[_connectionString] = value; }
        }

        [System.Configuration.ConfigurationPropertyAttribute("createCommand", IsRequired = true)]
        public string CreateCommand
        {
            get { return (string)this[_createCommand]; }
            set { this[_createCommand] = value; }
        }

        [System.Configuration.ConfigurationPropertyAttribute("writeCommand", IsRequired = true)]
        public string WriteCommand
        {
            get { return (string)this[_writeCommand]; }
            set { this[_writeCommand] = value; }
        }

        [System.Configuration.ConfigurationPropertyAttribute("maintenanceCommand", IsRequired = true)]
        public string MaintenanceCommand
        {
            get { return (string)this[_maintenanceCommand]; }
            set { this[_maintenanceCommand] = value; }
        }

        [System.Configuration.ConfigurationPropertyAttribute("getLastAlarmEventIdCommand", IsRequired = true)]
        public string GetLastAlarmEventIdCommand
        {
            get { return (string)this[_getLastAlarmEventIdCommand]; }
            set { this[_getLastAlarmEventIdCommand] = value; }
        }

        [System.Configuration.ConfigurationPropertyAttribute("writeInterval", IsRequired = false, DefaultValue = 5)]
        public int WriteInterval
        {
            // If the indexer gives null, the getter falls back to the same default as the property
            // definition, 5, so the cast to int does not fail on null.
            get { return (int)(this[_writeInterval] != null ? this[_writeInterval] : 5); }
            set { this[_writeInterval] = value; }
        }

        [System.Configuration.ConfigurationPropertyAttribute("maintenanceInterval", IsRequired = false, DefaultValue = 60)]
        public int MaintenanceInterval
        {
            get { return (int)(this[_maintenanceInterval] != null ? this[_maintenanceInterval] : 60); }
            set { this[_maintenanceInterval] = value; }
        }

        [System.Configuration.ConfigurationPropertyAttribute("maxEventAge", IsRequired = false, DefaultValue = 60 * 60)]
        public int MaxEventAge
        {
            get { return (int)(this[_maxEventAge] != null ? this[_maxEventAge] : 60 * 60); }
            set { this[_maxEventAge] = value; }
        }

        [System.Configuration.ConfigurationPropertyAttribute("maxQueryLength", IsRequired = true)]
        public int MaxQueryLength
        {
            // This property has no default and no null fallback, unlike the interval properties;
            // the cast expects the required value to be there.
            get { return (int)this[_maxQueryLength]; }
            set { this[_maxQueryLength] = value; }
        }

        [System.Configuration.ConfigurationPropertyAttribute("queryDelimiter", IsRequired = true)]
        public string QueryDelimiter
        {
            get { return (string)this[_queryDelimiter]; }
            set { this[_queryDelimiter] = value; }
        }

        [System.Configuration.ConfigurationPropertyAttribute("writeTxnBeginCommand", IsRequired = false)]
        public string WriteTxnBeginCommand
        {
            // If the attribute is omitted, callers get String.Empty and not null.
            get { return (string)(this[_writeTxnBeginCommand] != null ? this[_writeTxnBeginCommand]: String.Empty); }
            set { this[_writeTxnBeginCommand] = value; }
        }

        [System.Configuration.ConfigurationPropertyAttribute("writeTxnCommitCommand", IsRequired = false)]
        public string WriteTxnCommitCommand
        {
            get { return (string)(this[_writeTxnCommitCommand] != null ? this[_writeTxnCommitCommand] : String.Empty); }
            set { this[_writeTxnCommitCommand] = value; }
        }
        #endregion
    }

    /// <summary>
    /// Collection of target database definitions
    /// </summary>
    public class DbTargetConfigurationElementCollection : System.Configuration.ConfigurationElementCollection
    {
        public override System.Configuration.ConfigurationElementCollectionType CollectionType
        {
            // With BasicMap, the children are written as plain dbTarget elements, with no add,
            // remove or clear wrappers.
            get { return System.Configuration.ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            get { return "dbTarget"; }
        }

        /// <summary>
        /// The framework calls this for each dbTarget element it finds, and then fills the new
        /// element's properties from that element's attributes.
        /// </summary>
        protected override System.Configuration.ConfigurationElement CreateNewElement()
        {
            return new DbTargetConfigurationElement();
        }

        protected override object GetElementKey(System.Configuration.ConfigurationElement element)
        {
            // Entries are keyed by their required name attribute, and the section's activeDbTarget
            // value is one of these names.
            return (element as DbTargetConfigurationElement).Name;
        }
    }

    /// <summary>
    /// Encapsulates database targets
    /// </summary>
    public class DbTargetConfigurationSection : System.Configuration.ConfigurationSection, IDbTargetConfigurationSection
    {
        #region implementation
        /// <summary>
        /// The static fields declared below have no initializers, so placing them after this
        /// constructor does not reset what it assigns.
        /// </summary>
        static DbTargetConfigurationSection()
        {
            _activeDbTarget = new System.Configuration.ConfigurationProperty("activeDbTarget", typeof(string), null, System.Configuration.ConfigurationPropertyOptions.IsRequired);
            // The empty name together with IsDefaultCollection puts the dbTarget elements directly
            // inside the section element, with no wrapper element.
            _dbTargets = new System.Configuration.ConfigurationProperty("", typeof(DbTargetConfigurationElementCollection), null, System.Configuration.ConfigurationPropertyOptions.IsDefaultCollection | System.Configuration.ConfigurationPropertyOptions.IsRequired);
            _properties = new System.Configuration.ConfigurationPropertyCollection();
            _properties.Add(_activeDbTarget);
            _properties.Add(_dbTargets);
        }

        private static System.Configuration.ConfigurationPropertyCollection _properties;
        private static System.Configuration.ConfigurationProperty _dbTargets;
        private static System.Configuration.ConfigurationProperty _activeDbTarget;

        /// <summary>
        /// This is only the target's name as a string; this class does not look it up in DbTargets.
        /// </summary>
        [System.Configuration.ConfigurationPropertyAttribute("activeDbTarget", IsRequired = true)]
        public string ActiveDbTarget
        {
            get { return (string)this[_activeDbTarget]; }
        }

        public System.Configuration.ConfigurationElementCollection DbTargets
        {
            // The items are DbTargetConfigurationElement instances made by the collection's
            // CreateNewElement, so callers can cast them to that type or to
            // IDbTargetConfigurationElement.
            get { return (System.Configuration.ConfigurationElementCollection)this[_dbTargets]; }
        }

        /// <summary>
        /// The framework reads this collection to learn which attributes and child collections the
        /// section accepts.
        /// </summary>
        protected override System.Configuration.ConfigurationPropertyCollection Properties
        {
            get { return _properties; }
        }
        #endregion
    }

    /// <summary>
    /// Interface for implementers of database target definitions
    /// </summary>
    public interface IDbTargetConfigurationElement
    {
        /// <summary>
        /// A read-only view of a database target; DbTargetConfigurationElement has public setters,
        /// but they are not part of this interface.
        /// </summary>
        string Name { get; }
        string ProviderInvariantName { get; }
        string ConnectionString { get; }
        string CreateCommand { get; }
        string WriteCommand { get; }
        string MaintenanceCommand { get; }
        string GetLastAlarmEventIdCommand { get; }
        int WriteInterval { get; }
        int MaintenanceInterval { get; }
        int MaxEventAge { get; }
        int MaxQueryLength { get; }
        string QueryDelimiter { get; }
        string WriteTxnBeginCommand { get; }
        string WriteTxnCommitCommand { get; }
    }

    /// <summary>
    /// Interface for implementers of database target encapsulation
    /// </summary>
    public interface IDbTargetConfigurationSection
    {
        string ActiveDbTarget { get; }
        System.Configuration.ConfigurationElementCollection DbTargets { get; }
    }
    #endregion
}
