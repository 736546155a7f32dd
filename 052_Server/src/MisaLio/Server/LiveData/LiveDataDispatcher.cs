using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Configuration;
using System.Threading;
using System.Text;
using System.Diagnostics;
using System.Xml;
using System.Xml.XPath;
using System.ServiceModel;

using MisaLio.Common;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Server.Diagnostics;
using MisaLio.Server.Licensing;
using MisaLio.Server.DataSource;

namespace MisaLio.Server.LiveData
{
    /// <summary>
    /// <c>LiveDataDispatcher</c> provides all the functionality required of the Live Data Service. It is much more than just a dispatcher.
    /// It does the following:
    /// 
    /// 1) Serves batches of items for polling requests via synchronous WCF calls.
    /// 2) Responds to synchronous Read and Write requests via WCF.
    /// 3) Maintains a library of Live Data Sources loaded from the configuration file.
    /// 4) Expires idle clients and batches on a background thread.
    /// </summary>
    [ServiceBehavior( InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple )]
    public class LiveDataDispatcher : MarshalByRefObject, ILiveDataServer
    {
        #region Public interface methods

        /// <summary>
        /// Set to this instance by Start and cleared by Stop; being static, it refers to the most
        /// recently started dispatcher.
        /// </summary>
        public static LiveDataDispatcher Current;
        const string ServiceName = "MisaLioLiveDataService"; // The name of this service
        const string ConfigFileExtension = ".config";
        /// <summary>
        /// Milliseconds the background loop waits on the stop event between passes, so expiry and
        /// counter updates run about once a second.
        /// </summary>
        const int CheckThreadPeriod = 1000;
        /// <summary>
        /// Milliseconds of each Join attempt made while Stop waits for the background thread.
        /// </summary>
        const int ThreadJoinTimeout = 10;
        const int StopTimeout = 5000;
        /// <summary>
        /// The {0} placeholder takes a data source name and selects that element under any provider
        /// section of the dataSourceProviders group.
        /// </summary>
        const string DataSourceXPathTemplate = "configuration/dataSourceProviders/*/*[@name='{0}']";

        /// <summary>
        /// Polling entry point. The first call for a new batch id must carry the request items and
        /// only registers and subscribes them, returning null with cookie 0; later calls with the
        /// same batch id return the serialized samples newer than the client's cookie, plus the new
        /// cookie to send next time. responseStatus is 1 only when the batch is unknown and no
        /// items were sent; every other path, including failures, reports 0.
        /// </summary>
        public byte[] GetLiveData(
            Guid batchDefinitionId, Guid clientId, int lifeSpan,
            byte[] requestItemBytes, long lastQueriedCookie, bool getHistory,
            out long newLastQueriedCookie, out byte responseStatus)
        {
            TraceUtil.Verbose("GetLiveDataXXX {0} {1} {2} {3}",
              batchDefinitionId, clientId, lifeSpan, lastQueriedCookie
            );

            // A payload that cannot be deserialized ends the call at once with an empty serialized
            // list, cookie 0 and status 0, the same shape as a poll that found nothing new.
            LiveDataRequestItemList requestItemList = new LiveDataRequestItemList( );
            try
            {
                requestItemList.Deserialize(requestItemBytes);
            }
            catch (Exception exception)
            {
                TraceUtil.Error("Error deserializing requestItemBytes: {0}", exception.Message);
                newLastQueriedCookie = 0;
                responseStatus = 0;
                return new LiveDataResponseItemList( ).Serialize( );
            }

            // The flag is copied once so the counter updates in this call all follow one reading
            // of it; the counters exist only when Start found the counter category.
            bool surfaces = _trackSurfaces;
            if (surfaces)
            {
                long c = _surface_dataRequestHits.Increment( );
            }
            if (surfaces)
            {
                // Bytes in and request count are only recorded when a payload was actually sent,
                // while the hit counter above counts every call.
                if (requestItemBytes != null)
                {
                    _surface_bytesIn.IncrementBy( requestItemBytes.Length );
                    _surface_requests.Increment( );
                }
            }
            BatchSession definition = null;
            bool newDefinition = false;
            // The lookup runs under the dictionary lock, but the batch found is then used after
            // that lock is released, relying on the finer locks taken below.
            lock (_batchDefinitions)
            {
                if (_batchDefinitions.ContainsKey(batchDefinitionId))
                    definition = _batchDefinitions[batchDefinitionId];
            }

            try
            {
                // Unknown batch: with no items there is nothing to subscribe, so status 1 tells
                // the caller the batch is gone; with items, a new session is built and handed to
                // SubscribeBatch. Both branches return null and cookie 0, so data only arrives
                // from the next poll onward.
                if (definition == null)
                {
                    if (requestItemList == null || requestItemList.Count == 0)
                    {
                        TraceUtil.Info("No such batch definition exists {0}", batchDefinitionId);
                        responseStatus = 1;
                    }
                    else
                    {
                        TraceUtil.Info("A subscription request... {0}", batchDefinitionId);
                        definition = new BatchSession(batchDefinitionId);
                        // Any invalid item throws here; the exception reaches the outer catch and
                        // the caller gets an empty list, with the session never registered because
                        // SubscribeBatch has not run yet.
                        Add_Or_Update_BatchDefinition_with_Item_DataDefinitions(definition, requestItemList);
                        // lifeSpan is taken as seconds, e.g. 30 gives a 30 second idle allowance.
                        // Status stays 0 whatever SubscribeBatch returns.
                        SubscribeBatch(definition, clientId, new TimeSpan(0, 0, lifeSpan));
                        responseStatus = 0;
                    }
                    newLastQueriedCookie = 0;
                    return null;
                }
                ClientSubscription client = null;
                lock (definition.Clients)
                {
                    if (definition.Clients.ContainsKey(clientId))
                    {
                        client = definition.Clients[clientId];
                        // A cookie that differs from the one stored for this client means the
                        // client's view and the server's are out of step, e.g. a client sending 0
                        // while the server holds 57; newDefinition then forces the full collection
                        // path below instead of the unchanged-data shortcut.
                        if (client.LastQueriedCookie != lastQueriedCookie)
                        {
                            newDefinition = true;
                            TraceUtil.Warning(
                                "A batch definition {0} has been re-defined, updating definition... {1} {2}",
                                batchDefinitionId, lastQueriedCookie, client.LastQueriedCookie
                            );
                        }
                    }
                    else
                    {
                        // A client not yet known to an existing batch is attached on the spot with
                        // its own lifespan; no provider subscription happens for it because the
                        // batch's items are already subscribed.
                        client = new ClientSubscription(new TimeSpan(0, 0, lifeSpan));
                        definition.Clients.Add(clientId, client);
                    }
                }

                TraceUtil.Verbose("An existing job is being queried {0} {1}", batchDefinitionId, clientId);

                // Collects the samples and refreshes the client's last-seen time, which is what
                // keeps the background loop from expiring it.
                LiveDataResponseItemList responseItemList =
                  GetLiveData_FromBatchDefinitionUsingClient(
                      definition, client, newDefinition,
                      getHistory,
                      out newLastQueriedCookie
                  );

                responseStatus = 0;
                if (responseItemList != null)
                {
                    byte[] responseItemListBytes = responseItemList.Serialize( );
                    if (surfaces)
                    {
                        // Outgoing counters record the number of response items, the serialized
                        // size and one response.
                        _surface_dataPointsout.IncrementBy( responseItemList.Count );
                        _surface_bytesOut.IncrementBy( responseItemListBytes.Length );
                        _surface_responses.Increment( );
                    }
                    return responseItemListBytes;
                }

                return null;
            }
            catch (Exception exception)
            {
                // Any failure in subscription or collection is logged with the full exception text
                // and answered like a bad payload: empty list, cookie 0, status 0.
                TraceUtil.Error("Could not get live data for {0} {1} {2}",
                  clientId, batchDefinitionId, exception.ToString( )
                );
                newLastQueriedCookie = 0;
                responseStatus = 0;
                return new LiveDataResponseItemList( ).Serialize( );
            }
        }

