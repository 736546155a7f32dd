/*
 * Checks that the live data and alarm SOAP web services grant each user only the rights in the
 * shipped XML authorization rights file, and that live data admits one remote client at a time.
 * The static constructor puts the rights file where the provider reads it. Serve opens an in-test
 * WCF server on a free loopback port. Host then builds a temporary web app whose Web.config points
 * at that port, so Serve must run first. Each web method is called through WebMethodRunner in the
 * app's own ASP.NET domain, under a chosen user and client address.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using MisaLio.Common;
using MisaLio.Common.Dto.Alarm;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Server.WebSecurity;
using Xunit;

namespace MisaLio.Tests
{
    /// <summary>
    /// Calls a SOAP service's web methods inside an ASP.NET app domain whose folder holds the service's Web.config, as
    /// the given user from the given address.
    /// </summary>
    public class WebMethodRunner : MarshalByRefObject
    {
        /// <summary>
        /// Reports the given address instead of a real socket's, so the services see a chosen
        /// client address; page output goes to a StringWriter that nothing reads.
        /// </summary>
        class Request : SimpleWorkerRequest
        {
            readonly string _remoteAddress;
            public Request(string page, string remoteAddress) : base(page, "", new StringWriter()) { _remoteAddress = remoteAddress; }
            public override string GetRemoteAddress() { return _remoteAddress; }
        }

        /// <summary>
        /// Returns the method's result at index 0, then the argument array after the call;
        /// reflection writes out and ref values back into that array, so out parameters come back
        /// at index 1 onward.
        /// </summary>
        public object[] Call(string page, string service, string method, string remoteAddress, string user, params object[] args)
        {
            // Replaced on every call, so the user and address of one call never carry over to the
            // next; the principal has the "Forms" authentication type and no roles.
            HttpContext.Current = new HttpContext(new Request(page, remoteAddress)) { User = new GenericPrincipal(new GenericIdentity(user, "Forms"), new string[0]) };
            // Throws if the assembly-qualified name cannot be resolved from the app's bin folder.
            var type = Type.GetType(service, true);
            var result = type.GetMethod(method).Invoke(Activator.CreateInstance(type), args);
            // For example, GetDataSourceDefinitions called with one null argument returns {
            // status, bytes }, with the out bytes at index 1.
            return new[] { result }.Concat(args).ToArray();
        }
    }

    public class SoapWebServiceTests
    {
        /// <summary>
        /// Five levels up from the test output folder, where the service folders such as
        /// 053_MisaLioServer are looked up.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));
        const string Admin = "admin@nortatec.com", Operator = "demooperator@nortatec.com", NoAccess = "userwithnoaccess@nortatec.com";
        /// <summary>
        /// The assertions below show which of these the shipped rights give the operator: Plumbing
        /// and TankLevelHistory, but not Tanks or OtherHistory.
        /// </summary>
        static readonly Guid Plumbing = new Guid("24631771-9D67-42eb-8F25-482ADC991316"), Tanks = new Guid("2410463A-00DF-4fa6-B18C-64B6E9AB6FBA");
        static readonly Guid TankLevelHistory = new Guid("153d96c4-60c4-4eaa-b37f-587108693bea"), OtherHistory = new Guid("735ebe38-7133-4c42-8b70-44c154dd8e0d");

        // The shipped rights, where the XML authorization provider reads them (as the README puts them there).
        static SoapWebServiceTests()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MisaLio", "XmlAuthorizationProvider");
            Directory.CreateDirectory(folder);
            // Overwrites any copy left by an earlier run.
            File.Copy(Path.Combine(Root, "067_MisaLioServerWebSecurity", "Default.xml"), Path.Combine(folder, "Default.xml"), true);
        }

        // A service's shipped Web.config with its authorization group uncommented and its server endpoint at the given port's /Server.
        static string WebConfig(string folder, string serverPort)
        {
            var text = File.ReadAllText(Path.Combine(Root, folder, "Web.config"));
            // Strips the comment markers around a commented block that starts with a sectionGroup
            // or authorizationProviderConfig element and keeps its content; the lazy match stops
            // at the first "-->", so only that comment opens.
            text = Regex.Replace(text, @"<!--(\s*<(sectionGroup|authorizationProviderConfig)[\s\S]*?)-->", "$1");
            return Regex.Replace(text, @"127\.0\.0\.1:870\d/\w+", "127.0.0.1:" + serverPort + "/Server");
        }

        // The web app as a folder of its own: the adapted Web.config, and the service's bin/ with this runner and what it references.
        static WebMethodRunner Host(string folder, string serverPort, out string app)
        {
            // A fresh folder per call, named with 32 hex digits, so tests never share an app.
            app = Path.Combine(Path.GetTempPath(), "misalio-soap-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(app, "bin"));
            File.WriteAllText(Path.Combine(app, "Web.config"), WebConfig(folder, serverPort));
            // The service's own bin is copied second, so on a name clash its files replace the
            // test's.
            foreach (var bin in new[] { AppDomain.CurrentDomain.BaseDirectory, Path.Combine(Root, folder, "bin") })
                foreach (var file in Directory.GetFiles(bin, "*.dll").Concat(Directory.GetFiles(bin, "*.exe")))
                    File.Copy(file, Path.Combine(app, "bin", Path.GetFileName(file)), true);
            // Starts a new ASP.NET app domain rooted at the folder; WebMethodRunner is loaded from
            // its bin, which is why the test assemblies were copied there, and the caller gets a
            // proxy to it.
            return (WebMethodRunner)ApplicationHost.CreateApplicationHost(typeof(WebMethodRunner), "/", app);
        }

        /// <summary>
        /// The port is found by binding port 0 on loopback and reading what the system picked.
        /// ServiceHost(object) needs a single-instance service, hence the ServiceBehavior on each
        /// partition.
        /// </summary>
        static ServiceHost Serve(object server, Type contract, out string port)
        {
            port = StandIn.FreePort(System.Net.Sockets.SocketType.Stream).ToString();
            var host = new ServiceHost(server);
            host.AddServiceEndpoint(contract, new BasicHttpBinding(), "http://127.0.0.1:" + port + "/Server");
            host.Open();
            return host;
        }

        [Fact]
        public void AuthorizationGivesEachUserTheRightsOfTheXmlProvider()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, WebConfig("053_MisaLioServer", "8701"));
            // Reads the temp file as a mapped exe configuration, which is how Authorization gets
            // the rights section here.
            var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None);
            Func<string, Privilege, Authorization<string>> strings = (user, privilege) => new Authorization<string>(new GenericIdentity(user, "Forms"), privilege, config, null);
            Func<string, Privilege, Authorization<Guid>> guids = (user, privilege) => new Authorization<Guid>(new GenericIdentity(user, "Forms"), privilege, config, null);

            Assert.True(strings(Admin, Privilege.DataRead).IsAllowed("OpcDemo") && strings(Admin, Privilege.DataRead).IsAllowed("M2MDemo"));
            // The operator may write to only some data sources, so the status is SomeAllowed
            // rather than AllAllowed.
            var some = strings(Operator, Privilege.DataWrite);
            Assert.Equal(AuthorizationStatus.SomeAllowed, some.Status);
            Assert.True(some.IsAllowed("OpcDemo"));
            Assert.False(some.IsAllowed("M2MDemo"));
            Assert.True(guids(Operator, Privilege.AlarmAcknowledge).IsAllowed(Plumbing));
            Assert.False(guids(Operator, Privilege.AlarmAcknowledge).IsAllowed(Tanks));
            Assert.True(guids(Operator, Privilege.HistoricalRead).IsAllowed(TankLevelHistory));
            Assert.False(guids(Operator, Privilege.HistoricalRead).IsAllowed(OtherHistory));
            Assert.Equal(AuthorizationStatus.AllRestricted, strings(NoAccess, Privilege.DataRead).Status);
            // An empty user name gets no rights at all.
            Assert.Equal(AuthorizationStatus.AllRestricted, strings("", Privilege.DataRead).Status);

            // Without the authorization group every caller has every right.
            File.WriteAllText(path, File.ReadAllText(Path.Combine(Root, "053_MisaLioServer", "Web.config")));
            // Reopened because the earlier configuration object still holds the old file's
            // contents.
            config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None);
            // The shipped Web.config keeps the authorization group commented out, so even the
            // empty user is allowed everything.
            Assert.Equal(AuthorizationStatus.AllAllowed, strings("", Privilege.DataRead).Status);
            File.Delete(path);
        }

        // The live data server's operations that the service passes on, over a value store.
        [ServiceContract(Name = "ILiveDataServer", Namespace = "http://tempuri.org/")]
        public interface ILiveDataPartition
        {
            /// <summary>
            /// Name and namespace on the contract match the server contract the service calls, so
            /// its client reaches these methods.
            /// </summary>
            [OperationContract] byte[] Read(string dataSourceName, string templateName, string parameters);
            [OperationContract] byte[] Write(string dataSourceName, string templateName, string parameters, object value);
            [OperationContract] byte[] GetDataSourceDefinitions();
        }

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        public class LiveDataPartition : ILiveDataPartition
        {
            /// <summary>
            /// Keyed by data source, template and parameters concatenated; reading a key never
            /// written throws KeyNotFoundException, so the test writes before it reads.
            /// </summary>
            readonly Dictionary<string, object> _values = new Dictionary<string, object>();
            public byte[] Read(string dataSourceName, string templateName, string parameters) { return new SyncReadResponseItem { Value = new TypedValue(_values[dataSourceName + templateName + parameters]) }.Serialize(); }
            public byte[] Write(string dataSourceName, string templateName, string parameters, object value) { _values[dataSourceName + templateName + parameters] = value; return new SyncWriteResponseItem().Serialize(); }
            /// <summary>
            /// Always both sources; any narrowing seen by a user comes from the service.
            /// </summary>
            public byte[] GetDataSourceDefinitions() { return new DataSourceDefinitionList { new DataSourceDefinition { Name = "OpcDemo" }, new DataSourceDefinition { Name = "M2MDemo" } }.Serialize(); }
        }

        static object[] Live(WebMethodRunner app, string remoteAddress, string user, string method, params object[] args)
        {
            return app.Call("Service.asmx", "MisaLio.Server.LiveDataSoapWebService.Service, MisaLio.Server.LiveDataSoapWebService", method, remoteAddress, user, args);
        }

        static SyncReadResponseItem Read(WebMethodRunner app, string remoteAddress, string user, string dataSource)
        {
            var item = new SyncReadResponseItem();
            // Index 0 holds the bytes Read returned.
            item.Deserialize((byte[])Live(app, remoteAddress, user, "Read", dataSource, "regularDoubleTag", "tagIndex=01")[0]);
            return item;
        }

        static string[] DataSources(WebMethodRunner app, string user)
        {
            // The single null fills the method's out parameter; result[0] is the status and
            // result[1] the serialized list.
            var result = Live(app, "127.0.0.1", user, "GetDataSourceDefinitions", new object[] { null });
            // Any status other than OK yields null, which is what a user with no rights gets.
            if ((int)result[0] != (int)LiveDataMuxResponseStatus.OK)
                return null;
            var list = new DataSourceDefinitionList();
            list.Deserialize((byte[])result[1]);
            return list.Select(d => d.Name).ToArray();
        }

        [Fact]
        public void LiveDataServiceServesEachUserTheDataSourcesOfItsRightsAndAdmitsOneRemoteClient()
        {
            string port;
            using (var server = Serve(new LiveDataPartition(), typeof(ILiveDataPartition), out port))
            {
                string folder;
                var app = Host("053_MisaLioServer", port, out folder);
                Assert.Equal(new[] { "OpcDemo", "M2MDemo" }, DataSources(app, Admin));
                Assert.Equal(new[] { "OpcDemo" }, DataSources(app, Operator));
                Assert.Null(DataSources(app, NoAccess));

                var written = new SyncWriteResponseItem();
                // Written as the operator to OpcDemo, which its rights allow; a null error
                // description means success.
                written.Deserialize((byte[])Live(app, "127.0.0.1", Operator, "Write", "OpcDemo", "regularDoubleTag", "tagIndex=01", 7.5)[0]);
                Assert.Null(written.ErrorDescription);
                Assert.Equal(7.5, Read(app, "127.0.0.1", Operator, "OpcDemo").Value.ToObject());
                // The service refuses M2MDemo for the operator with this message instead of
                // passing the read on.
                Assert.Equal("Not authorized to access data source M2MDemo", Read(app, "127.0.0.1", Operator, "M2MDemo").ErrorDescription);

                // The licence gate: local callers pass; unlicensed, one remote client at a time.
                Assert.Equal(7.5, Read(app, "10.0.0.1", Admin, "OpcDemo").Value.ToObject());
                // The first remote address has already claimed the single slot, so a second
                // address is refused with the status name as its error; the check depends on this
                // order.
                Assert.Equal(LiveDataMuxResponseStatus.Unauthorized.ToString(), Read(app, "10.0.0.2", Admin, "OpcDemo").ErrorDescription);
                // A loopback caller still passes while the remote slot is taken.
                Assert.Equal(7.5, Read(app, "127.0.0.1", Admin, "OpcDemo").Value.ToObject());
                Directory.Delete(folder, true);
            }
        }

        // The alarm server's operations that the service passes on: the requested groups' definitions, and the acks it got.
        [ServiceContract(Name = "IAlarmServer", Namespace = "http://tempuri.org/")]
        public interface IAlarmPartition
        {
            [OperationContract] byte[] GetAlarmDefinitions(string alarmGroups);
            [OperationContract] int Ack(byte[] ackSignalBytes, string message, string ackedBy);
        }

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        public class AlarmPartition : IAlarmPartition
        {
            /// <summary>
            /// Collects every acknowledged signal across calls; the single instance lets the test
            /// inspect it after the service call.
            /// </summary>
            public readonly AckSignalList Acked = new AckSignalList();
            public byte[] GetAlarmDefinitions(string alarmGroups)
            {
                var groups = new SerializableGuidList();
                // The test sends the groups as two GUIDs joined by ";".
                groups.Deserialize(alarmGroups);
                var definitions = new GroupDefinitionItemList();
                // Echoes each requested group with an empty description, so any group missing from
                // the answer was filtered out by the service.
                definitions.AddRange(groups.Select(g => new GroupDefinitionItem { GroupId = g, Description = "" }));
                return definitions.Serialize();
            }
            public int Ack(byte[] ackSignalBytes, string message, string ackedBy)
            {
                var signals = new AckSignalList();
                signals.Deserialize(ackSignalBytes);
                Acked.AddRange(signals);
                // The count of signals received, after whatever filtering the service did.
                return signals.Count;
            }
        }

        static object[] Alarm(WebMethodRunner app, string user, string method, params object[] args)
        {
            return app.Call("AlarmService.asmx", "MisaLio.Server.AlarmSoapWebService.Service, MisaLio.Server.AlarmSoapWebService", method, "127.0.0.1", user, args);
        }

        [Fact]
        public void AlarmServiceServesAndAcknowledgesTheGroupsOfTheUsersRights()
        {
            string port;
            var server = new AlarmPartition();
            using (Serve(server, typeof(IAlarmPartition), out port))
            {
                string folder;
                var app = Host("031_MisaLioServerAlarmSoapWebService", port, out folder);
                string groups = Plumbing + ";" + Tanks;
                // The trailing null is the out parameter, which comes back at result[2] after the
                // groups string at result[1].
                var result = Alarm(app, Operator, "GetAlarmDefinitions", groups, null);
                Assert.Equal((int)AlarmMuxResponseStatus.Ok, result[0]);
                var definitions = new GroupDefinitionItemList();
                definitions.Deserialize((byte[])result[2]);
                // Of Plumbing and Tanks, only Plumbing falls within the operator's rights.
                Assert.Equal(Plumbing, Assert.Single(definitions).GroupId);
                Assert.Equal((int)AlarmMuxResponseStatus.NoPrivilege, Alarm(app, NoAccess, "GetAlarmDefinitions", groups, null)[0]);

                var acks = new AckSignalList { new AckSignal { GroupId = Plumbing }, new AckSignal { GroupId = Tanks } }.Serialize();
                // A user with no alarm rights is refused even though the list names two groups.
                Assert.Equal((int)AlarmMuxResponseStatus.NoPrivilege, Alarm(app, NoAccess, "Ack", acks, "", NoAccess)[0]);
                Assert.Equal((int)AlarmMuxResponseStatus.Ok, Alarm(app, Operator, "Ack", acks, "", Operator)[0]);
                // The operator's ack reached the server with only the Plumbing signal; the Tanks
                // signal was dropped.
                Assert.Equal(Plumbing, Assert.Single(server.Acked).GroupId);
                Directory.Delete(folder, true);
            }
        }
    }
}
