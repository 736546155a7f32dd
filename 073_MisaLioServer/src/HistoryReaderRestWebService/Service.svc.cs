/*
 * Serves two GET operations over WCF REST: historical samples for a list of data points, and the
 * tree of areas and data points. Each public operation calls a private _impl method and writes the
 * resulting DTO to the HTTP response as JSON. The _impl methods run their checks in a fixed order
 * (user permissions, area filtering for data, license, argument parsing) before handing the query
 * to the shared static Multiplexor. They pass this instance as the IConfigurator, so the
 * Multiplexor can read configuration for the current request. Most failures are turned into a
 * Status code and an ErrorDescription in the result rather than thrown.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Text;
using MisaLio.Common.Dto.History;
using MisaLio.Common.Dto.History.Rest;
using System.ServiceModel.Web;
using System.IO;
using MisaLio.Server.WebSecurity;
using System.Security.Principal;
using MisaLio.Server.History;
using System.Configuration;
using MisaLio.Server.Diagnostics;
using MisaLio.Server.Licensing;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Configuration;
using LicenseStatus = MisaLio.Server.Licensing.LicenseGate.AccessResult;


namespace MisaLio.Server.HistoryReaderRestWebService
{
    /// <summary>
    /// PerCall creates a new instance for each request. Context and HttpContext.Current are only
    /// available when the host enables ASP.NET compatibility, and Allowed leaves that choice to the
    /// host configuration.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed), ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall), ServiceContract]
    public class Service : WebService, IConfigurator
    {
        /// <summary>
        /// Static fields are shared by every per-call instance and by concurrent requests.
        /// </summary>
        private static LicenseGate _lic = new LicenseGate();
        private static Multiplexor _multiplexor = new Multiplexor();
        /// <summary>
        /// Not referenced elsewhere in this class, so it is constructed once, when the type is
        /// first initialised.
        /// </summary>
        private static TraceUtilInitializer TraceInit = new TraceUtilInitializer("History Reader Rest Web Service");

        /// <summary>
        /// Opens the web configuration at the current request's file path with "/hruth" appended.
        /// The result feeds Authorization and, through IConfigurator, the Multiplexor.
        /// </summary>
        public System.Configuration.Configuration GetConfiguration()
        {
            return WebConfigurationManager.OpenWebConfiguration(Context.Request.FilePath + "/hruth");
        }

        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "Data?dataPointIds={dataPointIdsString}&fromUtc={fromUtcString}&toUtc={toUtcString}&samplingRate={samplingRateString}&maxPoints={maxPointsString}", 
            Method = "GET", BodyStyle = WebMessageBodyStyle.Bare)]
        public void Data(String dataPointIdsString, String fromUtcString, String toUtcString, String samplingRateString, String maxPointsString)
        {
            // The method returns void because the JSON is written straight to the response by
            // writeJson, not through WCF's own serializer.
            DataResult result = Data_impl(dataPointIdsString, fromUtcString, toUtcString, samplingRateString, maxPointsString);
            if (result.Status != (int)StatusCodes.StatusCode_Success)
            {
                TraceUtil.Warning("Status is not StatusCode_Success.  Status = {0}", result.ErrorDescription);

            }
            writeJson(result, typeof(MisaLio.Common.Dto.History.Rest.DataResult));
        }

        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "Topology",
            Method = "GET", BodyStyle = WebMessageBodyStyle.Bare)]
        public void Topology()
        {
            TopologyResult result = Topology_impl();
            if (result.Status != (int)StatusCodes.StatusCode_Success)
            {
                TraceUtil.Warning("Status is not StatusCode_Success.  Status = {0}", result.ErrorDescription);
            }
            writeJson(result, typeof(MisaLio.Common.Dto.History.Rest.TopologyResult));
        }


        MisaLio.Common.Dto.History.Rest.DataResult Data_impl(string dataPointIdsString, string fromUtcString, string toUtcString, string samplingRateString, string maxPointsString)
        {
            MisaLio.Common.Dto.History.Rest.DataResult _result = new MisaLio.Common.Dto.History.Rest.DataResult();

            // Only PermissionsError ends the request here. Every other status continues and
            // governs the filtering that follows.
            Authorization<Guid> auth = new Authorization<Guid>(User.Identity, Privilege.PERMISSIONS_HISTORY, GetConfiguration(), Context.Cache );
            switch (auth.Status)
            {
                case AuthorizationStatus.AuthorizationStatus_PermissionsError:
                    return new MisaLio.Common.Dto.History.Rest.DataResult()
                    {
                        Status = (int)StatusCodes.StatusCode_UserRoleError,
                        ErrorDescription = "The service could not query the permissions of the user."
                    };
            }

            try
            {
                // Rewrites dataPointIdsString in place to keep only the ids the user may see. A
                // false result means the user has no role. Exceptions are reported as an internal
                // error prefixed "[HR system]".
                if (!AreaFilter.FilterSerializedGuids(ref dataPointIdsString, auth))
                {
                    return new MisaLio.Common.Dto.History.Rest.DataResult()
                    {
                        Status = (int)StatusCodes.StatusCode_UserRoleError,
                        ErrorDescription = "The user does not belong to any role."
                    };
                }
            }
            catch (Exception e)
            {
                return new MisaLio.Common.Dto.History.Rest.DataResult()
                {
                    Status = (int)StatusCodes.StatusCode_InternalServerError,
                    ErrorDescription = "[HR system]: " + e.Message
                };
            }

            // The license is checked only after authorization and id filtering have succeeded.
            if (_lic.CheckClient(Context) != LicenseStatus.OK)
            {
                return new MisaLio.Common.Dto.History.Rest.DataResult()
                {
                    Status = (int)StatusCodes.StatusCode_LicensingError,
                    ErrorDescription = "No license for the History Reader Service has been found on the server."
                };
            }

            // A failure here is reported as an internal server error, though its text speaks of
            // licensing.
            if (!AreaFilter.SetWorkingDirectory())
            {
                _result.Status = (int)StatusCodes.StatusCode_InternalServerError;
                _result.ErrorDescription = "The History Reader is not licensed.";
                return _result;
            }
            DateTime fromUtc;
            DateTime toUtc;
            // Both timestamps must parse before either query mode is chosen. The message thrown by
            // convertMillisecondsStringToDateTime is passed through unchanged.
            try
            {
                fromUtc = convertMillisecondsStringToDateTime(fromUtcString);
                toUtc = convertMillisecondsStringToDateTime(toUtcString);
            }
            catch (Exception e)
            {
                _result.Status = (int)StatusCodes.StatusCode_InternalServerError;
                _result.ErrorDescription = e.Message;
                return _result;
            }



            // A non-blank maxPoints takes precedence, and samplingRate is then ignored. maxPoints
            // must fit in Int16, so "40000" fails TryParse and gets the "not an integer" message.
            // No lower bound is checked here.
            if (!string.IsNullOrWhiteSpace(maxPointsString))
            {
                short maxPoints = 0;

                if (!Int16.TryParse(maxPointsString, out maxPoints))
                {
                    _result.Status = (int)StatusCodes.StatusCode_InternalServerError;
                    _result.ErrorDescription = String.Format("The max points provided ({0}) was not an integer.", maxPointsString);
                    return _result;
                }

                try
                {
                    // The Multiplexor fills Observations through the out field and returns the
                    // status.
                    _result.Status = (int)_multiplexor.GetDataByMaxPoints(dataPointIdsString, fromUtc, toUtc, maxPoints, out _result.Observations, this);
                }
                catch (Exception e)
                {
                    TraceUtil.Error("An internal error occurred while getting data: {0}", e.ToString());
                    _result.Status = (int)StatusCodes.StatusCode_InternalServerError;
                    _result.ErrorDescription = String.Format("An internal error occurred while getting data: {0}", e.Message);
                }
                return _result;
            }


            // Reached only when maxPoints is blank, so a sampling rate is then required.
            if (string.IsNullOrWhiteSpace(samplingRateString))
            {
                _result.Status = (int)StatusCodes.StatusCode_InternalServerError;
                _result.ErrorDescription = "Either a sampling rate or the period of time must be specified.";
                return _result;
            }
            int samplingRateValue = 0;
            if (!Int32.TryParse(samplingRateString, out samplingRateValue))
            {
                _result.Status = (int)StatusCodes.StatusCode_InternalServerError;
                _result.ErrorDescription = String.Format("The sampling rate provided ({0}) was not an integer.", samplingRateString);
                return _result;
            }
            // Besides rejecting any integer not defined in SamplingRate, -1 is rejected
            // explicitly.
            if (samplingRateValue == -1 || !Enum.IsDefined(typeof(SamplingRate), samplingRateValue))
            {
                _result.Status = (int)StatusCodes.StatusCode_InternalServerError;
                _result.ErrorDescription = String.Format("The sampling rate provided ({0}) is not valid.", samplingRateString);
                return _result;
            }

            try
            {
                _result.Status = (int)_multiplexor.GetDataBySamplingRate(dataPointIdsString, fromUtc, toUtc, (SamplingRate)samplingRateValue, out _result.Observations, this);
            }
            catch (Exception e)
            {
                TraceUtil.Error("An internal error occurred while getting data: {0}", e.ToString());
                _result.Status = (int)StatusCodes.StatusCode_InternalServerError;
                _result.ErrorDescription = String.Format("An internal error occurred while getting data: {0}", e.Message);
            }

            return _result;
        }


        MisaLio.Common.Dto.History.Rest.TopologyResult Topology_impl()
        {

            MisaLio.Common.Dto.History.Rest.TopologyResult _result = new MisaLio.Common.Dto.History.Rest.TopologyResult();

            // Unlike Data_impl, no ids are filtered before the query. The topology is fetched
            // whole and pruned afterwards.
            Authorization<Guid> auth = new Authorization<Guid>( User.Identity, Privilege.PERMISSIONS_HISTORY, GetConfiguration(), Context.Cache );
            switch (auth.Status)
            {
                case AuthorizationStatus.AuthorizationStatus_PermissionsError:
                    _result.Status = (int)StatusCodes.StatusCode_UserRoleError;
                    _result.ErrorDescription = "The service could not query the permissions of the user.";
                    return _result;
            }

            if (_lic.CheckClient(Context) != LicenseStatus.OK)
            {
                _result.Status = (int)StatusCodes.StatusCode_LicensingError;
                _result.ErrorDescription = "No license for the History Reader Service has been found on the server.";
                return _result;
            }

            try
            {
                // Fetches all area definitions; restriction to the user's areas happens below.
                _result.Status = (int)_multiplexor.GetDataPointTopology(out _result.AreaDefinitions, this);

            }
            catch (Exception e)
            {
                TraceUtil.Warning("An internal error occurred while getting the topology: {0}", e.ToString());
                _result.Status = (int)StatusCodes.StatusCode_InternalServerError;
                _result.ErrorDescription = String.Format("An internal error occurred while getting the topology: {0}", e.Message);
                return _result;
            }

 
            // Pruning runs only on success and for users without AllAccess, so AllAccess users
            // receive the full tree.
            if (_result.Status == (int)StatusCodes.StatusCode_Success && auth.Status != AuthorizationStatus.AuthorizationStatus_AllAccess)
            {
                if (null != _result.AreaDefinitions)
                {
                    int numRemoved = 0;
                    // PruneArea returns how many entries it removed from each item. The counts are
                    // summed only for the log line.
                    foreach (AreaDefinitionItem ai in _result.AreaDefinitions)
                    {
                        numRemoved += AreaFilter.PruneArea(ai, auth);
                    }
                    // Drops top-level items left with neither data points nor child areas. This
                    // assumes DataPoints and Areas are never null.
                    _result.AreaDefinitions.RemoveAll(a => a.DataPoints.Count == 0 && a.Areas.Count == 0);
                    if (numRemoved > 0)
                    {
                        TraceUtil.Info("Returning Topology with {0} devices removed for security reason.", numRemoved);
                    }
                }
            }
            
            return _result;
        }

        //converts a string specifying milliseconds since 1/1/1970 to UTC DateTime
        private DateTime convertMillisecondsStringToDateTime(String millisecondsString)
        {
            // The epoch is built without a DateTimeKind, so the result is Unspecified even though
            // it represents UTC. For example, "86400000" becomes 1970-01-02 00:00. Negative values
            // give dates before 1970.
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            double value;
            try
            {
                // Parsing as double accepts fractional milliseconds and uses the current culture.
                // A null or non-numeric string is caught and reported as a malformed timestamp.
                value = Double.Parse(millisecondsString);
            }
            catch (Exception)
            {
                throw new Exception(String.Format("Expected a UTC timestamp in milliseconds since 1/1/1970.  Received {0}.", millisecondsString));
            }
            try
            {
                // AddMilliseconds throws when the result falls outside DateTime's range. That
                // exception is replaced by a range message that includes the input.
                dt = dt.AddMilliseconds(value);
            }
            catch (Exception)
            {
                throw new Exception(String.Format("Milliseconds in timestamp is out of range.  Received {0}.", millisecondsString));
            }
            return dt;
        }

        private void writeJson(Object result, Type type)
        {
            try
            {
                String jsonString;
                using (MemoryStream stream1 = new MemoryStream())
                {
                    System.Runtime.Serialization.Json.DataContractJsonSerializer ser = new System.Runtime.Serialization.Json.DataContractJsonSerializer(type);
                    // DataContractJsonSerializer needs the concrete DTO type, which is why callers
                    // pass it in alongside the object.
                    ser.WriteObject(stream1, result);

                    // GetBuffer can return a buffer larger than the bytes written, so stream
                    // Length bounds the UTF-8 decode.
                    jsonString = Encoding.UTF8.GetString(stream1.GetBuffer(), 0, Convert.ToInt32(stream1.Length));
                }
                // The JSON goes directly to the ASP.NET response, bypassing WCF's message
                // formatting.
                HttpContext.Current.Response.ContentType = "application/json";
                HttpContext.Current.Response.Write(jsonString);
            }
            catch (Exception e)
            {
                // Serialization or write failures are only logged, and the response may be left
                // empty or partial.
                TraceUtil.Error("HttpContext.Write exception {0}.", e.Message);
            }
        }

    }
}