        /// <summary>
        /// Groups the request items by data source name into the batch's ItemsPerDataSource,
        /// creating one SourceGroup per name on first use and one SubscribedItem per request item.
        /// It throws on an empty data source or template name, an unloaded data source, an unknown
        /// template or a repeated item id; items handled before the failing one stay in the batch.
        /// </summary>
        private void Add_Or_Update_BatchDefinition_with_Item_DataDefinitions(BatchSession batchDefinition, List<LiveDataRequestItem> requestItemList)
        {
            foreach (LiveDataRequestItem requestItem in requestItemList)
            {
                if (requestItem.DataSourceName == null || requestItem.DataSourceName.Length == 0)
                    throw new ArgumentOutOfRangeException("Unknown data source in request item: " + requestItem.Id);

                SourceGroup itemDataDefinitions = null;
                if (batchDefinition.ItemsPerDataSource.ContainsKey(requestItem.DataSourceName))
                {
                    itemDataDefinitions = batchDefinition.ItemsPerDataSource[requestItem.DataSourceName];
                }
                else
                {
                    // The group is created and added before the template is checked, so a later
                    // failure can leave an empty group behind.
                    itemDataDefinitions = new SourceGroup( );
                    itemDataDefinitions.DataSourceName = requestItem.DataSourceName;
                    itemDataDefinitions.ItemDefinitions = new Dictionary<Guid, SubscribedItem>( );
                    batchDefinition.ItemsPerDataSource.Add(requestItem.DataSourceName, itemDataDefinitions);
                }

                if (requestItem.TemplateName == null || requestItem.TemplateName.Length == 0)
                    throw new ArgumentOutOfRangeException("Unknown template name in request item: " + requestItem.DataSourceName);

                DataSourceEntry dataSource = null;
                if (!_dataSources.TryGetValue(requestItem.DataSourceName, out dataSource))
                    throw new ArgumentException("No such data source: " + requestItem.DataSourceName);

                TemplateConfigurationElement template = null;
                if (!dataSource.Templates.TryGetValue(requestItem.TemplateName, out template))
                {
                    // Lists every known template name for the error text, e.g. "No such template:
                    // T9 in Temp, Level, ".
                    StringBuilder sb = new StringBuilder( );
                    foreach (string s in dataSource.Templates.Keys)
                    {
                        sb.Append(s);
                        sb.Append(", ");
                    }
                    throw new ArgumentException(string.Format("No such template: {0} in {1} ",
                      requestItem.TemplateName, sb.ToString( )
                    ));
                }

                // The item takes its value type from the template and its SampleBufferLength from
                // the data source configuration; template parameters are copied into an array, or
                // null when the request had none.
                SubscribedItem itemDefinition =
                  new SubscribedItem(requestItem.Id,
                                     requestItem.TemplateName,
                                     template.Type,
                                     requestItem.TemplateParameters == null ?
                                     null : requestItem.TemplateParameters.ToArray( ),
                                     dataSource.SampleBufferLength
                                     );
                // Item ids must be unique only within one data source group; the same id under two
                // different data sources is accepted.
                if (itemDataDefinitions.ItemDefinitions.ContainsKey(requestItem.Id))
                    throw new ArgumentException(
                      "Dispatcher: request ItemId " + requestItem.Id
                      + " resultant ItemDefinitions Id already exists in DataSource " + requestItem.DataSourceName
                    );
                itemDataDefinitions.ItemDefinitions.Add(requestItem.Id, itemDefinition);
            }
        }

        /// <summary>
        /// Synchronous read. Unknown data source or template and unparseable parameters are not
        /// thrown but reported in a serialized SyncReadResponseItem with a null value and an error
        /// description. A null parameters string means no substitution at all. Exceptions from the
        /// provider's Read are not caught here.
        /// </summary>
        public byte[] Read(string dataSourceName, string templateName, string parameters)
        {
            DataSourceEntry dataSource = null;
            if (!_dataSources.TryGetValue(dataSourceName, out dataSource))
            {
                SyncReadResponseItem r = new SyncReadResponseItem( );
                TypedValue t = null;
                r.Value = t;
                r.ErrorDescription = "No such template or datasource: " + dataSourceName;
                TraceUtil.Error(r.ErrorDescription);
                return r.Serialize( );
            }

            TemplateConfigurationElement template = null;
            if (!dataSource.Templates.TryGetValue(templateName, out template))
            {
                SyncReadResponseItem r = new SyncReadResponseItem( );
                r.Value = null;
                r.ErrorDescription = "No such template: " + templateName;
                TraceUtil.Error(r.ErrorDescription);
                return r.Serialize( );
            }

            SerializablePairList parameterList = new SerializablePairList( );
            try
            {
                if (null != parameters)
                {
                    parameterList.Deserialize(parameters);
                }
            }
            catch (Exception exception)
            {
                SyncReadResponseItem r = new SyncReadResponseItem( );
                r.Value = null;
                r.ErrorDescription = "Arguments cannot be deserialized: " + exception.Message;
                TraceUtil.Error(r.ErrorDescription);
                return r.Serialize( );
            }

            // The template's ReadPath is expanded with the parameters, e.g. "Unit/%id%/Temp" with
            // id=4 becomes "Unit/4/Temp", and the provider's result is serialized as it is.
            return
              dataSource.ProviderInstance.Read(
                  ApplyParameters(template.ReadPath, parameterList.ToArray( )),
                  template.Type
              ).Serialize( );
        }

