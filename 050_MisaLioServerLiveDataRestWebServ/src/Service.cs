/*
 * Exposes live-data operations over REST: batched live-data queries, session end, single reads and
 * writes, and data-source definition listing, each forwarded to one static Multiplexor shared by
 * all requests. Each operation first checks authorization and the license, then calls the
 * multiplexor, then hides or drops results for data sources the user may not access. Failures turn
 * into numeric status codes and error text instead of HTTP errors. Every operation except
 * EndSession returns void and writes its own JSON through SendRestResponse, bypassing the normal
 * WCF reply.
 */
using System;
using System.IO;
using System.Configuration;
using System.Web.Services;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using System.Web.Configuration;
using MisaLio.Common;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Common.Dto.LiveData.Rest;
using MisaLio.Server.LiveData;
using MisaLio.Server.Diagnostics;
using MisaLio.Server.Licensing;
using MisaLio.Server.WebSecurity;
using LiveDataReadResultCode = MisaLio.Server.LiveDataRestWebService.LiveDataQueryResultCode;
using LiveDataWriteResultCode = MisaLio.Server.LiveDataRestWebService.LiveDataQueryResultCode;

namespace MisaLio.Server.LiveDataRestWebService
{
    /// <summary>
    /// With PerCall instancing a new Service is built for each request, so only the static fields
    /// below hold state across requests.
    /// </summary>
    [ServiceContract]
	[AspNetCompatibilityRequirements (RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
	public class Service: WebService, IConfigurator
	{
        /// <summary>
        /// Shared by every request and every operation; live-data sessions, reads and writes all go
        /// through this single instance.
        /// </summary>
        private static Multiplexor multiplexor = new Multiplexor();
        
        /// <summary>
        /// One static gate consulted by every operation with the current HttpContext; any result
        /// other than Allowed rejects the call.
        /// </summary>
        private static LicenseGate licenseChecker = new LicenseGate();
        /// <summary>
        /// Built once when the type initializes, with the name under which this service traces.
        /// </summary>
        private static TraceUtilInitializer traceUtilInitializer = new TraceUtilInitializer("LiveData.REST.Service");

		/// <summary>
		/// Opens the configuration file that sits beside the requested endpoint, e.g. a request for
		/// "/ld/Service.svc" opens "/ld/Service.svc.config"; each authorization check reads its
		/// rules from it.
		/// </summary>
		public Configuration GetConfiguration ()
		{
			return
                WebConfigurationManager.OpenWebConfiguration(Context.Request.FilePath + ".config");
		}
                
		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "LiveData", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		public void GetLiveData(LiveDataQueryParameters queryParams)
		{
			// The result is always sent at the end, whichever branch sets its status, so the
			// client gets a JSON body even when the call is refused.
			LiveDataResult restResult = new LiveDataResult();
            // Seeded from the request so that, if the multiplexor throws, the client gets its own
            // checkpoints back unchanged.
            restResult.CheckPoints = queryParams.CheckPoints;
            
            Authorization<String> authorization =
				new Authorization<string> (User.Identity, Privilege.Read, GetConfiguration(), Context.Cache);
			// NotSet counts as failed authentication; authorization is checked before the license,
			// so an unauthenticated caller sees InvalidAuth even when the license is also bad.
			if (authorization.Status == AuthorizationStatus.NotSet)
			{
				restResult.Status = (int) LiveDataQueryResultCode.InvalidAuth;
			}
			else if (licenseChecker.CheckAccess(Context) != LicenseGate.AccessStatus.Allowed)
			{
				restResult.Status = (int) LiveDataQueryResultCode.InvalidLicense;
			}
			else
			{
				try
				{
                    // CheckPoints goes in by ref so the multiplexor can advance it, and
                    // ResponseItems comes back through out; passing this gives it the service as
                    // IConfigurator.
                    restResult.Status =
						multiplexor.GetLiveData (queryParams.BatchDefinitionId, queryParams.ClientId, queryParams.LifeSpan, queryParams.RequestItems, queryParams.GetHistory,
						                         ref restResult.CheckPoints,
						                         out restResult.ResponseItems, this);
					// Per-item filtering runs only for an Enabled authorization on a successful,
					// non-null result; other statuses return every item as received.
					if (restResult.Status == (int) LiveDataQueryResultCode.Success && authorization.Status == AuthorizationStatus.Enabled && restResult.ResponseItems != null)
					{
						// Taken once so every rejected item in this response carries the same
						// timestamp.
						DateTime errorTimestamp = DateTime.UtcNow;
						int rejectedReadItemCount = 0;
						foreach (LiveDataResponseItem responseItem in restResult.ResponseItems)
						{
							// Rejected items stay in the list at their position, so the client
							// still sees one response per requested item, marked Reset with
							// "Access denied".
							if (!authorization.IsAllowed(responseItem.DataSourceName))
							{
								// Clear the value (so that we don't send it even unintentionally).
								responseItem.ItemStatus = ItemStatusCode.Reset;
								responseItem.DataSourceErrorDescription = "Access denied";
								responseItem.Value = null;
								responseItem.Timestamp = errorTimestamp;
								++rejectedReadItemCount;
							}
						}
						if (rejectedReadItemCount > 0)
						{
							TraceUtil.Info ("Rejected {0} item read due to access violation.", rejectedReadItemCount);
						}
						// Sets the status to Success after filtering, so rejected items do not
						// turn the whole query into an error.
						restResult.Status = (int) LiveDataQueryResultCode.Success;
					}
				}
				catch (Exception e)
				{
					TraceUtil.Info ("GetLiveData failed with an exception: {0}", e.Message);
					// Any exception, including one from filtering, becomes CommunicationError; the
					// checkpoints then hold whatever the ref call left in them.
					restResult.Status = (int) LiveDataQueryResultCode.CommunicationError;
				}
			}

			this.SendRestResponse (restResult, typeof(LiveDataResult));
		}

		/// <summary>
		/// Unlike the other operations this returns its status as the WCF reply value instead of
		/// writing to the HTTP response directly.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "EndSession?batchId={batchId}&clientId={clientId}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		public int EndSession (string batchId, string clientId)
		{
			#region EndSession - Authorization and checks
			// Ending a session needs only read privilege, the same as querying.
			Authorization<String> authorization =
				new Authorization<string> (User.Identity, Privilege.Read, GetConfiguration(), Context.Cache);
			if (authorization.Status == AuthorizationStatus.NotSet)
			{
				return (int) LiveDataQueryResultCode.InvalidAuth;
			}
			
			if (licenseChecker.CheckAccess(Context) != LicenseGate.AccessStatus.Allowed)
			{
				return (int) LiveDataQueryResultCode.InvalidLicense;
			}
			
			Guid batchIdGuid;
			// Both ids must parse as GUIDs; a malformed id is reported as CommunicationError, not
			// as a distinct code.
			if (!Guid.TryParse(batchId, out batchIdGuid))
			{
				TraceUtil.Error("Could not endpare batchId {0} as a GUID. EndSession failed.", batchId);
				return (int) LiveDataQueryResultCode.CommunicationError;
			}
			
			Guid clientIdGuid;
			if (!Guid.TryParse(clientId, out clientIdGuid))
			{
				TraceUtil.Error("Could not endpare clientId {0} as a GUID. EndSession failed.", clientId);
				return (int) LiveDataQueryResultCode.CommunicationError;
			}
			#endregion
			
			try
			{
				// The multiplexor's status is passed through unchanged.
				int resultStatusCode =
					multiplexor.EndSession (batchIdGuid, clientIdGuid, this);
                return resultStatusCode;
			}
			catch (Exception e)
			{
				TraceUtil.Error ("EndSession failed with an exception: {0}", e.Message);
				return (int) LiveDataQueryResultCode.CommunicationError;
			}
		}
        
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "Read?dataSourceName={dataSourceName}&templateName={templateName}&templateParams={templateParams}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        public void Read (string dataSourceName, string templateName, string templateParams)
        {
			#region Authorization and checks
			// The order is authentication, then license, then per-data-source access, and each
			// refusal sends its own result and returns at once.
			Authorization<String> authorization =
				new Authorization<string> (User.Identity, Privilege.Read, GetConfiguration(), Context.Cache);
            if (authorization.Status == AuthorizationStatus.NotSet)
			{
                var restReadResult = new LiveDataReadResult();
                restReadResult.Status = (int)LiveDataReadResultCode.InvalidAuth;
                restReadResult.ErrorDescription = "Invalid authorization";
                this.SendRestResponse(restReadResult, typeof(LiveDataReadResult));
                return;
			}
			
			if (licenseChecker.CheckAccess(Context) != LicenseGate.AccessStatus.Allowed)
			{
                var restReadResult = new LiveDataReadResult();
                restReadResult.Status = (int)LiveDataReadResultCode.InvalidLicense;
                restReadResult.ErrorDescription = "Invalid or expired license";
                this.SendRestResponse(restReadResult, typeof(LiveDataReadResult));
                return;
			}
            
            // Only Enabled authorizations are limited per data source; other non-NotSet statuses
            // reach the multiplexor for any data source name.
            if (authorization.Status == AuthorizationStatus.Enabled)
            {
                // Users that have been authenticated (i.e. has an identity) has to
                // have explicit configuration so that they are allowed to read this
                // data source.
                // Otherwise, they would be able to read any data source, and we don't want that.
                if (!authorization.IsAllowed(dataSourceName))
                {
                    var restReadResult = new LiveDataReadResult();
                    restReadResult.Status = (int)LiveDataReadResultCode.InvalidAuth;
                    restReadResult.ErrorDescription = String.Format("Access for {0} denied", dataSourceName);
                    this.SendRestResponse(restReadResult, typeof(LiveDataReadResult));
                    return;
                }
            }
			#endregion
            
            try
            {                
                // A non-null ErrorDescription from the multiplexor means the read failed; its text
                // is passed on with CommunicationError.
                SyncReadResponseItem result =
                    multiplexor.Read(dataSourceName, templateName, templateParams, this);
                
                if (result.ErrorDescription != null)
                {
                    var restReadResult = new LiveDataReadResult();
                    restReadResult.Status = (int)LiveDataReadResultCode.CommunicationError;
                    restReadResult.ErrorDescription = result.ErrorDescription;
                    this.SendRestResponse(restReadResult, typeof(LiveDataReadResult));
                }
                else
                {
                    // The Status field is not assigned on this path, so the client gets the
                    // default value of a new LiveDataReadResult.
                    var restReadResult = new LiveDataReadResult();
                    
                    // This is the crucial point. Now REST client will get full fidelity value
                    // with precisely the same BCL type as would be expected by other DI data providers.
                    restReadResult.Value = result.Value.ToObject();
                    
                    this.SendRestResponse(restReadResult, typeof(LiveDataReadResult));
                }
            }
            catch (Exception e)
            {
                var restReadResult = new LiveDataReadResult();
                restReadResult.Status = (int)LiveDataReadResultCode.CommunicationError;
                restReadResult.ErrorDescription = e.Message;
                this.SendRestResponse(restReadResult, typeof(LiveDataReadResult));
            }
        }
        
        
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Write", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        public void Write(MisaLio.Common.Dto.LiveData.Rest.LiveDataWriteParameters writeParams)
        {
			#region Authorization and checks
			// Unlike the other operations, the license is checked before authorization here, so an
			// unlicensed caller gets InvalidLicense whatever its identity.
			if (licenseChecker.CheckAccess(Context) != LicenseGate.AccessStatus.Allowed)
			{
                var restWriteResult = new LiveDataWriteResult();
                restWriteResult.Status = (int)LiveDataWriteResultCode.InvalidLicense;
                restWriteResult.ErrorDescription = "Invalid or expired license";
                this.SendRestResponse(restWriteResult, typeof(LiveDataWriteResult));
                return;
			}
            
			// Built with Write privilege, so these rules come from write permissions rather than
			// the read permissions used elsewhere.
			Authorization<String> authorization =
				new Authorization<string> (User.Identity, Privilege.Write, GetConfiguration(), Context.Cache);
            if (authorization.Status == AuthorizationStatus.NotSet)
			{
                var restWriteResult = new LiveDataWriteResult();
                restWriteResult.Status = (int)LiveDataWriteResultCode.InvalidAuth;
                restWriteResult.ErrorDescription = "Invalid authorization";
                this.SendRestResponse(restWriteResult, typeof(LiveDataWriteResult));
                return;
			}
            
            if (authorization.Status == AuthorizationStatus.Enabled)
            {
                // Users that have been authenticated (i.e. has an identity) has to
                // have explicit configuration so that they are allowed to write this
                // data source.
                // Otherwise, they would be able to write any data source, and we don't want that.
                
                if (!authorization.IsAllowed(writeParams.DataSourceName))
                {
                    var restWriteResult = new LiveDataWriteResult();
                    restWriteResult.Status = (int)LiveDataWriteResultCode.InvalidAuth;
                    restWriteResult.ErrorDescription = String.Format("Access for {0} denied",
                                                                    writeParams.DataSourceName);
                    this.SendRestResponse(restWriteResult, typeof(LiveDataWriteResult));
                    return;
                }
            }
			#endregion
            
            try
            {                
                // The template name, template parameters and value from the body are passed
                // through as received.
                SyncWriteResponseItem result =
                    multiplexor.Write(writeParams.DataSourceName,
                                writeParams.TemplateName,
                                writeParams.TemplateParameters,
                                writeParams.Value,
                                this);
                
                if (result.ErrorDescription != null)
                {
                    var restWriteResult = new LiveDataWriteResult();
                    restWriteResult.Status = (int)LiveDataWriteResultCode.CommunicationError;
                    restWriteResult.ErrorDescription = result.ErrorDescription;
                    this.SendRestResponse(restWriteResult, typeof(LiveDataWriteResult));
                }
                else
                {
                    // A success reply is a fresh result with only its default fields.
                    this.SendRestResponse(new LiveDataWriteResult(), typeof(LiveDataWriteResult));
                }
            }
            catch (Exception e)
            {
                var restWriteResult = new LiveDataWriteResult();
                restWriteResult.Status = (int)LiveDataWriteResultCode.CommunicationError;
                restWriteResult.ErrorDescription = e.Message;
                this.SendRestResponse(restWriteResult, typeof(LiveDataWriteResult));
            }
        }
        
		[OperationContract]
		[WebInvoke(Method = "GET", UriTemplate = "DataSourceDefinitions", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		public void GetDataSourceDefinitions ()
		{
			// Created before the checks so every branch fills in the same object, which is sent at
			// the end.
			var restDataSourceDefinitionResult = new DataSourceDefinitionResult();
			#region GetDataSourceDefinitions - Authorization and checks
			Authorization<String> authorization =
				new Authorization<string> (User.Identity, Privilege.Read, GetConfiguration(), Context.Cache);
			if (authorization.Status == AuthorizationStatus.NotSet)
			{
                TraceUtil.Error("Exception GetDataSourceDefinitions {0} invalid authorization");

				restDataSourceDefinitionResult.Status = (int) LiveDataQueryResultCode.InvalidAuth;
                restDataSourceDefinitionResult.ErrorDescription = "Invalid authorization";
			}
			else if (licenseChecker.CheckAccess(Context) != LicenseGate.AccessStatus.Allowed)
			{
				restDataSourceDefinitionResult.Status = (int) LiveDataQueryResultCode.InvalidLicense;
                restDataSourceDefinitionResult.ErrorDescription = "Invalid or expired license";
			}
			#endregion
			else
			{
				try
				{
					// The definitions list comes back through the out parameter, and the status
					// comes back as the return value.
					restDataSourceDefinitionResult.Status =
						multiplexor.GetDataSourceDefinitions (out restDataSourceDefinitionResult.DataSourceDefinitions, this);
					if (restDataSourceDefinitionResult.Status == (int) LiveDataQueryResultCode.Success &&
					    authorization.Status == AuthorizationStatus.Enabled &&
					    restDataSourceDefinitionResult.DataSourceDefinitions != null)
					{
						// Remove the data sources that user is not authorized for.
						// We must do this here, because otherwise we could leak confidential information to unauthorized users.

						int rejectedDefinitionCount =
							restDataSourceDefinitionResult.DataSourceDefinitions.RemoveAll (
								(DataSourceDefinition dataSourceDefinition) => { return !authorization.IsAllowed (dataSourceDefinition.Name); });
						if (rejectedDefinitionCount > 0)
						{
							TraceUtil.Info ("Rejected {0} data source definitions due to access violation.", rejectedDefinitionCount);
						}
					}
				}
				catch (Exception e)
				{
					TraceUtil.Info ("GetDataSourceDefinitions failed with an exception: {0}", e.Message);
					
					// On an exception the definitions field keeps whatever the out call had
					// assigned before the throw.
					restDataSourceDefinitionResult.Status = (int) LiveDataQueryResultCode.CommunicationError;
	                restDataSourceDefinitionResult.ErrorDescription = e.Message;
				}
			}
        
			this.SendRestResponse (restDataSourceDefinitionResult, typeof(DataSourceDefinitionResult));
        }

		/// <summary>
		/// Serializes with the given declared type so the data-contract serializer uses that
		/// contract, then writes the JSON text to the current ASP.NET response.
		/// </summary>
		private void SendRestResponse (object responseObject, Type type)
		{
			try
			{
				string jsonString;
				using (MemoryStream stream = new MemoryStream())
				{
					DataContractJsonSerializer ser = new DataContractJsonSerializer(type);
					ser.WriteObject(stream, responseObject);
                    // GetBuffer returns the stream's internal buffer, which can be longer than the
                    // written data, so only the first Length bytes are decoded.
                    jsonString = Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int) stream.Length);
                }
				
				// Content type is set before the body; both go to HttpContext.Current, which these
				// void operations use in place of a WCF reply.
				HttpContext.Current.Response.ContentType = "application/json";
				HttpContext.Current.Response.Write (jsonString);
			}
			catch (Exception e)
			{
				TraceUtil.Error ("Exception serializing DataSourceDefinitionResult object: {0}", e.Message);
				// If serialization fails, nothing is written and the client gets HTTP 500 instead
				// of a JSON status.
				HttpContext.Current.Response.StatusCode = (int) HttpStatusCode.InternalServerError;
			}
		}
    }
}
