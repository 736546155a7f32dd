using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using MisaLio.Client.Data.HistoryReaderSoapWebService;
using MisaLio.Common;
using MisaLio.Common.Dto.History;
using MisaLio.Common.Dto.LiveData;
using Live = MisaLio.Client.Data.LiveDataSoapWebService;
using Npgsql;
using Xunit;

namespace MisaLio.Tests
{
    // 011's proxies, built for net48, against the SOAP services served as the README starts them.
    public class ClientDataTests : IClassFixture<ClientDataTests.LiveDataSoapService>
    {
        /// <summary>
        /// The repository root, five folders up from the test binaries. Web app folders and the
        /// start script are resolved against it.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));
        const string Database = "Host=127.0.0.1;Port=5432;Username=misalio;Password=misalio;Database=misalio";
        /// <summary>
        /// Must be the first data point of the first area in the topology that the history reader
        /// serves; the rows below are written for this id.
        /// </summary>
        static readonly Guid Tag01 = new Guid("153d96c4-60c4-4eaa-b37f-587108693bea");

        /// <summary>
        /// A web app folder served by the IIS stand-in (stubs/iis/start) on a free port, in a process group of its own.
        /// With replacements (pairs of old and new text), a copy of the folder whose Web.config has them is served.
        /// </summary>
        internal sealed class WebApp : IDisposable
        {
            readonly Process _process;
            readonly string _copy;
            public readonly string Url;

            public WebApp(string folder, string page, params string[] replacements)
            {
                // The folder is copied only when there are replacements. Without them the app is
                // served from the repository folder itself, and Dispose deletes nothing.
                if (replacements.Length > 0)
                {
                    _copy = Path.Combine(Path.GetTempPath(), "misalio-app-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(Path.Combine(_copy, "bin"));
                    // Copies only the folder's top-level files and the files in bin. Each target
                    // path is made by swapping the source folder prefix for the copy's folder.
                    foreach (var file in Directory.GetFiles(Path.Combine(Root, folder)).Concat(Directory.GetFiles(Path.Combine(Root, folder, "bin"))))
                        File.Copy(file, file.Replace(Path.Combine(Root, folder), _copy));
                    var config = Path.Combine(_copy, "Web.config");
                    // Replacements are read in pairs, old text then new, so their count must be
                    // even. Each pair rewrites the whole Web.config once, in the order given.
                    for (int i = 0; i < replacements.Length; i += 2)
                        File.WriteAllText(config, File.ReadAllText(config).Replace(replacements[i], replacements[i + 1]));
                    folder = _copy;
                }
                int port;
                // Ports above 55000 are rejected so that port + 10000 stays within 65535. For
                // example, 54000 also needs 64000 to be free, or another port is drawn.
                do port = StandIn.FreePort(SocketType.Stream); while (port > 55000 || !IsFree(port + 10000)); // the script listens on port + 10000 too
                Url = "http://127.0.0.1:" + port + "/" + page;
                // setsid puts the script in a new process group whose id equals this process's id.
                // That lets Dispose signal the script and everything it started at once.
                _process = Process.Start(new ProcessStartInfo("setsid", "bash stubs/iis/start " + folder + " " + port) { WorkingDirectory = Root, UseShellExecute = false });
                // Polls the WSDL every 500 ms for up to 90 s. A WebException before the deadline
                // is retried. After the deadline the filter no longer matches, so the last catch
                // disposes the process and rethrows, as it does at once for any other error.
                for (var until = DateTime.UtcNow.AddSeconds(90); ; Thread.Sleep(500))
                {
                    try { using (new WebClient().OpenRead(Url + "?wsdl")) return; }
                    catch (WebException) when (DateTime.UtcNow < until) { }
                    catch { Dispose(); throw; }
                }
            }

            /// <summary>
            /// Tells whether a TCP port on loopback can be bound right now, by starting and
            /// stopping a listener on it.
            /// </summary>
            static bool IsFree(int port)
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                try { listener.Start(); listener.Stop(); return true; }
                catch (SocketException) { return false; }
            }