        /// <summary>
        /// Synchronous write. After the data source and template lookups it rejects templates whose
        /// CanWrite is false, uses ReadPath when WritePath is empty, converts the value to the
        /// template's type and passes the expanded path to the provider. Every failure before the
        /// provider call comes back as a serialized SyncWriteResponseItem carrying only an error
        /// description.
        /// </summary>
        public byte[] Write(string dataSourceName, string templateName, string parameters, object value)
        {
            DataSourceEntry dataSource = null;
            if (!_dataSources.TryGetValue(dataSourceName, out dataSource))
            {
                SyncWriteResponseItem r = new SyncWriteResponseItem( );
                r.ErrorDescription = "No such template or datasource: " + dataSourceName;
                TraceUtil.Error(r.ErrorDescription);
                return r.Serialize( );
            }

            TemplateConfigurationElement template = null;
            if (!dataSource.Templates.TryGetValue(templateName, out template))
            {
                SyncWriteResponseItem r = new SyncWriteResponseItem( );
                r.ErrorDescription = "No such template: " + templateName;
                TraceUtil.Error(r.ErrorDescription);
                return r.Serialize( );
            }
            if (!template.CanWrite)
            {
                SyncWriteResponseItem r = new SyncWriteResponseItem( );
                r.ErrorDescription = "Template is read-only " + templateName;
                TraceUtil.Error(r.ErrorDescription);
                return r.Serialize( );
            }

            string path = template.WritePath;
            if (path == null || path.Length == 0)
                path = template.ReadPath;

            SerializablePairList parameterList = new SerializablePairList( );
            try
            {
                parameterList.Deserialize(parameters);
            }
            catch (Exception exception)
            {
                SyncWriteResponseItem r = new SyncWriteResponseItem( );
                r.ErrorDescription = "Arguments cannot be deserialized: " + exception.Message;
                TraceUtil.Error(r.ErrorDescription);
                return r.Serialize( );
            }

            TypedValue typedValue = null;
            try
            {
                // Optimistic conversion coerces the incoming object to the template type; a
                // failure is reported with the value, the target type and the exception message
                // instead of reaching the provider.
                typedValue = new TypedValue(value, template.Type, TypedValueConversion.Optimistic);
            }
            catch (Exception exception)
            {
                SyncWriteResponseItem r = new SyncWriteResponseItem( );
                r.ErrorDescription = String.Format(
                  "Could not convert {0} to type {1}: {2}",
                  value, template.Type, exception.Message
                );
                TraceUtil.Error(r.ErrorDescription);
                return r.Serialize( );
            }

            return dataSource.ProviderInstance.Write(
              ApplyParameters(path, parameterList.ToArray( )),
              typedValue
            ).Serialize( );
        }

