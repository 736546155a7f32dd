using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using MisaLio.Common;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Server.LiveData;
using Xunit;

namespace MisaLio.Tests
{
    public class DataSourceServerTests
    {
        /// <summary>
        /// Serializes a single name=value pair, which is the form of template parameters that Read
        /// and Write take.
        /// </summary>
        static string Parameter(string name, string value)
        {
            var list = new SerializablePairList();
            list.Add(new KeyValuePair<string, string>(name, value));
            return list.Serialize();
        }

        // The live data server as the README starts it, with its shipped App.config on free ports, serves the
        // Modbus and BACnet sources that it loads from there.
        [Fact]
        public void LiveDataServerServesTheDeviceStandIns()
        {
            int wcfPort = StandIn.FreePort(SocketType.Stream), modbusPort = StandIn.FreePort(SocketType.Stream);
            int bacnetPort = StandIn.FreePort(SocketType.Dgram);
            string bin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "052_Server", "bin", "Debug", "net48");
            // A folder for this run, named after its WCF port.
            string dir = Path.Combine(Path.GetTempPath(), "drivers-" + wcfPort);
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(bin))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)), true);
            string config = Path.Combine(dir, "MisaLio.Server.LiveData.exe.config");
            // Plain text replacements of the shipped endpoint address and the two ipPort
            // attributes. A value that doesn't match the config's text exactly leaves that setting
            // unchanged.
            File.WriteAllText(config, File.ReadAllText(config).Replace("127.0.0.1:8701/", "127.0.0.1:" + wcfPort + "/")
                .Replace("ipPort=\"5020\"", "ipPort=\"" + modbusPort + "\"").Replace("ipPort=\"47810\"", "ipPort=\"" + bacnetPort + "\""));
            // --no-daemon keeps the service in the started process, so Kill below reaches it. The
            // lock file and the working directory are inside the copy.
            var server = Process.Start(new ProcessStartInfo("mono-service", "--no-daemon -l:" + dir + "/lock -d:" + dir + " MisaLio.Server.LiveData.exe")
                { UseShellExecute = false });
            using (new StandIn("ModbusDevice", modbusPort))
            using (new StandIn("BacnetDevice", bacnetPort, StandIn.FreePort(SocketType.Dgram), StandIn.FreePort(SocketType.Dgram)))
            try
            {
                var live = new ChannelFactory<ILiveDataServer>(new BasicHttpBinding(), new EndpointAddress("http://127.0.0.1:" + wcfPort + "/LiveDataServer")).CreateChannel();
                var read = new SyncReadResponseItem();
                // Up to 60 tries 500 ms apart, about 30 s, until a read returns a value. Only
                // CommunicationException is swallowed; any other exception ends the test.
                for (int i = 0; i < 60 && read.Value == null; i++)
                {
                    Thread.Sleep(500);
                    try
                    {
                        read.Deserialize(live.Read("BacnetIpDemo02", "analogInput", Parameter("tagIndex", "7")));
                    }
                    catch (CommunicationException)
                    {
                        // not listening yet
                    }
                }
                Assert.Equal(10.5, read.Value.DoubleValue);
                var written = new SyncWriteResponseItem();
                written.Deserialize(live.Write("BacnetIpDemo01", "analogOutput", Parameter("tagIndex", "3"), 42.5));
                Assert.Null(written.ErrorDescription);
                read.Deserialize(live.Read("BacnetIpDemo01", "analogOutput", Parameter("tagIndex", "3")));
                Assert.Equal(42.5, read.Value.DoubleValue);
                // The value is sent as a short; the later poll expects it back as Int32 -321.
                written.Deserialize(live.Write("ModbusDemo", "holdingRegister", Parameter("address", "10"), (short)-321));
                Assert.Null(written.ErrorDescription);

                var items = new LiveDataRequestItemList();
                items.Add(new LiveDataRequestItem { Id = Guid.NewGuid(), DataSourceName = "ModbusDemo", TemplateName = "holdingRegister",
                    TemplateParameters = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("address", "10") } });
                items.Add(new LiveDataRequestItem { Id = Guid.NewGuid(), DataSourceName = "BacnetIpDemo01", TemplateName = "analogOutput",
                    TemplateParameters = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("tagIndex", "3") } });
                var values = new Dictionary<Guid, TypedValue>();
                Guid batch = Guid.NewGuid(), client = Guid.NewGuid();
                long cookie = 0;
                byte status;
                // The items are sent only with the first call, and each later call passes back the
                // cookie of the previous answer. There are up to 20 polls 500 ms apart, until both
                // items have a non-null value; the last value for each id is kept.
                for (int i = 0; i < 20 && values.Count < 2; i++)
                {
                    byte[] changes = live.GetLiveData(out cookie, out status, batch, client, 5, i == 0 ? items.Serialize() : null, cookie, true);
                    var list = new LiveDataResponseItemList();
                    if (changes != null)
                        list.Deserialize(changes);
                    foreach (LiveDataResponseItem change in list)
                        if (change.Value != null)
                            values[change.Id] = change.Value;
                    Thread.Sleep(500);
                }
                Assert.Equal(-321, values[items[0].Id].Int32Value);
                Assert.Equal(42.5, values[items[1].Id].DoubleValue);
            }
            finally
            {
                server.Kill();
                server.WaitForExit();
                Directory.Delete(dir, true);
            }
        }
    }
}
