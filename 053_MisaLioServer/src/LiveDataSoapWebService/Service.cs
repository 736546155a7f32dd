/*
 * Exposes live-data reads, writes, subscription sessions and data-source listings as ASMX SOAP
 * methods, passing work to one shared multiplexor. Each call first asks the shared LicenseGate for
 * access, then, for data calls, builds an authorization for the caller's identity from the web
 * configuration. Methods that return status codes report refusal and failure as
 * LiveDataMuxResponseStatus values; Read and Write return a serialized response item with
 * ErrorDescription set. When authorization is active, results are filtered after the multiplexor
 * answers: live items for forbidden data sources are blanked, and forbidden definitions are
 * removed.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Web;
using System.Web.Configuration;
using System.Web.Services;
using MisaLio.Common;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Server.Diagnostics;
using MisaLio.Server.Licensing;
using MisaLio.Server.WebSecurity;
using System.Configuration;

namespace MisaLio.Server.LiveDataSoapWebService
{
    [WebService(Namespace = "http://MisaLio.net/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class Service : WebService, MisaLio.Server.IConfigurator
    {
        /// <summary>
        /// Opens the web configuration for the request's path after lowercasing it and deleting
        /// every occurrence of the executing assembly's name, so the result depends on how the URL
        /// embeds that name.
        /// </summary>
        public System.Configuration.Configuration GetConfiguration()
        {
            return WebConfigurationManager.OpenWebConfiguration(Context.Request.FilePath.ToLower().Replace(Assembly.GetExecutingAssembly().GetName().Name.ToLower(), string.Empty));
        }

        /// <summary>
        /// Static, so all requests share one multiplexor and its sessions for the lifetime of the
        /// application domain.
        /// </summary>
        static MisaLio.Server.LiveData.Multiplexor mux = new MisaLio.Server.LiveData.Multiplexor();
        static MisaLio.Server.Diagnostics.TraceUtilInitializer init = new MisaLio.Server.Diagnostics.TraceUtilInitializer(Assembly.GetExecutingAssembly().GetName().Name);
        /// <summary>
        /// Created once at type initialization, after the trace initializer above because static
        /// fields are initialized in declaration order, so a license load failure has somewhere to
        /// be logged.
        /// </summary>
        static MisaLio.Server.Licensing.LicenseGate _license = new LicenseGate();

        /// <summary>
        /// Returns a LiveDataMuxResponseStatus as int. checkPointsBytes passes in and out unchanged
        /// by this method except through the multiplexor, and responseItemBytes is null on every
        /// refusal or failure path.
        /// </summary>
        [WebMethod]
        public int GetLiveData(
            Guid batchDefinitionId,
            Guid clientId,
            int lifeSpan,
            byte[] requestItemBytes,
            bool getHistory,
            ref byte[] checkPointsBytes,
            out byte[] responseItemBytes)
        {
            if (_license.CheckAccess(this.Context) != LicenseGate.AccessStatus.Allowed)
            {
                responseItemBytes = null;
                return (int)LiveDataMuxResponseStatus.Unauthorized;
            }

            // Missing means no security configuration was found; Disabled skips filtering; OK
            // filters per data source.
            Authorization<string> authorization = new Authorization<string>(User.Identity, Privilege.Read, GetConfiguration(), Context.Cache);

            if (authorization.Status == AuthorizationStatus.Missing)
            {
                responseItemBytes = null;
                return (int)LiveDataMuxResponseStatus.ConfigurationError;
            }

            try
            {
                // Passing this lets the multiplexor reach the current service instance and its
                // request context.
                int status = mux.GetLiveData(batchDefinitionId, clientId, lifeSpan, requestItemBytes, getHistory, ref checkPointsBytes, out responseItemBytes, this);

                // filter the response items based on authorization

                if (status == (int)LiveDataMuxResponseStatus.OK && authorization.Status == AuthorizationStatus.OK && responseItemBytes != null)
                {
                    // One timestamp is shared by all items blanked in this response.
                    DateTime timestamp = DateTime.UtcNow;

                    // deser

                    LiveDataResponseItemList responseItemList = new LiveDataResponseItemList();
                    responseItemList.Deserialize(responseItemBytes);

                    // remove unauthorized

                    int unauthCount = 0;

                    // Forbidden items are kept in the list but emptied and marked as errors, so
                    // the client still gets an entry for each item it requested.
                    foreach (LiveDataResponseItem responseItem in responseItemList)
                    {
                        if (!authorization.IsAllowed(responseItem.DataSourceName))
                        {
                            responseItem.ItemStatus = ItemStatusCode.Error;
                            responseItem.DataSourceErrorDescription = Resources.UNAUTHORIZED_TO_ACCESS_DATASOURCE;
                            responseItem.Value = null;
                            responseItem.Timestamp = timestamp;
                            unauthCount++;
                        }
                    }

                    // reser

                    if (unauthCount > 0)
                    {
                        TraceUtil.Info(Resources.INFO_HIDE_ITEMS_UNAUTHORIZED, unauthCount);
                        responseItemBytes = responseItemList.Serialize();
                    }
                }

                return status;
            }
            catch (Exception e)
            {
                TraceUtil.Info(Resources.FAIL_LIVEDATA_MULTIPLEXOR, e.Message);
                responseItemBytes = null;
                return (int)LiveDataMuxResponseStatus.Error;
            }
        }

        /// <summary>
        /// Notify the session end.
        /// </summary>
        /// <param name="batchId">Batch definition ID.</param>
        /// <param name="clientId">Client ID.</param>
        /// <returns>MisaLio.Common.Dto.LiveData.LiveDataMuxResponseStatus.</returns>
        [WebMethod]
        public int EndSession(Guid batchId, Guid clientId)
        {
            // Only the license is checked here; ending a session needs no data-source
            // authorization.
            if (_license.CheckAccess(this.Context) != LicenseGate.AccessStatus.Allowed)
            {
                return (int)LiveDataMuxResponseStatus.Unauthorized;
            }

            try
            {
                return mux.EndSession(batchId, clientId, this);
            }
            catch (Exception e)
            {
                TraceUtil.Error("EndSession failed: {0}", e.Message);
                return (int)LiveDataMuxResponseStatus.Error;
            }
        }

        /// <summary>
        /// Syncronous read from data source
        /// </summary>
        /// <param name="dataSourceName">Name of data source.</param>
        /// <param name="templateName">Name of read template.</param>
        /// <param name="parameters">Read parameters.</param>
        /// <returns>MisaLio.Common.Dto.LiveData.SyncReadResponseItem.</returns>
        [WebMethod]
        public byte[] Read(string dataSourceName, string templateName, string parameters)
        {
            // Refusals are still returned as a serialized item, with the enum name "Unauthorized"
            // as the error text.
            if (_license.CheckAccess(this.Context) != LicenseGate.AccessStatus.Allowed)
            {
                SyncReadResponseItem status = new SyncReadResponseItem()
                {
                    ErrorDescription = LiveDataMuxResponseStatus.Unauthorized.ToString()
                };

                return status.Serialize();
            }

            Authorization<string> authorization = new Authorization<string>(User.Identity, Privilege.Read, GetConfiguration(), Context.Cache);

            if (authorization.Status == AuthorizationStatus.Missing)
            {
                SyncReadResponseItem status = new SyncReadResponseItem()
                {
                    ErrorDescription = Resources.CSSECURE_CONFIGURATION_MISSING
                };

                TraceUtil.Error(status.ErrorDescription);
                return status.Serialize();
            }

            // With authorization Disabled every data source is readable; otherwise the named
            // source must be allowed for the caller's identity.
            if (authorization.Status == AuthorizationStatus.Disabled || authorization.IsAllowed(dataSourceName))
            {
                try
                {
                    return mux.Read(dataSourceName, templateName, parameters, this).Serialize();
                }
                catch (Exception e)
                {
                    SyncReadResponseItem status = new SyncReadResponseItem()
                    {
                        ErrorDescription = String.Format(Resources.FAIL_WEBMETHOD_READ, e.Message)
                    };

                    TraceUtil.Error(status.ErrorDescription);
                    return status.Serialize();
                }
            }
            else
            {
                SyncReadResponseItem status = new SyncReadResponseItem()
                {
                    ErrorDescription = String.Format(Resources.UNAUTHORIZED_TO_ACCESS, dataSourceName)
                };

                TraceUtil.Error(status.ErrorDescription);
                return status.Serialize();
            }
        }

        /// <summary>
        /// Syncronous write to data source
        /// </summary>
        /// <param name="dataSourceName">Name of data source.</param>
        /// <param name="templateName">Name of write template.</param>
        /// <param name="parameters">Write parameters.</param>
        /// <param name="value">Value to write.</param>
        /// <returns>MisaLio.Common.Dto.LiveData.SyncWriteResponseItem.</returns>
        [WebMethod]
        public byte[] Write(string dataSourceName, string templateName, string parameters, object value)
        {
            if (_license.CheckAccess(this.Context) != LicenseGate.AccessStatus.Allowed)
            {
                SyncWriteResponseItem status = new SyncWriteResponseItem()
                {
                    ErrorDescription = LiveDataMuxResponseStatus.Unauthorized.ToString()
                };

                return status.Serialize();
            }

            // Same flow as Read, but authorization is built for the Write privilege, so read
            // rights alone do not permit writes.
            Authorization<string> authorization = new Authorization<string>(User.Identity, Privilege.Write, GetConfiguration(), Context.Cache);

            if (authorization.Status == AuthorizationStatus.Missing)
            {
                SyncWriteResponseItem status = new SyncWriteResponseItem()
                {
                    ErrorDescription = Resources.CSSECURE_CONFIGURATION_MISSING
                };

                TraceUtil.Error(status.ErrorDescription);
                return status.Serialize();
            }

            // The value object is passed to the multiplexor as received from SOAP, without
            // conversion here.
            if (authorization.Status == AuthorizationStatus.Disabled || authorization.IsAllowed(dataSourceName))
            {
                try
                {
                    return mux.Write(dataSourceName, templateName, parameters, value, this).Serialize();
                }
                catch (Exception e)
                {
                    SyncWriteResponseItem status = new SyncWriteResponseItem()
                    {
                        ErrorDescription = String.Format(Resources.FAIL_WEBMETHOD_WRITE, e.Message)
                    };

                    TraceUtil.Error(status.ErrorDescription);
                    return status.Serialize();
                }
            }
            else
            {
                SyncWriteResponseItem status = new SyncWriteResponseItem()
                {
                    ErrorDescription = String.Format(Resources.UNAUTHORIZED_TO_ACCESS, dataSourceName)
                };

                TraceUtil.Error(status.ErrorDescription);
                return status.Serialize();
            }
        }

        /// <summary>
        /// Returns a status code and the serialized definition list. dataSourceDefinitionBytes is
        /// null on refusal, configuration error or exception.
        /// </summary>
        [WebMethod]
        public int GetDataSourceDefinitions(out byte[] dataSourceDefinitionBytes)
        {
            if (_license.CheckAccess(this.Context) != LicenseGate.AccessStatus.Allowed)
            {
                dataSourceDefinitionBytes = null;
                return (int)LiveDataMuxResponseStatus.Unauthorized;
            }

            Authorization<string> authorization = new Authorization<string>(User.Identity, Privilege.Read, GetConfiguration(), Context.Cache);

            if (authorization.Status == AuthorizationStatus.Missing)
            {
                TraceUtil.Error(Resources.CSSECURE_CONFIGURATION_MISSING);
                dataSourceDefinitionBytes = null;
                return (int)LiveDataMuxResponseStatus.ConfigurationError;
            }

            try
            {
                int status = mux.GetDataSourceDefinitions(out dataSourceDefinitionBytes, this);

                // filter the response items based on authorization

                if (status == (int)LiveDataMuxResponseStatus.OK && authorization.Status == AuthorizationStatus.OK && dataSourceDefinitionBytes != null)
                {
                    // deser

                    DataSourceDefinitionList dataSourceDefinitionList = new DataSourceDefinitionList();
                    dataSourceDefinitionList.Deserialize(dataSourceDefinitionBytes);

                    // remove unauthorized

                    int unauthCount = dataSourceDefinitionList.RemoveAll(def => !authorization.IsAllowed(def.Name));

                    // reser

                    if (unauthCount > 0)
                    {
                        TraceUtil.Info(Resources.INFO_HIDE_DATASOURCE_UNAUTHORIZED, unauthCount);
                        dataSourceDefinitionBytes = dataSourceDefinitionList.Serialize();
                    }
                }

                return status;
            }
            catch (Exception e)
            {
                // This failure is logged at Info level under the same message as GetLiveData's
                // failure, even though the client gets an Error status.
                TraceUtil.Info(Resources.FAIL_LIVEDATA_MULTIPLEXOR, e.Message);
                dataSourceDefinitionBytes = null;
                return (int)LiveDataMuxResponseStatus.Error;
            }
        }
    }
}