        /// <summary>
        /// Replaces each %key% token in the path with its value, in the order the pairs are given.
        /// Tokens with no matching pair stay in the result, and a null array leaves the path
        /// unchanged. Because replacements run in sequence, a value that itself contains %other% is
        /// replaced again by a later pair named other.
        /// </summary>
        internal string ApplyParameters(string path, KeyValuePair<string, string>[] parameters)
        {
            StringBuilder sb = new StringBuilder(path);

            if (parameters != null)
            {
                foreach (KeyValuePair<string, string> argument in parameters)
                {
                    sb.Replace("%" + argument.Key + "%", argument.Value);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Detaches one client from one batch. Unknown batch or client ids are ignored without
        /// error. The batch itself stays registered even when this empties it; the background loop
        /// removes batches with no clients on its next pass and unsubscribes their items then.
        /// </summary>
        public void EndSession(Guid definitionId, Guid clientId)
        {
            bool lockTaken = false;
            BatchSession bd;
            try
            {
                // Monitor.Enter with a lockTaken flag plus finally is the same pattern the lock
                // statement expands to, written out twice here for the nested dictionary and
                // Clients locks.
                Monitor.Enter(_batchDefinitions, ref lockTaken);
                if (_batchDefinitions.ContainsKey(definitionId))
                {
                    bd = _batchDefinitions[definitionId];
                    bool lockTakenInner = false;
                    try
                    {
                        Monitor.Enter(bd.Clients, ref lockTakenInner);
                        if (bd.Clients.ContainsKey(clientId))
                        {
                            bd.Clients.Remove(clientId);
                            TraceUtil.Info("Removed {1} from {0} via EndSession request", bd.Id, clientId);
                        }
                    }
                    finally
                    {
                        if (lockTakenInner)
                            Monitor.Exit(bd.Clients);
                    }
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_batchDefinitions);
            }
        }
        #endregion

        #region Internal LiveDataDispatcher methods

        /// <summary>
        /// This method opens a <c>DataSource</c> provider and creates a template dictionary that allows templates to be looked up by name.
        /// </summary>
        /// <param name="dataSourceSection"></param>
        /// <param name="dataSourceElement"></param>
        private void AddDataSource(IDataSourceConfigurationSection dataSourceSection,
                                   IDataSourceConfigurationElement dataSourceElement)
        {
            // Loads one provider instance: the section's Type string is split on commas, the first
            // part taken as the type name and the second as the assembly name, e.g. "Ns.Provider,
            // ProviderAssembly"; any further parts such as a version are ignored. The instance is
            // created, opened with its element and section, wired to ItemChanged and stored with a
            // template dictionary. Any exception, including a type that does not implement
            // ILiveDataSource or a duplicated template name, is logged and the data source is left
            // out.
            TraceUtil.Verbose("Loading datasource \"{0}\"...", dataSourceElement.Name);
            try
            {
                string assemblyType = dataSourceSection.Type.Split (new char[] { ',' } )[ 0 ].Trim( );
                string assemblyName = dataSourceSection.Type.Split( new char[] { ',' } )[ 1 ].Trim( );

                // Activator.CreateInstance with assembly and type names returns a handle that must
                // be unwrapped; the as cast yields null for a type that is not a live data source,
                // and the Open call below then throws into the catch.
                ILiveDataSource provider = Activator.CreateInstance(assemblyName, assemblyType).Unwrap( ) as ILiveDataSource;
                provider.Open(dataSourceElement as ConfigurationElement, dataSourceSection);
                // Provider changes flow into batch items through this handler.
                provider.ItemChanged +=
                  DataSourceItemChangedEventHandler;


                Dictionary<string, TemplateConfigurationElement> templateDictionary = new Dictionary<string, TemplateConfigurationElement>( );
                foreach (TemplateConfigurationElement tmpl in dataSourceElement.Templates)
                {
                    templateDictionary.Add(tmpl.Name, tmpl);
                }
                // The stored configuration XML becomes the fingerprint that
                // UpdateProvidersFromConfigFile compares against to detect a changed definition.
                _dataSources.Add(dataSourceElement.Name,
                                 new DataSourceEntry(provider, templateDictionary, dataSourceElement.SampleBufferLength,
                                                        GetConfigFileHash(dataSourceElement.Name))
                                                        );
                TraceUtil.Info("Loaded datasource \"{0}\"", dataSourceElement.Name);
            }
            catch (Exception exception)
            {
                TraceUtil.Error("Failed to load datasource \"{0}\": {1}", dataSourceElement.Name, exception.Message);
            }
            TraceUtil.Verbose("Loaded datasource \"{0}\"...", dataSourceElement.Name);
        }

        /// <summary>
        /// Closes the provider and removes its entry; a Close failure is logged and the entry is
        /// still removed. The provider closed is the one passed in, not a fresh lookup. The shown
        /// callers hold the _dataSources lock around this call. Batches whose items used this data
        /// source are not touched.
        /// </summary>
        private void UnloadDataSource(string dataSourceName, DataSourceEntry dataSourceLiveData)
        {
            TraceUtil.Verbose("Unloading datasource {0}", dataSourceName);
            if (_dataSources.ContainsKey(dataSourceName))
            {
                try
                {
                    dataSourceLiveData.ProviderInstance.Close( );
                }
                catch (Exception exception)
                {
                    TraceUtil.Error("Failed to close datasource {0}: {1}", dataSourceName, exception.Message);
                }
                _dataSources.Remove(dataSourceName);
                TraceUtil.Info("Unloaded datasource {0}", dataSourceName);
            }
            else
            {
                TraceUtil.Warning("Cannot find datasource to unload - {0}", dataSourceName);
            }
            TraceUtil.Verbose("Unloaded datasource {0}", dataSourceName);
        }

        /// <summary>
        /// This method returns the configuration of the named data source as it stands in the application's config file.
        /// </summary>
        private string GetConfigFileHash(string dataSourceName)
        {
            // Reads the config file next to the entry assembly from disk on every call, with DTD
            // processing prohibited and no resolver, so the XML is parsed without fetching
            // anything external. The result is the full OuterXml of the first element whose name
            // attribute matches, or an empty string when none does; callers compare it with plain
            // string equality.
            XmlDocument doc = new XmlDocument( );
            XmlReaderSettings settings = new XmlReaderSettings( );
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            XPathDocument doc2;
            using (XmlReader reader = XmlReader.Create(Assembly.GetEntryAssembly( ).Location + ".config", settings))
            {
                doc2 = new XPathDocument(reader);
            }
            XPathNavigator nav3 = doc2.CreateNavigator( );
            string xpathTemplate = "configuration/dataSourceProviders/*/*[@name='{0}']";
            XPathExpression exp3 = nav3.Compile(
                String.Format(
                    xpathTemplate,
                    dataSourceName
                )
            );

            XPathNodeIterator temp = nav3.Select(exp3);
            if (temp.Count == 0)
                return string.Empty;

            temp.MoveNext( );
            return temp.Current.OuterXml;
        }

        #endregion

        #region ILiveDataDispatcher Implementation

        /// <summary>
        /// Must run before any other call: it creates _dataSources, the counters, the license,
        /// _batchDefinitions and the background thread that the rest of the class uses. Providers
        /// are loaded first, then counters, then the license, then the polling thread, and last the
        /// config watcher.
        /// </summary>
        public void Start()
        {
            TraceUtil.Info("Service starting...");

            Current = this;
            this._dataSources = new Dictionary<string, DataSourceEntry>();
            
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Load all dynamically attached providers.
            ConfigurationSectionGroup sgc = config.GetSectionGroup("dataSourceProviders");
            // Every section in the dataSourceProviders group is cast to
            // IDataSourceConfigurationSection, and each element in it becomes one data source
            // keyed by its name.
            foreach (IDataSourceConfigurationSection dp in sgc.Sections)
            {
                foreach (IDataSourceConfigurationElement dp_instance in dp.DataSources)
                {
                    lock (_dataSources)
                        AddDataSource(dp, dp_instance);
                }
            }

            try
            {
                // Counters are created only when their category is already installed; otherwise
                // _trackSurfaces is false and every counter field stays null. If creation throws
                // partway, the flag keeps its previous value, which is false on a first start.
                if (PerformanceCounterCategory.Exists(StringResolver.LookupString(6865)))
                {
                    _dataServiceAccess_ActiveRequestsCount = new PerformanceCounter(
                      StringResolver.LookupString(6865),
                      StringResolver.LookupString(6824),
                      false
                    );
                    _dataServiceAccess_DataPointCountCounter = new PerformanceCounter(
                      StringResolver.LookupString(6865),
                      StringResolver.LookupString(6841),
                      false
                    );
                    _dataServiceAccess_ManagedThreadsCount =
                      new PerformanceCounter(
                      StringResolver.LookupString(6865),
                      StringResolver.LookupString(6798),
                      false
                    );

                    _surface_bytesOut =
                      new PerformanceCounter(
                        StringResolver.LookupString(6865),
                        StringResolver.LookupString(7008),
                        false
                    );
                    _surface_bytesIn =
                      new PerformanceCounter(
                        StringResolver.LookupString(6865),
                        StringResolver.LookupString(6947),
                        false
                    );
                    _surface_dataRequestHits =
                      new PerformanceCounter(
                        StringResolver.LookupString(6865),
                        StringResolver.LookupString(7113),
                        false
                    );

                    _surface_dataPointsout =
                      new PerformanceCounter(
                        StringResolver.LookupString(6865),
                        StringResolver.LookupString(7140),
                        false
                    );
                    _surface_requests =
                      new PerformanceCounter(
                        StringResolver.LookupString(6865),
                        StringResolver.LookupString(6913),
                        false
                    );
                    _surface_responses =
                      new PerformanceCounter(
                        StringResolver.LookupString(6865),
                        StringResolver.LookupString(7039),
                        false
                    );

                    _trackSurfaces = true;
                }
                else
                    _trackSurfaces = false;
            }
            catch (Exception e)
            {
                TraceUtil.Error("Performance counter installation failed {0}.", e.ToString());
            }

            // The license file is looked up under the common application data folder; any failure
            // to load it falls back to a trial license.
            string licensePath = string.Empty;
            try
            {
                licensePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    StringResolver.LookupString(5630),
                    StringResolver.LookupString(7066)
                );
                _license = LicenseFactory.LoadLicense(licensePath, StringResolver.LookupString(6254));
                TraceUtil.Info("Applying license {0}", _license);
            }
            catch (Exception e)
            {
                _license = LicenseFactory.CreateTrialLicense();
                TraceUtil.Error("Failed to apply license file, using default {0} - {1}", licensePath, e.Message);
            }

            // Only non-trial licenses are checked for expiry, against UTC now. An expired one is
            // replaced by a trial with LiveDataPoints 0, so in SubscribeBatch the first check 0 >=
            // 0 breaks out before any item is subscribed.
            if (!_license.IsTrial)
            {
                DateTime exp = _license.GetExpiryDate();
                if (DateTime.UtcNow > exp)
                {
                    _license = LicenseFactory.CreateTrialLicense();
                    // Set an unlicensed configuration
                    _license.LiveDataPoints = 0;
                    TraceUtil.Error(
                        "License has expired {0}, service is now in unlicensed mode, enjoy your unified RTU protocol!",
                        exp.ToString("D")
                    );
                }
            }

            TraceUtil.Info("Starting polling task thread...");
            // The batch dictionary must exist before the thread starts because the loop locks it
            // on its first pass.
            _batchDefinitions = new Dictionary<Guid, BatchSession>( );
            _pollingThread = new Thread( new ThreadStart( RunLiveDataTasks ) );
            _pollingThread.Start( );

            // The watcher covers the whole folder of the entry assembly (its location with the
            // module file name removed) for LastWrite changes with no file name filter, so writes
            // to any file there reach the handler, which then decides by the config file's own
            // write time.
            ConfigFileWatcher = new FileSystemWatcher(Assembly.GetEntryAssembly( ).Location.Replace(Assembly.GetEntryAssembly( ).ManifestModule.Name, string.Empty));
            ConfigFileWatcher.NotifyFilter = NotifyFilters.LastWrite;
            ConfigFileWatcher.Changed += new FileSystemEventHandler(this.OnWatchedFileSystemChanged);
            ConfigFileWatcher.EnableRaisingEvents = true;

            TraceUtil.Info("Service started.");
        }

        /// <summary>
        /// Runs on the watcher's callback thread. Only a change in the config file's last write
        /// time triggers work, so the several events a single save can raise lead to one reload;
        /// the one second sleep lets the writer finish before the file is read. Reload errors are
        /// logged and do not stop the watcher.
        /// </summary>
        private void OnWatchedFileSystemChanged(object sender, FileSystemEventArgs e)
        {
            TraceUtil.Verbose("File modified, pausing 1 second");
            if ((e.ChangeType == WatcherChangeTypes.Changed) || (e.ChangeType == WatcherChangeTypes.Created))
            {
                DateTime writeTime = File.GetLastWriteTimeUtc(Assembly.GetEntryAssembly( ).Location + ".config");
                if (writeTime != _lastWriteTimeOfWatchedFile)
                {
                    _lastWriteTimeOfWatchedFile = writeTime;
                    Thread.Sleep(1000);
                    try
                    {
                        UpdateProvidersFromConfigFile( );
                    }
                    catch (Exception s)
                    {
                        TraceUtil.Error(string.Format("Cannot update providers from config file, {0}.", s.ToString( )));
                    }
                }
            }
            TraceUtil.Verbose("Modified config file");
        }

        /// <summary>
        /// This method opens the application's config file and reloads the data source providers whose configuration changed.
        /// </summary>
        private void UpdateProvidersFromConfigFile( )
        {
            TraceUtil.Verbose( "Updating datasource providers from configuration file..." );
            Configuration config = null;

            try
            {
                config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            }
            catch (IOException) { TraceUtil.Warning("Config file skipped, file locked for writing."); return; }
            catch (Exception ex) { TraceUtil.Error(ex.Message); }

            ConfigurationSectionGroup sgc = config.GetSectionGroup("dataSourceProviders");
            // Records every name seen in the file so the second pass can tell which loaded data
            // sources were removed from the configuration.
            Dictionary<string, bool> reloadedDSNames = new Dictionary<string, bool>();

            int updatedCount = 0; int addedCount = 0; int removedCount = 0;
            foreach (IDataSourceConfigurationSection dp in sgc.Sections)
            {
                foreach (IDataSourceConfigurationElement dpInstance in dp.DataSources)
                {
                    // We need to check if the configuration of a dynamically loaded provider changed.
                    // The only way to be sure is to copy the content of the original app.config section into a string
                    // and compare it.
                    lock (_dataSources)
                        if (_dataSources.ContainsKey(dpInstance.Name))
                        {
                            DataSourceEntry dataSourceLiveData = _dataSources[dpInstance.Name];
                            string newConfigFileHash = this.GetConfigFileHash(dpInstance.Name);
                            // A changed fingerprint replaces the provider by closing the old
                            // instance and opening a new one under the same name; existing batch
                            // subscriptions on the old instance are not carried over here.
                            if (!dataSourceLiveData.HashProperty.Equals(newConfigFileHash))
                            {
                                TraceUtil.Info(StringResolver.LookupString(1961), dataSourceLiveData.HashProperty, newConfigFileHash);
                                UnloadDataSource(dpInstance.Name, dataSourceLiveData);
                                AddDataSource(dp, dpInstance);
                                updatedCount++;
                            }
                        }
                        else
                        {
                            AddDataSource(dp, dpInstance);
                            addedCount++;
                        }
                    reloadedDSNames.Add(dpInstance.Name, true);
                }
            }

            // Names to drop are collected first and unloaded afterwards, because removing entries
            // while enumerating the dictionary's Keys would invalidate the enumerator.
            List<KeyValuePair<string, DataSourceEntry>> referencesToClose = new List<KeyValuePair<string, DataSourceEntry>>( );

            lock (_dataSources)
            {
                foreach (string key in _dataSources.Keys)
                {
                    if (!reloadedDSNames.ContainsKey(key))
                    {
                        referencesToClose.Add(
                          new KeyValuePair<string, DataSourceEntry>
                          ( key, _dataSources[key] )
                        );
                    }
                }
                foreach (KeyValuePair<string, DataSourceEntry> pair in referencesToClose )
                {
                    UnloadDataSource( pair.Key, pair.Value );
                    removedCount++;
                }
            }

            TraceUtil.Info(
                "Configuration updated ({0} changed, {1} added, {2} removed).",
                updatedCount,
                addedCount,
                removedCount
            );
        }

        /// <summary>
        /// Called by providers when a subscribed item changes. A new cookie is taken before any
        /// lock; the matching item records the change with it and the batch's DefinitionChange is
        /// set to it, which is what lets polling clients with an older cookie see new data. When no
        /// batch, data source group or item matches, for example after the batch expired, the
        /// provider is asked to unsubscribe that item so it stops reporting it.
        /// </summary>
        private void DataSourceItemChangedEventHandler( object sender, ItemChangedEventArgs arg )
        {
            long cookie = NextSequence;
            lock ( _batchDefinitions )
            {
                if ( _batchDefinitions.ContainsKey( arg.BatchId ) )
                {
                    BatchSession definition = _batchDefinitions[ arg.BatchId ];
                    lock ( definition )
                    {
                        if ( definition.ItemsPerDataSource.ContainsKey( arg.DataSourceName ) )
                        {
                            SourceGroup definitions = definition.ItemsPerDataSource[ arg.DataSourceName ];
                            if ( definitions.ItemDefinitions.ContainsKey( arg.ItemId ) )
                            {
                                SubscribedItem itemDefinition = definitions.ItemDefinitions[ arg.ItemId ];
                                lock ( itemDefinition )
                                {
                                    itemDefinition.Record( this, arg, cookie );
                                }
                                definition.DefinitionChange = cookie;
                                return;
                            }
                        }
                    }
                }
            }

            TraceUtil.Info(
                "Subscription not found for {0} {1} {2}",
                arg.ItemId, arg.BatchId, arg.DataSourceName
            );

            DataSourceEntry dsl = null;
            if (_dataSources.TryGetValue(arg.DataSourceName, out dsl))
            {
                dsl.ProviderInstance.Unsubscribe(arg.BatchId, arg.ItemId, arg.ItemPath);
                return;
            }

            TraceUtil.Warning(
                "Could not remove subscription for {0} {1} {2}",
                arg.ItemId, arg.BatchId, arg.DataSourceName
            );
        }

        /// <summary>
        /// Background loop: WaitOne returns false on each one second timeout and true once Stop
        /// sets the event, which ends the loop. Each pass counts subscribed items, removes clients
        /// whose last poll plus lifespan is in the past, drops batches with no clients,
        /// unsubscribes their items and updates counters.
        /// </summary>
        private void RunLiveDataTasks()
        {
            while (!_pollingThreadStop.WaitOne(CheckThreadPeriod, false))
            {
                int numberOfSubscribedItems = 0;

                DateTime now = DateTime.UtcNow;
                List<BatchSession> expiredBatchDefinitions = new List<BatchSession>( );

                lock ( _batchDefinitions )
                {
                    foreach (Guid jobId in _batchDefinitions.Keys)
                    {
                        BatchSession definition = _batchDefinitions[jobId];
                        lock ( definition )
                        {
                            foreach ( SourceGroup definitions in definition.ItemsPerDataSource.Values )
                                numberOfSubscribedItems += definitions.ItemDefinitions.Count;

                            List<Guid> expiredClients = new List<Guid>( );
                            lock ( definition.Clients )
                            {
                                foreach (Guid clientId in definition.Clients.Keys)
                                {
                                    ClientSubscription client = definition.Clients[clientId];
                                    // Expiry holds the time of the client's last poll, so with a
                                    // 30 second lifespan and a last poll at 10:00:00 the client is
                                    // removed on the first pass after 10:00:30.
                                    if (client.Expiry.Add(client.ClientLifeSpan) < now)
                                        expiredClients.Add(clientId);
                                }

                                foreach (Guid id in expiredClients)
                                    definition.Clients.Remove(id);
                            }
                        }
                    }

                    // Batches emptied in this pass or earlier by EndSession are removed here; a
                    // batch just created by SubscribeBatch already holds its first client and
                    // survives.
                    foreach (Guid jobId in _batchDefinitions.Keys)
                    {
                        BatchSession definition = _batchDefinitions[jobId];
                        if (definition.Clients.Count == 0)
                            expiredBatchDefinitions.Add(definition);
                    }

                    foreach (BatchSession def in expiredBatchDefinitions)
                    {
                        TraceUtil.Info("Removing batch definition {0}", def.Id);
                        _batchDefinitions.Remove(def.Id);
                    }
                }
                // Provider unsubscription happens after the dictionary lock is released, so polls
                // and change events are not held up by provider calls. If the item's template no
                // longer exists, a null path is passed to Unsubscribe; if the data source itself
                // is gone, nothing is called for its items.
                foreach (BatchSession def in expiredBatchDefinitions)
                {
                    TraceUtil.Info("Locking batch {0} for unsubscription", def.Id);
                    lock (def)
                    {
                        foreach (string dataSourceName in def.ItemsPerDataSource.Keys)
                        {
                            SourceGroup definitions = def.ItemsPerDataSource[dataSourceName];
                            foreach (Guid itemId in definitions.ItemDefinitions.Keys)
                            {
                                SubscribedItem definition = definitions.ItemDefinitions[itemId];
                                DataSourceEntry dsl = null;
                                if (_dataSources.TryGetValue(dataSourceName, out dsl))
                                {
                                    string adjustedItemPath = null;
                                    TemplateConfigurationElement template = null;
                                    if (dsl.Templates.TryGetValue(definition.Name, out template))
                                        adjustedItemPath = ApplyParameters(template.ReadPath, definition.Properties);
                                    dsl.ProviderInstance.Unsubscribe(def.Id, itemId, adjustedItemPath);
                                }
                            }
                        }
                    }
                }

                // The three counters receive, in turn, the number of batches, the item count
                // summed over the batches and the providers' total subscription count.
                int activeRequestsCount = NumberOfSubscribedItems( );

                bool surfaces = _trackSurfaces;
                if (surfaces)
                {
                    _dataServiceAccess_ActiveRequestsCount.RawValue = this._batchDefinitions.Count;
                    _dataServiceAccess_DataPointCountCounter.RawValue = numberOfSubscribedItems;
                    _dataServiceAccess_ManagedThreadsCount.RawValue = activeRequestsCount;
                }
            }
        }

        /// <summary>
        /// Sums TotalSubscriptionItems across all loaded providers under the _dataSources lock;
        /// SubscribeBatch compares this total with the license limit.
        /// </summary>
        private int NumberOfSubscribedItems( )
        {
            int numberOfSubscribedItems = 0;
            lock ( _dataSources )
                foreach ( DataSourceEntry dsl in _dataSources.Values )
                    numberOfSubscribedItems += dsl.ProviderInstance.TotalSubscriptionItems;
            return numberOfSubscribedItems;
        }

        /// <summary>
        /// Returns a serialized snapshot, taken under the _dataSources lock, of every loaded data
        /// source name with the name, type, paths and write flag of each of its templates.
        /// </summary>
        public byte[] GetDataSourceDefinitions()
        {
            TraceUtil.Verbose("Collecting data source definitions...");
            DataSourceDefinitionList rsp = new DataSourceDefinitionList();
            lock (_dataSources)
            {
                foreach (string dataSource in _dataSources.Keys)
                {
                    DataSourceEntry dataSourceLiveData = _dataSources[dataSource];
                    DataSourceDefinition definition = new DataSourceDefinition();
                    definition.Name = dataSource;
                    definition.TemplateDefinitions = new TemplateDefinitionList();
                    foreach (TemplateConfigurationElement template in dataSourceLiveData.Templates.Values)
                    {
                        TemplateDefinition tdef = new TemplateDefinition();
                        tdef.Name = template.Name;
                        tdef.Type = template.Type;
                        tdef.ReadPath = template.ReadPath;
                        tdef.CanWrite = template.CanWrite;
                        tdef.WritePath = template.WritePath;
                        definition.TemplateDefinitions.Add(tdef);
                    }
                    rsp.Add(definition);
                }
            }
            TraceUtil.Verbose("Returning data source definitions.");
            return rsp.Serialize();
        }

        /// <summary>
        /// Clears Current, signals the stop event and waits for the background thread in 10
        /// millisecond joins for up to 5 seconds, aborting it after that. Then every provider is
        /// closed and the data source dictionary is emptied under its lock.
        /// </summary>
        public void Stop()
        {
            TraceUtil.Info("Shutting down service...");
            Current = null;
            _pollingThreadStop.Set();
            DateTime start = DateTime.UtcNow;
            while( _pollingThread != null )
            {
                if( _pollingThread.Join( ThreadJoinTimeout ) ) break;
                DateTime now = DateTime.UtcNow;
                if( now.Subtract( start ) >= TimeSpan.FromSeconds( 5 ) )
                {
                    TraceUtil.Warning( "Polling thread take >{0} seconds to stop, aborted it.", 5 );
                    _pollingThread.Abort( );
                    break;
                }
            }
            lock (_dataSources)
            {
                foreach (DataSourceEntry dataSourceLiveData in _dataSources.Values)
                    dataSourceLiveData.ProviderInstance.Close();
                _dataSources.Clear();
            }

            TraceUtil.Info("Service shut-down.");
        }
        #endregion

        /// <summary>
        /// Returns the samples a client has not yet seen and the cookie to hand back. The client's
        /// Expiry is refreshed on every call. When no redefinition was flagged and the client's
        /// cookie equals the batch's DefinitionChange, nothing changed since the last poll and an
        /// empty list comes back with the same cookie; e.g. client 40 and batch 40 gives an empty
        /// reply, while an event stamped 41 makes the next poll collect.
        /// </summary>
        private LiveDataResponseItemList GetLiveData_FromBatchDefinitionUsingClient(
          BatchSession definition, ClientSubscription client, bool newDefinition,
          bool retrieveHistory, out long cookie )
        {
            DateTime now = DateTime.UtcNow;
            LiveDataResponseItemList result = new LiveDataResponseItemList( );
            long lastQueriedCookie;
            lock (client)
            {
                lastQueriedCookie = client.LastQueriedCookie;
                client.Expiry = now;
                if (!newDefinition && client.LastQueriedCookie == definition.DefinitionChange)
                {
                    cookie = client.LastQueriedCookie;
                    return result;
                }
            }

            // Each item's CollectSamples receives the client's previous cookie and may raise
            // newCookie through the ref argument; the highest value reached is stored as the
            // client's cookie after collection.
            long newCookie = lastQueriedCookie;
            lock (definition)
            {
                foreach (SourceGroup idd in definition.ItemsPerDataSource.Values)
                {
                    foreach (SubscribedItem item in idd.ItemDefinitions.Values)
                        item.CollectSamples( result, lastQueriedCookie, newDefinition, retrieveHistory, ref newCookie );
                }
            }

            lock (client)
            {
                cookie = client.LastQueriedCookie = newCookie;
            }
            return result;
        }

        #region Discrete utility methods
        /// <summary>
        /// Registers a batch and a client, and subscribes the batch's items with their providers
        /// only if this call inserted the batch. If another call already registered the same id,
        /// that definition is used, this client is added to it and true is returned. Items are
        /// subscribed until the license's LiveDataPoints limit is reached; when none succeed, the
        /// batch is removed so the next poll treats the id as unknown again.
        /// </summary>
        internal bool SubscribeBatch(BatchSession definition, Guid clientId, TimeSpan lifeSpan )
        {
            TraceUtil.Info(
                "Tracking client {1} {0} via GetLiveData",
                definition.Id, clientId
                );
            // The current total comes from the providers before any lock is taken and is counted
            // up locally as items succeed, so the limit check is against this starting figure plus
            // this batch's own subscriptions.
            int subscribedItemCount = NumberOfSubscribedItems( );
            bool subscribed = false;
            bool newDefinition = false;
            lock ( _batchDefinitions )
            {
                if( _batchDefinitions.ContainsKey( definition.Id ) )
                {
                    // Reusing the registered instance discards the items built by this caller for
                    // the same id.
                    definition = _batchDefinitions[ definition.Id ];
                }
                else
                {
                    _batchDefinitions.Add( definition.Id, definition );
                    newDefinition = true;
                }
                lock ( definition.Clients )
                {
                    if ( !definition.Clients.ContainsKey( clientId ) )
                        definition.Clients.Add( clientId, new ClientSubscription( lifeSpan ) );
                }
                TraceUtil.Info( StringResolver.LookupString( 8054 ), definition.Id, clientId );
            }
            if ( !newDefinition )
                return true;

            TraceUtil.Info( StringResolver.LookupString( 8028 ), definition.Id );
            List<KeyValuePair<SubscribedItem, DataSourceEntry>> itemsToSubscribe = new List<KeyValuePair<SubscribedItem, DataSourceEntry>>( );
            // Items are paired with their providers under the batch lock, and the provider calls
            // happen after it is released. A group whose data source is not loaded ends the method
            // at once with false.
            lock ( definition )
            {
                foreach ( SourceGroup group in definition.ItemsPerDataSource.Values )
                {
                    DataSourceEntry dataSource;
                    if ( !_dataSources.TryGetValue( group.DataSourceName, out dataSource ) )
                    {
                        TraceUtil.Error( StringResolver.LookupString( 7945 ), definition.Id, group.DataSourceName );
                        return false;
                    }
                    foreach ( SubscribedItem item in group.ItemDefinitions.Values )
                        itemsToSubscribe.Add( new KeyValuePair<SubscribedItem, DataSourceEntry>( item, dataSource ) );
                }
            }
            TraceUtil.Info( StringResolver.LookupString( 8182 ), definition.Id, itemsToSubscribe.Count );

            foreach ( KeyValuePair<SubscribedItem, DataSourceEntry> pair in itemsToSubscribe )
            {
                SubscribedItem item = pair.Key;
                DataSourceEntry dataSource = pair.Value;
                TemplateConfigurationElement template;
                if ( !dataSource.Templates.TryGetValue( item.Name, out template ) )
                {
                    TraceUtil.Error( StringResolver.LookupString( 8109 ), definition.Id, item.Name );
                }
                else
                {
                    string itemPath = ApplyParameters( template.ReadPath, item.Properties );
                    // Once the running count reaches the license limit, the loop stops, and the
                    // remaining items of this batch are left unsubscribed; e.g. with limit 100 and
                    // 98 already subscribed, only two more succeed.
                    if ( subscribedItemCount >= _license.LiveDataPoints )
                    {
                        TraceUtil.Error( StringResolver.LookupString( 8091 ), definition.Id, itemPath, _license.LiveDataPoints );
                        break;
                    }
                    // Only items the provider reports as subscribed count toward the limit and
                    // toward the success result.
                    if ( dataSource.ProviderInstance.Subscribe( definition.Id, item.Id, itemPath, item.ValueType ) )
                    {
                        subscribedItemCount++;
                        subscribed = true;
                        TraceUtil.Verbose( StringResolver.LookupString( 7362 ), definition.Id, itemsToSubscribe.Count );
                    }
                }
            }
            TraceUtil.Info( StringResolver.LookupString( 7355 ), definition.Id );

            if ( !subscribed )
            {
                lock ( _batchDefinitions )
                {
                    if ( _batchDefinitions.ContainsKey( definition.Id ) )
                        _batchDefinitions.Remove( definition.Id );
                }
            }
            return subscribed;
        }

        #endregion

        #region Private members

        /// <summary>
        /// Manual reset keeps the event signaled once Stop sets it, so the loop's WaitOne returns
        /// true from then on.
        /// </summary>
        private EventWaitHandle _pollingThreadStop = new EventWaitHandle(false,EventResetMode.ManualReset);
        /// <summary>
        /// Batch sessions keyed by batch id; this dictionary is also the lock object for every
        /// lookup and change of it.
        /// </summary>
        private Dictionary<Guid, BatchSession> _batchDefinitions;
        /// <summary>
        /// Loaded providers keyed by configured data source name; it is the lock object for
        /// reloads, counting and shutdown.
        /// </summary>
        private Dictionary<string, DataSourceEntry> _dataSources;
        private Thread _pollingThread;

        // Stats tracking counters:

        #region Stat tracking
        PerformanceCounter _dataServiceAccess_ActiveRequestsCount;
        PerformanceCounter _dataServiceAccess_DataPointCountCounter;
        PerformanceCounter _dataServiceAccess_ManagedThreadsCount;

        PerformanceCounter _surface_bytesOut;
        PerformanceCounter _surface_bytesIn;
        PerformanceCounter _surface_dataRequestHits;
        PerformanceCounter _surface_dataPointsout;
        PerformanceCounter _surface_requests;
        PerformanceCounter _surface_responses;

        /// <summary>
        /// True only after every counter above was created; read once per call before any counter
        /// is touched.
        /// </summary>
        bool _trackSurfaces;

        private FileSystemWatcher ConfigFileWatcher;
        /// <summary>
        /// Last config file write time acted upon; starts at DateTime.MinValue so the first change
        /// after startup is always handled.
        /// </summary>
        private DateTime _lastWriteTimeOfWatchedFile;

        /// <summary>
        /// Set by Start from the license file or a trial fallback; its LiveDataPoints caps
        /// subscriptions in SubscribeBatch.
        /// </summary>
        LicenseInfo _license = null;

        #endregion
        #endregion

        #region Interlocking cookie
        /// <summary>
        /// Each read atomically increments the shared counter and returns the new value, so cookies
        /// start at 1 and increase across all threads, giving every change event a distinct 64-bit
        /// stamp.
        /// </summary>
        internal long NextSequence { get { return Interlocked.Increment(ref _dispatcher_DataTrafficCookies); } }
        long _dispatcher_DataTrafficCookies;
        #endregion
    }
}
