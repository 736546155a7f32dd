/*
 * Checks that the alarm multiplexer gathers events from the partitions listed in a topology file,
 * with two client endpoints added at run time and only one of them served. The test takes two free
 * loopback addresses, registers both endpoints in the process's client section, writes a temporary
 * configuration with one partition per alarm group, and passes a FileConfigurator for that file to
 * Multiplexor.GetUpdates. The first call over both groups reports a failure status but still
 * returns the live partition's single event. The second call passes back the checkpoint bytes from
 * the first, so the stub continues its id sequence.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using MisaLio.Common.Dto.Alarm;
using MisaLio.Server;
using MisaLio.Server.Alarm;
using Xunit;

namespace MisaLio.Tests
{
    public class AlarmMultiplexorTests
    {
        // The alarm server's GetUpdates as the multiplexer calls it; this one hands out one new event a call.
        [ServiceContract(Name = "IAlarmServer", Namespace = "http://tempuri.org/")]
        public interface IPartitionServer
        {
            /// <summary>
            /// lastEventId is passed by ref, so the value the stub increments goes back to the
            /// caller the way the real server's does.
            /// </summary>
            [OperationContract]
            byte[] GetUpdates(string alarmGroups, ref long lastEventId);
        }

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        public class PartitionServer : IPartitionServer
        {
            public byte[] GetUpdates(string alarmGroups, ref long lastEventId)
            {
                // The multiplexer's group string arrives with trailing semicolons, so "guid;"
                // becomes "guid". The pre-increment makes a caller that sends 0 get event id 1 and
                // see lastEventId 1 on return.
                var events = new AlarmEventList { new AlarmEvent { GroupId = new Guid(alarmGroups.TrimEnd(';')), EventType = AlarmEventType.Active,
                    AlarmEventId = ++lastEventId, Message = "", Timestamp = DateTime.UtcNow } };
                return events.Serialize();
            }
        }

        /// <summary>
        /// Lets the multiplexer read its topology from any file: Path must be set before
        /// GetConfiguration is called.
        /// </summary>
        class FileConfigurator : IConfigurator
        {
            public string Path;
            public System.Configuration.Configuration GetConfiguration()
            {
                return ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = Path }, ConfigurationUserLevel.None);
            }
        }

        /// <summary>
        /// Port 0 makes the OS choose a free port, which is read and then released. The second
        /// address is never listened on, so the multiplexer's calls to it fail to connect.
        /// </summary>
        static string FreeAddress()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port + "/AlarmServer";
        }

        [Fact]
        public void GetUpdatesCollectsFromTheLivePartitionWhenTheOtherIsDown()
        {
            // The two GUIDs are the alarm group ids. They also make the endpoint names unique, so
            // repeated runs in one process do not add duplicate names to the shared client
            // section.
            Guid up = Guid.NewGuid(), down = Guid.NewGuid();
            string upName = "alarmUp" + up.ToString("N"), downName = "alarmDown" + down.ToString("N"), upAddress = FreeAddress();
            // The section is changed in memory and never saved. Each partition names its endpoint
            // through primaryAlarmServer.
            var clients = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            foreach (var server in new[] { new[] { upName, upAddress }, new[] { downName, FreeAddress() } })
                clients.Endpoints.Add(new ChannelEndpointElement { Name = server[0], Address = new Uri(server[1]), Binding = "basicHttpBinding", Contract = "MisaLio.Server.Alarm.IAlarmServer" });
            // Placeholders: {0} is the partition and area name, {1} the endpoint name, {2} a fresh
            // area id and {3} the alarm group id.
            string partition = "<alarmPartition name=\"{0}\" primaryAlarmServer=\"{1}\"><areas><area id=\"{2}\" name=\"{0}\"><alarmGroups>"
                + "<alarmGroup alarmGroupId=\"{3}\" description=\"{0}\" /></alarmGroups></area></areas></alarmPartition>";
            var configurator = new FileConfigurator { Path = System.IO.Path.GetTempFileName() };
            File.WriteAllText(configurator.Path, "<configuration><configSections><section name=\"alarmTopologyServers\" type=\"MisaLio.Server.Alarm.TopologyConfigurationSection, MisaLio.Server.Alarm.Multiplexor\" /></configSections><alarmTopologyServers>"
                + string.Format(partition, "Up", upName, Guid.NewGuid(), up) + string.Format(partition, "Down", downName, Guid.NewGuid(), down) + "</alarmTopologyServers></configuration>");

            // Only the "up" address gets a host; the "down" partition stays unreachable.
            var host = new ServiceHost(new PartitionServer());
            host.AddServiceEndpoint(typeof(IPartitionServer), new BasicHttpBinding(), upAddress);
            host.Open();
            try
            {
                var mux = new Multiplexor();
                byte[] eventBytes, checkPoints = null;
                // checkPoints starts as null, meaning no earlier position. The down partition
                // makes the status FailedPregeneratedResponse, yet eventBytes still holds the up
                // partition's event.
                Assert.Equal(AlarmMuxResponseStatus.FailedPregeneratedResponse, mux.GetUpdates(up + ";" + down, out eventBytes, ref checkPoints, configurator));
                var events = new AlarmEventList();
                events.Deserialize(eventBytes);
                Assert.Equal(up, Assert.Single(events).GroupId);

                // The check point carries the partition's last event id into the next call; a partition with only a primary is Ok.
                Assert.Equal(AlarmMuxResponseStatus.Ok, mux.GetUpdates(up.ToString(), out eventBytes, ref checkPoints, configurator));
                // The list is reused, so Deserialize must replace its contents; if it appended,
                // the Single assert below would fail.
                events.Deserialize(eventBytes);
                // Id 2 shows the checkpoint carried lastEventId 1 to the stub, which incremented
                // it.
                Assert.Equal(2, Assert.Single(events).AlarmEventId);
                var checkPointList = new AlarmCheckPointList();
                checkPointList.Deserialize(checkPoints);
                Assert.Equal(2, checkPointList.FindByPartitionName("Up").PrimaryLastEventId);
            }
            finally
            {
                // Closing the host and deleting the file in finally frees the port and the temp
                // file even when an assert fails.
                host.Close();
                File.Delete(configurator.Path);
            }
        }
    }
}
