using System;
using System.ComponentModel;
using System.Configuration;
using System.Web;
using System.Web.Configuration;
using System.Web.Services;
using MisaLio.Common.Dto.History;
using MisaLio.Server.Diagnostics;
using MisaLio.Server.History;
using MisaLio.Server.Licensing;

namespace MisaLio.Server.HistoryReaderSoapWebService
{
    /// <summary>
    /// The history reader as the Silverlight trend control calls it (011's HistoryReaderSoapWebService proxy):
    /// the history multiplexer's GetUpdates, GetData and GetDataPointTopology, each status as an int
    /// (HistoryReaderResponseStatus) and the serialized observations or area tree as bytes.
    /// </summary>
    [WebService(Namespace = "http://MisaLio.net/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class Service : WebService, IConfigurator
    {
        private static Multiplexor _multiplexor = new Multiplexor();
        private static TraceUtilInitializer _traceInit = new TraceUtilInitializer("History Reader Soap Web Service");
        private static LicenseGate _license = new LicenseGate();

        public virtual Configuration GetConfiguration()
        {
            return WebConfigurationManager.OpenWebConfiguration(HttpRuntime.AppDomainAppVirtualPath);
        }

        /// <summary>
        /// Observations of the data points (ids joined by ';') at one sampling rate.
        /// </summary>
        [WebMethod]
        public int GetUpdates(string dataPointIdsString, DateTime fromUtc, DateTime toUtc, int samplingRate, out byte[] responseObservationBytes)
        {
            responseObservationBytes = null;
            if (_license.CheckAccess(Context) != LicenseGate.AccessStatus.Allowed)
                return (int)HistoryReaderResponseStatus.LicenseProblem;
            return (int)_multiplexor.GetUpdates(dataPointIdsString, fromUtc, toUtc, (SamplingRate)samplingRate, out responseObservationBytes, this);
        }

        /// <summary>
        /// Observations of the data points (ids joined by ';') at the rate that gives about maxPoints of them.
        /// </summary>
        [WebMethod]
        public int GetData(string dataPointIdsString, DateTime fromUtc, DateTime toUtc, short maxPoints, out byte[] responseObservationBytes)
        {
            responseObservationBytes = null;
            if (_license.CheckAccess(Context) != LicenseGate.AccessStatus.Allowed)
                return (int)HistoryReaderResponseStatus.LicenseProblem;
            return (int)_multiplexor.GetData(dataPointIdsString, fromUtc, toUtc, maxPoints, out responseObservationBytes, this);
        }

        /// <summary>
        /// The areas and data points of the history topology.
        /// </summary>
        [WebMethod]
        public int GetDataPointTopology(out byte[] definitionBytes)
        {
            definitionBytes = null;
            if (_license.CheckAccess(Context) != LicenseGate.AccessStatus.Allowed)
                return (int)HistoryReaderResponseStatus.LicenseProblem;
            return (int)_multiplexor.GetDataPointTopology(out definitionBytes, this);
        }
    }
}