            public void Dispose()
            {
                // The negative id after -- makes kill send TERM to the whole process group.
                // Waiting for kill and then for the script makes sure the script has exited before
                // the copy is deleted.
                Process.Start("kill", "-TERM -- -" + _process.Id).WaitForExit();
                _process.WaitForExit();
                if (_copy != null)
                    Directory.Delete(_copy, true);
            }
        }

        /// <summary>
        /// The live data SOAP service (053) served by the IIS stand-in, its live data server endpoint at a running live data server.
        /// </summary>
        public sealed class LiveDataSoapService : IDisposable
        {
            /// <summary>
            /// Created before App, because App's Web.config is given this server's Address.
            /// </summary>
            public readonly LiveDataServerFixture Server = new LiveDataServerFixture();
            internal readonly WebApp App;

            public LiveDataSoapService()
            {
                // Rewrites the fixed live data server endpoint in the web app's Web.config to the
                // fixture server's address. If the app fails to start, the server is disposed
                // here, because a constructor that throws leaves no fixture instance to dispose.
                try { App = new WebApp("053_MisaLioServer", "Service.asmx", "http://127.0.0.1:8701/LiveDataServer", Server.Address); }
                catch { Server.Dispose(); throw; }
            }

            public void Dispose()
            {
                // The app is stopped first, so it does not outlive the server it points at.
                App.Dispose();
                Server.Dispose();
            }
        }

        readonly LiveDataSoapService _live;

        public ClientDataTests(LiveDataSoapService live)
        {
            _live = live;
        }

        /// <summary>
        /// The handler is attached before the call starts, so a fast completion can't be missed.
        /// Call waits up to 60 s and asserts that there is no error. Each call adds another handler
        /// to the same proxy event and none is removed, so earlier handlers also fire on later
        /// completions; TrySetResult makes that harmless on their already completed tasks.
        /// </summary>
        internal static T Call<T>(Action<EventHandler<T>> subscribe, Action call) where T : System.ComponentModel.AsyncCompletedEventArgs
        {
            var done = new TaskCompletionSource<T>();
            subscribe((sender, e) => done.TrySetResult(e));
            call();
            Assert.True(done.Task.Wait(60000));
            Assert.Null(done.Task.Result.Error);
            return done.Task.Result;
        }

        static void Sql(string command, params object[] values)
        {
            using (var connection = new NpgsqlConnection(Database))
            {
                connection.Open();
                var sql = new NpgsqlCommand(command, connection);
                for (int i = 0; i < values.Length; i++)
                    sql.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                sql.ExecuteNonQuery();
            }
        }

