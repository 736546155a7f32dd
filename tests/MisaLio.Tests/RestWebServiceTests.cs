/*
 * Runs ASP.NET web apps inside a separate AppDomain and checks the JSON their REST operations
 * write, plus the rows written to a local PostgreSQL database. InProcessWebApp copies an app's
 * Web.config, applies regex replacements, points a new domain at the copy and sets the hosting
 * data. Call then sends a serializable Request into that domain, where Run builds an HttpContext
 * over a StringWriter, runs the operation and leaves the output in domain data for Call to read.
 * Tests share a LiveDataServerFixture, whose Address takes the place of the live data server URL
 * in the config. Sql runs setup, checks and cleanup against the same database.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;
using System.Collections.Generic;
using System.Threading;
using MisaLio.Common.Dto.History;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Common.Dto.LiveData.Rest;
using Npgsql;
using Xunit;
using HistoryRest = MisaLio.Server.HistoryReaderRestWebService;
using LiveDataRest = MisaLio.Server.LiveDataRestWebService;
using M2MDemo = MisaLio.Server.M2MDemoWebService;

namespace MisaLio.Tests
{
    /// <summary>
    /// A web app run in process: an application domain on a copy of the app's Web.config (with the test's
    /// replacements: pattern, replacement, ...), one request context per operation as the ASP.NET host gives it, and what the operation writes
    /// to the response. Mono's WCF cannot host the REST services (see the README), so the tests call them so.
    /// </summary>
    sealed class InProcessWebApp : IDisposable
    {
        /// <summary>
        /// Five levels up from the test binaries is the folder that holds each app's folder, so the
        /// app name becomes a relative path under it.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));
        readonly AppDomain _domain;
        /// <summary>
        /// Guid format "N" gives 32 hex digits with no hyphens, so each instance gets its own
        /// temporary folder.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "misalio-web-" + Guid.NewGuid().ToString("N"));

        public InProcessWebApp(string app, params string[] replacements)
        {
            Directory.CreateDirectory(_folder);
            var config = File.ReadAllText(Path.Combine(Root, app, "Web.config"));
            // Replacements come in pairs: the pattern at i and the replacement at i + 1, applied
            // in order to the whole text. A replacement such as "$1" inserts the first captured
            // group.
            for (int i = 0; i < replacements.Length; i += 2)
                config = Regex.Replace(config, replacements[i], replacements[i + 1]);
            File.WriteAllText(Path.Combine(_folder, "Web.config"), config);
            // The new domain loads assemblies from the test binaries but reads its configuration
            // from the patched copy.
            _domain = AppDomain.CreateDomain(app, null, new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = Path.Combine(_folder, "Web.config")
            });
            // This domain data gives the ASP.NET runtime the app's physical path (the temporary
            // folder with a trailing slash), a virtual root of "/", its ids and its install
            // directory, as a host sets them.
            _domain.SetData(".appDomain", "*");
            _domain.SetData(".appPath", _folder + "/");
            _domain.SetData(".appVPath", "/");
            _domain.SetData(".appId", app);
            _domain.SetData(".domainId", app);
            _domain.SetData(".hostingVirtualPath", "/");
            // The install directory is the folder that holds the System.Web assembly.
            _domain.SetData(".hostingInstallDir", Path.GetDirectoryName(typeof(HttpRuntime).Assembly.Location));
            _domain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
        }

        /// <summary>
        /// DoCallBack with an instance method sends this object into the other domain, so it must
        /// be serializable. The Operation delegate crosses too, so whatever it captures must be
        /// serializable as well.
        /// </summary>
        [Serializable]
        sealed class Request
        {
            public string Page, User;
            public Action Operation;

            public void Run()
            {
                var output = new StringWriter();
                // SimpleWorkerRequest writes the response body to the StringWriter, which gives
                // the test the text as a client would see it.
                HttpContext.Current = new HttpContext(new SimpleWorkerRequest(Page, "", output));
                // A null user becomes an empty name, which is the not-signed-in case that Call
                // describes.
                HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(User ?? ""), new string[0]);
                Operation();
                // Flush pushes the buffered response into the writer. Without it the captured
                // output could be incomplete or empty.
                HttpContext.Current.Response.Flush();
                // DoCallBack returns nothing, so the text comes back through domain data under
                // "response".
                AppDomain.CurrentDomain.SetData("response", output.ToString());
            }
        }

        /// <summary>
        /// Runs the operation on a request for the page by the user (none: not signed in) and returns the response.
        /// </summary>
        public string Call(string page, string user, Action operation)
        {
            // DoCallBack runs synchronously in the target domain, so the response is set by the
            // time GetData reads it.
            _domain.DoCallBack(new Request { Page = page, User = user, Operation = operation }.Run);
            return (string)_domain.GetData("response");
        }

        public void Dispose()
        {
            // The domain is unloaded first because it was configured from the file in the folder
            // deleted next.
            AppDomain.Unload(_domain);
            Directory.Delete(_folder, true);
        }
    }

    /// <summary>
    /// The REST services (050 + 068, 073, 055), each operation run in process on its web app's Web.config.
    /// </summary>
    public class RestWebServiceTests : IClassFixture<LiveDataServerFixture>
    {
        const string Database = "Host=127.0.0.1;Port=5432;Username=misalio;Password=misalio;Database=misalio";
        readonly LiveDataServerFixture _server;

        public RestWebServiceTests(LiveDataServerFixture server)
        {
            _server = server;
        }

        // The Web.config's authorization group uncommented: the XML provider's shipped rights apply.
        const string WithRights = @"<!--(\s*<(sectionGroup|authorizationProviderConfig)[\s\S]*?)-->";
        const string Operator = "demooperator@nortatec.com";

        /// <summary>
        /// The default "^$" matches only empty text, so in a non-empty config it changes nothing
        /// and authorization stays commented out. The live data server URL is always replaced by
        /// the fixture's address.
        /// </summary>
        InProcessWebApp LiveDataApp(string rights = "^$")
        {
            return new InProcessWebApp("050_MisaLioServerLiveDataRestWebServ", "http://127.0.0.1:8701/LiveDataServer", _server.Address, rights, "$1");
        }

        [Fact]
        public void EachUserGetsOnlyWhatItsRightsAllow()
        {
            // Default.xml where the XML provider reads it, as the SOAP tests put it.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SoapWebServiceTests).TypeHandle);
            using (var app = LiveDataApp(WithRights))
            {
                // With the rights applied, the operator reads the demo tag but is denied the other
                // source. The denial comes back as JSON with a null Value, not as an exception.
                Assert.Contains(@"""Value"":1.5", app.Call("LiveData/Read", Operator, () => new LiveDataRest.Service().Read("OpcDemo", "regularDoubleTag", "tagIndex=01;")));
                Assert.Equal(@"{""ErrorDescription"":""Access for M2MDemo denied"",""Status"":6,""Value"":null}",
                    app.Call("LiveData/Read", Operator, () => new LiveDataRest.Service().Read("M2MDemo", "hostName", "hostId=x;")));
                // A caller with no user gets the "Invalid authorization" reply instead of the
                // value.
                Assert.Equal(@"{""ErrorDescription"":""Invalid authorization"",""Status"":6,""Value"":null}",
                    app.Call("LiveData/Read", null, () => new LiveDataRest.Service().Read("OpcDemo", "regularDoubleTag", "tagIndex=01;")));
                // The definitions list only the sources the user may see.
                var definitions = app.Call("LiveData/DataSourceDefinitions", Operator, () => new LiveDataRest.Service().GetDataSourceDefinitions());
                Assert.Contains(@"""Name"":""OpcDemo""", definitions);
                Assert.DoesNotContain(@"""Name"":""M2MDemo""", definitions);
            }
            // The history app takes only the rights replacement, so its own config is used
            // otherwise.
            using (var app = new InProcessWebApp("073_MisaLioServer", WithRights, "$1"))
            {
                // The operator reads the tank level (Tag 01) only.
                var topology = app.Call("Service.svc/Topology", Operator, () => new HistoryRest.Service().Topology());
                Assert.Contains(@"""Description"":""Tag 01""", topology);
                Assert.DoesNotContain("Tags 01 and 02 added", topology);
                // A user the rights provider cannot look up gets AccessDenied and null
                // AreaDefinitions.
                Assert.Equal(@"{""AreaDefinitions"":null,""ErrorDescription"":""The service could not query the permissions of the user."",""Status"":" + (int)HistoryReaderResponseStatus.AccessDenied + "}",
                    app.Call("Service.svc/Topology", "userwithnoaccess@nortatec.com", () => new HistoryRest.Service().Topology()));
                // The operator has no role for the data point that sums two tags, so a Data
                // request for it is refused.
                Assert.Equal(@"{""ErrorDescription"":""The user does not belong to any role."",""Observations"":null,""Status"":" + (int)HistoryReaderResponseStatus.AccessDenied + "}",
                    app.Call("Service.svc/Data", Operator, () => new HistoryRest.Service().Data("735ebe38-7133-4c42-8b70-44c154dd8e0d", "1009843200000", "1009843260000", "0", null)));
            }
        }

        [Fact]
        public void LiveDataReadAndWriteAnSqlItemAsJson()
        {
            using (var app = LiveDataApp())
            {
                // Without the rights section, anonymous calls succeed with Status 0.
                Assert.Equal(@"{""ErrorDescription"":null,""Status"":0,""Value"":1.5}",
                    app.Call("LiveData/Read", null, () => new LiveDataRest.Service().Read("OpcDemo", "regularDoubleTag", "tagIndex=01;")));
                // The write goes to a different tag index (04) than the read, and the following
                // read checks that the written value stuck.
                Assert.Equal(@"{""ErrorDescription"":null,""Status"":0}", app.Call("LiveData/Write", null, () => new LiveDataRest.Service().Write(
                    new LiveDataWriteParameters { DataSourceName = "OpcDemo", TemplateName = "regularDoubleTag", TemplateParameters = "tagIndex=04;", Value = 7.25 })));
                Assert.Contains(@"""Value"":7.25", app.Call("LiveData/Read", null, () => new LiveDataRest.Service().Read("OpcDemo", "regularDoubleTag", "tagIndex=04;")));
                // An unknown data source name is reported as CommunicationFailure, not as an
                // exception.
                Assert.Contains(@"""Status"":" + (int)LiveDataMuxResponseStatus.CommunicationFailure,
                    app.Call("LiveData/Read", null, () => new LiveDataRest.Service().Read("NoSuchSource", "regularDoubleTag", "tagIndex=01;")));
            }
        }

        [Fact]
        public void LiveDataSubscriptionPollsTheItemUntilEndSession()
        {
            using (var app = LiveDataApp())
            {
                string json = null;
                // This polls up to 40 times, sleeping 250 ms after each call (about 10 s), and
                // stops once the value appears. Every call sends the same batch, client and item
                // ids.
                for (int i = 0; i < 40 && (json == null || !json.Contains(@"""DoubleValue"":2.5")); i++, Thread.Sleep(250))
                    json = app.Call("LiveData/LiveData", null, () => new LiveDataRest.Service().GetLiveData(new LiveDataQueryParameters
                    {
                        BatchDefinitionId = new Guid("5a0c6a1e-0000-4000-8000-000000000001"), ClientId = new Guid("5a0c6a1e-0000-4000-8000-000000000002"), LifeSpan = 30,
                        RequestItems = new LiveDataRequestItemList { new LiveDataRequestItem { Id = new Guid("5a0c6a1e-0000-4000-8000-000000000003"),
                            DataSourceName = "OpcDemo", TemplateName = "regularDoubleTag", TemplateParameters = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("tagIndex", "02") } } }
                    }));
                Assert.Contains(@"""Id"":""5a0c6a1e-0000-4000-8000-000000000003"",""ItemStatus"":1", json);
                Assert.Contains(@"""DoubleValue"":2.5", json);
                // EndSession's result reaches the captured output only through Response.Write.
                // Known ids give "0".
                Assert.Equal("0", app.Call("LiveData/EndSession", null, () => HttpContext.Current.Response.Write(
                    new LiveDataRest.Service().EndSession("5a0c6a1e-0000-4000-8000-000000000001", "5a0c6a1e-0000-4000-8000-000000000002"))));
                // A batch id that is not a Guid is reported as CommunicationFailure.
                Assert.Equal(((int)LiveDataMuxResponseStatus.CommunicationFailure).ToString(), app.Call("LiveData/EndSession", null, () => HttpContext.Current.Response.Write(
                    new LiveDataRest.Service().EndSession("not a guid", "5a0c6a1e-0000-4000-8000-000000000002"))));
            }
        }

        [Fact]
        public void LiveDataDefinitionsListTheDataSourcesAndTemplates()
        {
            using (var app = LiveDataApp())
            {
                var json = app.Call("LiveData/DataSourceDefinitions", null, () => new LiveDataRest.Service().GetDataSourceDefinitions());
                // Only the start and end are checked, so the test holds even if more templates or
                // sources follow in between.
                Assert.StartsWith(@"{""DataSourceDefinitions"":[{""Name"":""OpcDemo"",""TemplateDefinitions"":[{""CanWrite"":true,""Name"":""regularDoubleTag""", json);
                Assert.EndsWith(@"""ErrorDescription"":null,""Status"":0}", json);
            }
        }

        [Fact]
        public void HistoryReaderTopologyReturnsTheAreaTree()
        {
            using (var app = new InProcessWebApp("073_MisaLioServer"))
            {
                // The expected text pins the whole tree: one root area holding one child area with
                // the two data points, and empty lists where there are none.
                Assert.Equal(@"{""AreaDefinitions"":[{""Areas"":[{""Areas"":[],""DataPoints"":[" +
                    @"{""Description"":""Tag 01"",""Id"":""153d96c4-60c4-4eaa-b37f-587108693bea""},{""Description"":""Tags 01 and 02 added"",""Id"":""735ebe38-7133-4c42-8b70-44c154dd8e0d""}]," +
                    @"""Id"":""0cf284ac-d743-4d61-8981-9f96034706d9"",""Name"":""Plant room""}],""DataPoints"":[],""Id"":""768653d0-00fb-40d0-9942-ab7c6d229b55"",""Name"":""Demo building""}]," +
                    @"""ErrorDescription"":null,""Status"":0}",
                    app.Call("Service.svc/Topology", null, () => new HistoryRest.Service().Topology()));
            }
        }

        [Fact]
        public void HistoryReaderDataReturnsTheObservationsAtTheRateAskedOrForMaxPoints()
        {
            // Rows as the recorder writes them, in 2002 (ms since 1970: 1009843200000) so that they meet no recorded row.
            var from = new DateTime(2002, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The table is created if missing, with the columns the service reads, so the test can
            // run on a fresh database.
            Sql("CREATE TABLE IF NOT EXISTS history_observations (ts bigint NOT NULL, value double precision, minvalue double precision, maxvalue double precision, lastvalue double precision, datapointid uuid NOT NULL, samplingrate integer NOT NULL)");
            // Leftover rows for this data point with ts below the bound are removed first, so only
            // the two inserted rows match.
            Sql("DELETE FROM history_observations WHERE datapointid = '735ebe38-7133-4c42-8b70-44c154dd8e0d' AND ts < @p0", from.AddYears(1).Ticks);
            // The rows are @p0 at from + 1 s with sampling rate 0 (raw), and @p1 at from with
            // sampling rate 10, which holds min 1.5, max 2.5 and last 2.5.
            Sql("INSERT INTO history_observations VALUES (@p0, 1.5, 1.5, 1.5, 1.5, '735ebe38-7133-4c42-8b70-44c154dd8e0d', 0), (@p1, 2.0, 1.5, 2.5, 2.5, '735ebe38-7133-4c42-8b70-44c154dd8e0d', 10)",
                from.AddSeconds(1).Ticks, from.Ticks);
            try
            {
                using (var app = new InProcessWebApp("073_MisaLioServer"))
                {
                    // Rate "0" returns only the raw row, stamped one second after the range start:
                    // 1009843200000 + 1000 = 1009843201000 ms.
                    Assert.Equal(@"{""ErrorDescription"":null,""Observations"":[{""DataPointId"":""735ebe38-7133-4c42-8b70-44c154dd8e0d"",""LastValue"":1.5,""MaxValue"":1.5,""MinValue"":1.5," +
                        @"""SamplingRate"":0,""Status"":1,""Timestamp"":""\/Date(1009843201000+0000)\/"",""Value"":1.5}],""Status"":0}",
                        app.Call("Service.svc/Data", null, () => new HistoryRest.Service().Data("735ebe38-7133-4c42-8b70-44c154dd8e0d", "1009843200000", "1009843260000", "0", null)));
                    // Six points a minute: the ten-second row.
                    Assert.Contains(@"""MaxValue"":2.5,""MinValue"":1.5,""SamplingRate"":10",
                        app.Call("Service.svc/Data", null, () => new HistoryRest.Service().Data("735ebe38-7133-4c42-8b70-44c154dd8e0d", "1009843200000", "1009843260000", null, "6")));
                    // A rate with no matching rows, 7, is rejected with OperationFailure and null
                    // Observations.
                    Assert.Equal(@"{""ErrorDescription"":""The sampling rate provided (7) is not valid."",""Observations"":null,""Status"":" + (int)HistoryReaderResponseStatus.OperationFailure + "}",
                        app.Call("Service.svc/Data", null, () => new HistoryRest.Service().Data("735ebe38-7133-4c42-8b70-44c154dd8e0d", "1009843200000", "1009843260000", "7", null)));
                }
            }
            finally
            {
                // The cleanup repeats the setup's delete, so rows are removed even when an
                // assertion fails.
                Sql("DELETE FROM history_observations WHERE datapointid = '735ebe38-7133-4c42-8b70-44c154dd8e0d' AND ts < @p0", from.AddYears(1).Ticks);
            }
        }

        [Fact]
        public void M2MDemoStoresPostedHostAndDriveInfoInPostgreSqlAndGetReturnsIt()
        {
            using (var app = new InProcessWebApp("055_MisaLioServerM2MDemoWebService"))
            {
                // The apostrophe in the host name checks that the value survives quoting on its
                // way into SQL.
                app.Call("HostInfoService/5a0c6a1e-0000-4000-8000-0000000000aa", null, () =>
                    new M2MDemo.HostInfoService().Update("5a0c6a1e-0000-4000-8000-0000000000aa", new M2MDemo.HostInfo { HostName = "o'host" }));
                app.Call("DriveInfoService/5a0c6a1e-0000-4000-8000-0000000000aa", null, () =>
                    new M2MDemo.DriveInfoService().Update("5a0c6a1e-0000-4000-8000-0000000000aa", new M2MDemo.DriveInfoCollection
                    {
                        new M2MDemo.DriveInfo { Letter = "C:", Type = "Fixed", Format = "NTFS", TotalSpace = 1000, AvailableSpace = 400, VolumeLabel = "System" },
                        new M2MDemo.DriveInfo { Letter = "D:", Type = "Removable", Format = "FAT", TotalSpace = 64, AvailableSpace = 32, VolumeLabel = null }
                    }));
                // Both reads run in one request, and their results are written to the response to
                // be compared. Index 1 is the second drive posted, D:.
                Assert.Equal("o'host D:", app.Call("HostInfoService/5a0c6a1e-0000-4000-8000-0000000000aa", null, () => HttpContext.Current.Response.Write(
                    new M2MDemo.HostInfoService().Get("5a0c6a1e-0000-4000-8000-0000000000aa").HostName + " " + new M2MDemo.DriveInfoService().Get("5a0c6a1e-0000-4000-8000-0000000000aa")[1].Letter)));
            }
            try
            {
                // The database is checked after the app domain is unloaded, so the rows must have
                // been stored, not only held in memory.
                Assert.Equal("o'host", Sql("SELECT host_name FROM host_info WHERE host_id = '5a0c6a1e-0000-4000-8000-0000000000aa'"));
                // Drives are numbered from 0 in the order they were posted, and string_agg joins
                // them in that order with ";".
                Assert.Equal("0 C: Fixed NTFS 1000 400 System;1 D: Removable FAT 64 32 ", Sql(
                    "SELECT string_agg(concat_ws(' ', drive_number, letter, type, format, total_space, available_space, volume_label), ';' ORDER BY drive_number) FROM drive_info WHERE host_id = '5a0c6a1e-0000-4000-8000-0000000000aa'"));
            }
            finally
            {
                // Both tables are cleaned in one command so that reruns start without this host.
                Sql("DELETE FROM host_info WHERE host_id = '5a0c6a1e-0000-4000-8000-0000000000aa'; DELETE FROM drive_info WHERE host_id = '5a0c6a1e-0000-4000-8000-0000000000aa'");
            }
        }

        /// <summary>
        /// Each value binds to a parameter named p0, p1, and so on, in argument order.
        /// ExecuteScalar returns the first column of the first row, or null when there is none, and
        /// the connection is closed when the method returns.
        /// </summary>
        static object Sql(string command, params object[] values)
        {
            using (var connection = new NpgsqlConnection(Database))
            {
                connection.Open();
                var sql = new NpgsqlCommand(command, connection);
                for (int i = 0; i < values.Length; i++)
                    sql.Parameters.AddWithValue("p" + i, values[i]);
                return sql.ExecuteScalar();
            }
        }
    }
}
