/*
 * Runs the live data server as a real mono-service process and tests it over WCF with a basic HTTP
 * binding, then through the Multiplexor in its own application domain. LiveDataServerFixture is
 * shared by the tests in LiveDataTests. It creates a PostgreSQL table with four tagged rows and
 * starts the server from a copied folder whose config names that table and a free port. On Dispose
 * it stops the process, deletes the folder and drops the table. The tests subscribe request items,
 * poll with PollFor until a value shows up, and change values either through the server's Write or
 * directly with SQL.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using MisaLio.Common;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Server;
using MisaLio.Server.DataSource;
using MisaLio.Server.LiveData;
using Npgsql;
using Xunit;

namespace MisaLio.Tests
{
    /// <summary>
    /// Runs the live data server (052) as its README start command does, from a copy of its folder whose
    /// config points at a free port and at a table of this run.
    /// </summary>
    public sealed class LiveDataServerFixture : IDisposable
    {
        /// <summary>
        /// The first eight hex digits of a new Guid keep the table and folder names short and
        /// distinct between runs.
        /// </summary>
        public readonly string Table = "live_data_test_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly string Folder;
        /// <summary>
        /// FreePort is called once per fixture, so the server and all clients of the run share this
        /// address.
        /// </summary>
        public readonly string Address = "http://127.0.0.1:" + LiveDataTests.FreePort() + "/LiveDataServer";
        private readonly Process _service;

        public LiveDataServerFixture()
        {
            // Sql fills {0} with the table name. The four rows hold tags 01 to 04 with values 1.5
            // to 4.5.
            Sql("CREATE TABLE {0} (tag varchar(16) PRIMARY KEY, value double precision); " +
                "INSERT INTO {0} VALUES ('01', 1.5), ('02', 2.5), ('03', 3.5), ('04', 4.5)");
            Folder = Path.Combine(Path.GetTempPath(), Table);
            // The replacement pairs move the server's default address to Address and its table
            // name to this run's table.
            _service = StartService("052_Server", "MisaLio.Server.LiveData.exe", Folder, Address,
                "http://127.0.0.1:8701/LiveDataServer", Address, "live_data_demo", Table);
        }

        /// <summary>
        /// Starts a service as the README does, from a copy of its build in the folder whose config has the
        /// replacements (pairs of old and new text), and waits until it listens at the address.
        /// </summary>
        public static Process StartService(string project, string exe, string folder, string address, params string[] replacements)
        {
            // Resolves to five levels above the test output folder, then into the project's own
            // Debug net48 build output.
            var bin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../..", project, "bin/Debug/net48");
            Directory.CreateDirectory(folder);
            // Only top-level files are copied; subfolders of the build output are not.
            foreach (var file in Directory.GetFiles(bin))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            var config = Path.Combine(folder, exe + ".config");
            var text = File.ReadAllText(config);
            for (var i = 0; i < replacements.Length; i += 2)
            {
                text = text.Replace(replacements[i], replacements[i + 1]);
            }
            File.WriteAllText(config, text);
            // --no-daemon keeps mono-service in the foreground so this Process tracks it, and the
            // lock file is placed in the working folder.
            var start = new ProcessStartInfo("mono-service", "--no-daemon -l:service.lock " + exe)
            {
                WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true
            };
            // MONO_IOMAP=all makes Mono resolve file paths case-insensitively and accept
            // backslashes.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            var service = Process.Start(start);
            // Output is redirected and drained by an empty handler, so the service never blocks on
            // a full pipe.
            service.OutputDataReceived += (sender, e) => { };
            service.BeginOutputReadLine();
            var uri = new Uri(address);
            // Tries up to 300 times, 100 ms apart, about 30 seconds in all. The process is
            // returned even if the port never opened.
            for (var i = 0; i < 300 && !Listening(uri.Port); i++)
            {
                Thread.Sleep(100);
            }
            return service;
        }

        private static bool Listening(int port)
        {
            try
            {
                // A successful connection means something listens on the port, and the client is
                // disposed right away.
                using (new TcpClient("127.0.0.1", port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public object Sql(string format)
        {
            using (var connection = new NpgsqlConnection("Host=127.0.0.1;Username=misalio;Password=misalio;Database=misalio"))
            using (var command = new NpgsqlCommand(string.Format(format, Table), connection))
            {
                connection.Open();
                // ExecuteScalar returns the first column of the first row, or null for statements
                // without rows, so one helper serves CREATE, UPDATE, DROP and SELECT.
                return command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            // Only a running service is killed. The wait limits shutdown to five seconds before
            // the copied folder is deleted.
            if (!_service.HasExited)
            {
                _service.Kill();
            }
            _service.WaitForExit(5000);
            Directory.Delete(Folder, true);
            Sql("DROP TABLE {0}");
        }
    }

    /// <summary>
    /// Runs the multiplexer in an application domain of its own, whose config holds the topology and the
    /// client endpoints that the test writes. The primary server's endpoint is missing, so it cannot be reached.
    /// </summary>
    public class MultiplexorRunner : MarshalByRefObject, IConfigurator
    {
        private readonly Multiplexor _multiplexor = new Multiplexor();
        /// <summary>
        /// Checkpoints returned by one GetLiveData call are passed back by ref into the next one,
        /// so the multiplexor's state carries across calls.
        /// </summary>
        private byte[] _checkPoints;

        public Configuration GetConfiguration()
        {
            // Reads the configuration file of the domain this runner lives in, which is the file
            // the test set in AppDomainSetup.
            return ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            }, ConfigurationUserLevel.None);
        }

        public int GetLiveData(Guid batchId, Guid clientId, byte[] requestItems, out byte[] responseItems)
        {
            return _multiplexor.GetLiveData(batchId, clientId, 30, requestItems, false, ref _checkPoints, out responseItems, this);
        }

        public int EndSession(Guid batchId, Guid clientId)
        {
            return _multiplexor.EndSession(batchId, clientId, this);
        }
    }

    public class LiveDataTests : IClassFixture<LiveDataServerFixture>
    {
        /// <summary>
        /// Only the secondary endpoint is defined, and {0} is filled with the fixture server's
        /// address.
        /// </summary>
        private const string MultiplexorConfig = @"<?xml version=""1.0""?>
<configuration>
  <configSections>
    <section name=""TopologyConfigurationSection"" type=""MisaLio.Server.LiveData.TopologyConfigurationSection, MisaLio.Server.LiveData.Multiplexor"" />
  </configSections>
  <TopologyConfigurationSection>
    <liveDataPartition name=""Default"" primaryLiveDataServer=""primary"" secondaryLiveDataServer=""secondary"">
      <dataSource name=""OpcDemo"" />
    </liveDataPartition>
  </TopologyConfigurationSection>
  <system.serviceModel>
    <client>
      <endpoint name=""secondary"" address=""{0}"" binding=""basicHttpBinding"" contract=""MisaLio.Server.LiveData.ILiveDataServer"" />
    </client>
  </system.serviceModel>
</configuration>";

        private readonly LiveDataServerFixture _server;

        public LiveDataTests(LiveDataServerFixture server)
        {
            _server = server;
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port, which is read back from
            // LocalEndpoint before the listener stops.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static LiveDataRequestItemList Items(params string[] tags)
        {
            var items = new LiveDataRequestItemList();
            // Builds one request item per tag, each with a new Id and the tag as its tagIndex
            // template parameter.
            items.AddRange(tags.Select(tag => new LiveDataRequestItem
            {
                Id = Guid.NewGuid(), DataSourceName = "OpcDemo", TemplateName = "regularDoubleTag",
                TemplateParameters = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("tagIndex", tag) }
            }));
            return items;
        }

        /// <summary>
        /// Polls until the item has the value, and returns the value it had last.
        /// </summary>
        private static double? PollFor(Func<byte[]> poll, Guid itemId, double expected)
        {
            double? last = null;
            // Polls up to 40 times, 250 ms apart, about ten seconds in all, and stops early once
            // the last value equals the expected one.
            for (var i = 0; i < 40 && last != expected; i++, Thread.Sleep(250))
            {
                var response = new LiveDataResponseItemList();
                response.Deserialize(poll());
                // Items without a value are skipped, and the last matching item in a response
                // wins.
                foreach (var item in response.Where(item => item.Id == itemId && item.Value != null))
                {
                    last = item.Value.DoubleValue;
                }
            }
            return last;
        }

        [Fact]
        public void ServerSubscribesPollsAndWritesSqlItems()
        {
            var server = new ChannelFactory<ILiveDataServer>(new BasicHttpBinding { SendTimeout = TimeSpan.FromSeconds(10) }, _server.Address).CreateChannel();
            Guid batchId = Guid.NewGuid(), clientId = Guid.NewGuid();
            long cookie = 0;
            byte status;
            // A first poll on a batch the server does not know yet reports BatchNotPresent.
            server.GetLiveData(out cookie, out status, batchId, clientId, 30, null, cookie, false);
            Assert.Equal((byte)LiveDataResponseStatus.BatchNotPresent, status);

            var items = Items("01", "02");
            server.GetLiveData(out cookie, out status, batchId, clientId, 30, items.Serialize(), cookie, false);
            Assert.Equal((byte)LiveDataResponseStatus.DataReturned, status);
            // The lambda captures cookie and status, so each poll sends the cookie returned by the
            // previous one.
            Func<byte[]> poll = () => server.GetLiveData(out cookie, out status, batchId, clientId, 30, null, cookie, false);
            Assert.Equal(1.5, PollFor(poll, items[0].Id, 1.5));

            var write = new SyncWriteResponseItem();
            // Writes 7 to the tag 01 item, using the same template parameters as the subscribed
            // item.
            write.Deserialize(server.Write("OpcDemo", "regularDoubleTag",
                new SerializablePairList(items[0].TemplateParameters).Serialize(), 7));
            Assert.Null(write.ErrorDescription);
            // The write reaches the table row, and the next polls then show 7.0 for the subscribed
            // item.
            Assert.Equal(7.0, _server.Sql("SELECT value FROM {0} WHERE tag = '01'"));
            Assert.Equal(7.0, PollFor(poll, items[0].Id, 7.0));

            // A change made directly in the table, outside the server, is picked up by polling as
            // well.
            _server.Sql("UPDATE {0} SET value = 8.5 WHERE tag = '02'");
            Assert.Equal(8.5, PollFor(poll, items[1].Id, 8.5));
        }

        [Fact]
        public void MultiplexorFallsBackToTheSecondaryAndResendsItemsTheServerLost()
        {
            // Written into the fixture's folder, so Dispose removes it along with the copied
            // service.
            var config = Path.Combine(_server.Folder, "multiplexor.config");
            File.WriteAllText(config, string.Format(MultiplexorConfig, _server.Address));
            var domain = AppDomain.CreateDomain("multiplexor", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                var multiplexor = (MultiplexorRunner)domain.CreateInstanceAndUnwrap(
                    typeof(MultiplexorRunner).Assembly.FullName, typeof(MultiplexorRunner).FullName);
                Guid batchId = Guid.NewGuid(), clientId = Guid.NewGuid();
                byte[] response;
                var items = Items("03", "04");
                // The primary has no endpoint, so success here comes through the secondary at the
                // fixture's address.
                Assert.Equal((int)LiveDataMuxResponseStatus.Success, multiplexor.GetLiveData(batchId, clientId, items.Serialize(), out response));
                Assert.Equal(4.5, PollFor(() => { multiplexor.GetLiveData(batchId, clientId, null, out response); return response; }, items[1].Id, 4.5));

                Assert.Equal((int)LiveDataMuxResponseStatus.Success, multiplexor.EndSession(batchId, clientId));
                Thread.Sleep(2500); // the server drops a batch without clients within a second
                // Once the server has dropped the batch, the multiplexor asks for the item
                // definitions again, and sending them restores the session.
                Assert.Equal((int)LiveDataMuxResponseStatus.ResendItemDefinitions, multiplexor.GetLiveData(batchId, clientId, null, out response));
                Assert.Equal((int)LiveDataMuxResponseStatus.Success, multiplexor.GetLiveData(batchId, clientId, items.Serialize(), out response));
                Assert.Equal(3.5, PollFor(() => { multiplexor.GetLiveData(batchId, clientId, null, out response); return response; }, items[0].Id, 3.5));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void MultiplexorAsksToResendItemsOfAnUnknownBatch()
        {
            byte[] checkPoints = null;
            byte[] response;
            // A fresh multiplexor with no checkpoints and a null configurator: an unknown batch
            // with no items gets ResendItemDefinitions and a null response.
            var status = new Multiplexor().GetLiveData(Guid.NewGuid(), Guid.NewGuid(), 5, null, false, ref checkPoints, out response, null);
            Assert.Equal((int)LiveDataMuxResponseStatus.ResendItemDefinitions, status);
            Assert.Null(response);
        }
    }
}