        [Fact]
        public void TrendProxyReadsTopologyAndRecordedObservationsFromTheHistoryReaderSoapService()
        {
            // Rows as the recorder writes them (ticks, value, min, max, last; no value when not good), in 2100 so
            // that they meet no recorded row and no maintenance.
            var from = new DateTime(2100, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Creates the table only if it is missing, so the test also runs on an empty database.
            Sql("CREATE TABLE IF NOT EXISTS history_observations (ts bigint NOT NULL, value double precision, minvalue double precision, maxvalue double precision, lastvalue double precision, datapointid uuid NOT NULL, samplingrate integer NOT NULL)");
            // Clears Tag01's rows from ten seconds before the range onward, so rows left by an
            // earlier run can't change the results.
            Sql("DELETE FROM history_observations WHERE datapointid = @p0 AND ts >= @p1", Tag01, from.AddSeconds(-10).Ticks);
            const string insert = "INSERT INTO history_observations VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)";
            // Rate 0 rows are raw: one a second before the range and three inside it, the last
            // with all values NULL. Rate 10 rows are ten-second rows: one ten seconds before the
            // range, and one at its start with average 2.0, min 1.5, max 2.5 and last 2.5.
            Sql(insert, from.AddSeconds(-1).Ticks, 0.5, 0.5, 0.5, 0.5, Tag01, 0);
            Sql(insert, from.AddSeconds(1).Ticks, 1.5, 1.5, 1.5, 1.5, Tag01, 0);
            Sql(insert, from.AddSeconds(2).Ticks, 2.5, 2.5, 2.5, 2.5, Tag01, 0);
            Sql(insert, from.AddSeconds(3).Ticks, null, null, null, null, Tag01, 0);
            Sql(insert, from.AddSeconds(-10).Ticks, 0.5, 0.5, 0.5, 0.5, Tag01, 10);
            Sql(insert, from.Ticks, 2.0, 1.5, 2.5, 2.5, Tag01, 10);

            using (var app = new WebApp("074_MisaLioServerHistoryReaderSoapWebService", "Service.asmx"))
            {
                var client = new ServiceSoapClient(new BasicHttpBinding(), new EndpointAddress(app.Url));

                // The topology comes back as serialized area definitions, which the proxy leaves
                // as bytes.
                var topology = Call<GetDataPointTopologyCompletedEventArgs>(h => client.GetDataPointTopologyCompleted += h, () => client.GetDataPointTopologyAsync());
                Assert.Equal((int)HistoryReaderResponseStatus.Ok, topology.Result);
                var areas = new AreaDefinitionItemList();
                areas.Deserialize(topology.definitionBytes);
                Assert.Equal(Tag01, areas[0].Areas[0].DataPoints[0].Id);

                // The trend control joins the ids by ';'; the last observation before the range comes first.
                var updates = Call<GetUpdatesCompletedEventArgs>(h => client.GetUpdatesCompleted += h,
                    () => client.GetUpdatesAsync(Tag01 + ";", from, from.AddMinutes(1), (int)SamplingRate.Raw));
                Assert.Equal((int)HistoryReaderResponseStatus.Ok, updates.Result);
                var raw = new DataObservationList();
                raw.Deserialize(updates.responseObservationBytes);
                // The row from one second before the range comes first with 0.5. The NULL row
                // reads back as value 0 with Bad status.
                Assert.Equal(new[] { 0.5, 1.5, 2.5, 0 }, raw.Select(o => o.Value).ToArray());
                Assert.Equal(new[] { ObservationStatusCode.Good, ObservationStatusCode.Good, ObservationStatusCode.Good, ObservationStatusCode.Bad }, raw.Select(o => o.Status).ToArray());

                // Six points a minute: the ten-second rows.
                var data = Call<GetDataCompletedEventArgs>(h => client.GetDataCompleted += h,
                    () => client.GetDataAsync(Tag01 + ";", from, from.AddMinutes(1), 6));
                var tenSeconds = new DataObservationList();
                tenSeconds.Deserialize(data.responseObservationBytes);
                Assert.Equal(2, tenSeconds.Count);
                var row = tenSeconds[1];
                Assert.Equal(SamplingRate.TenSec, row.SamplingRate);
                Assert.Equal(new[] { 2.0, 1.5, 2.5, 2.5 }, new[] { row.Value, row.MinValue, row.MaxValue, row.LastValue });
                Assert.Equal(from, row.Timestamp);
            }
            // Removes the same rows again. This line doesn't run if an assert above fails, and the
            // delete at the start covers that case.
            Sql("DELETE FROM history_observations WHERE datapointid = @p0 AND ts >= @p1", Tag01, from.AddSeconds(-10).Ticks);
        }

        // Polls as LiveDataManager and 017's page do (the items with the first request, then the checkpoints of each answer)
        // until the item has the value.
        static void PollUntil(double expected, Guid itemId, byte[] items, Func<byte[], byte[], Tuple<int, byte[], byte[]>> getLiveData)
        {
            // The items are sent only with the first request, when there are no checkpoints yet.
            // Later requests send null items and the checkpoints of the previous answer. There are
            // up to 40 polls 250 ms apart, about 10 s, stopping once a Good answer for itemId
            // gives the expected value. If an answer repeats the item, the last Good value wins.
            byte[] checkPoints = null;
            double? value = null;
            for (int i = 0; i < 40 && value != expected; i++, Thread.Sleep(250))
            {
                var poll = getLiveData(checkPoints == null ? items : null, checkPoints);
                Assert.Equal((int)LiveDataMuxResponseStatus.Success, poll.Item1);
                checkPoints = poll.Item3;
                var response = new LiveDataResponseItemList();
                response.Deserialize(poll.Item2);
                foreach (var item in response.Where(item => item.Id == itemId && item.IsGood))
                    value = item.Value.ToDouble();
            }
            Assert.Equal(expected, value);
        }

        static byte[] Items(Guid itemId, string tagIndex)
        {
            // Serializes one request item for the OpcDemo source's regularDoubleTag template,
            // choosing the tag by tagIndex.
            return new LiveDataRequestItemList { new LiveDataRequestItem { Id = itemId, DataSourceName = "OpcDemo", TemplateName = "regularDoubleTag",
                TemplateParameters = new SerializablePairList { new System.Collections.Generic.KeyValuePair<string, string>("tagIndex", tagIndex) } } }.Serialize();
        }

        [Fact]
        public void DataManagerProxySubscribesPollsWritesAndReadsBackThroughTheLiveDataSoapService()
        {
            // Talks to the fixture's web app, which forwards to the fixture's live data server.
            var client = new Live.ServiceSoapClient(new BasicHttpBinding(), new EndpointAddress(_live.App.Url));

            var definitions = Call<Live.GetDataSourceDefinitionsCompletedEventArgs>(h => client.GetDataSourceDefinitionsCompleted += h, () => client.GetDataSourceDefinitionsAsync());
            Assert.Equal((int)LiveDataMuxResponseStatus.Success, definitions.Result);
            var sources = new DataSourceDefinitionList();
            sources.Deserialize(definitions.dataSourceDefinitionBytes);
            Assert.Contains(sources, source => source.Name == "OpcDemo");

            Guid batchId = Guid.NewGuid(), clientId = Guid.NewGuid(), itemId = Guid.NewGuid();
            // batchId and clientId name the session that the polls run in; EndSession closes it at
            // the end.
            PollUntil(1.5, itemId, Items(itemId, "01"), (items, checkPoints) =>
            {
                var poll = Call<Live.GetLiveDataCompletedEventArgs>(h => client.GetLiveDataCompleted += h, () => client.GetLiveDataAsync(batchId, clientId, 60, items, false, checkPoints));
                return Tuple.Create(poll.Result, poll.responseItemBytes, poll.checkPointsBytes);
            });

            // A data item's write, then the read that LiveDataManager sends after it.
            var written = Call<Live.WriteCompletedEventArgs>(h => client.WriteCompleted += h, () => client.WriteAsync("OpcDemo", "regularDoubleTag", "tagIndex=02", 7.5));
            var write = new SyncWriteResponseItem();
            write.Deserialize(written.Result);
            Assert.Null(write.ErrorDescription);
            var readBack = Call<Live.ReadCompletedEventArgs>(h => client.ReadCompleted += h, () => client.ReadAsync("OpcDemo", "regularDoubleTag", "tagIndex=02"));
            var read = new SyncReadResponseItem();
            read.Deserialize(readBack.Result);
            Assert.Equal(7.5, read.Value.ToDouble());
            // The written 7.5 must also be in the live data server's own database, not just in the
            // read answer.
            Assert.Equal(7.5, _live.Server.Sql("SELECT value FROM {0} WHERE tag = '02'"));

            Assert.Equal((int)LiveDataMuxResponseStatus.Success, Call<Live.EndSessionCompletedEventArgs>(h => client.EndSessionCompleted += h, () => client.EndSessionAsync(batchId, clientId)).Result);
        }
    }
}
