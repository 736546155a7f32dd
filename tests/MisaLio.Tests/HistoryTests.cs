/*
 * Drives the history reader's Multiplexor and the recorder's HistoryDispatcher directly, with
 * their shipped config files taken from the test output folder. The dispatcher's private fields
 * and methods are reached by reflection through Call, Field and Set, so the tests depend on those
 * member names. Recorder tests build a dispatcher with NewDispatcher, or with ConnectedDispatcher
 * for a database table of their own, and call its private steps in the order listed. They read
 * results back through the reader's GetUpdates on the same table name. Each database test uses a
 * uniquely named table and drops it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using MisaLio.Common;
using MisaLio.Common.Dto.History;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Common.History;
using MisaLio.Expression;
using MisaLio.Server;
using MisaLio.Server.History;
using MisaLio.Server.Licensing;
using MisaLio.Server.LiveData;
using Multiplexor = MisaLio.Server.History.Multiplexor;
using Xunit;

namespace MisaLio.Tests
{
    // The history library (042/043/046) as the reader services use it, with the shipped HistoryReader.config,
    // and the recorder (045) run through its dispatcher's own steps, with its shipped App.config.
    public class HistoryTests
    {
        /// <summary>
        /// Opens any given file as an exe configuration, so reader and recorder code can run
        /// against a config prepared by the test instead of the process's own.
        /// </summary>
        class Configurator : IConfigurator
        {
            readonly string file;
            public Configurator(string file) { this.file = file; }
            public Configuration GetConfiguration()
            {
                return ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None);
            }
        }

        /// <summary>
        /// Resolved against the test assembly's output folder, where the shipped reader config is
        /// expected.
        /// </summary>
        static readonly string ReaderConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HistoryReader.config");

        [Fact]
        public void TopologyIsTheAreaTreeOfTheHistoryPartitions()
        {
            // The topology comes back as serialized bytes, which are then read into an
            // AreaDefinitionItemList.
            Assert.Equal(HistoryReaderResponseStatus.Ok, new Multiplexor().GetDataPointTopology(out byte[] bytes, new Configurator(ReaderConfig)));
            var areas = new AreaDefinitionItemList();
            areas.Deserialize(bytes);

            // Assert.Single checks that there is exactly one root area and returns it.
            var building = Assert.Single(areas);
            Assert.Equal("Demo building", building.Name);
            Assert.Empty(building.DataPoints);
            var plantRoom = Assert.Single(building.Areas);
            Assert.Equal(new Guid("0cf284ac-d743-4d61-8981-9f96034706d9"), plantRoom.Id);
            // The point descriptions must arrive in this order.
            Assert.Equal(new[] { "Tag 01", "Tags 01 and 02 added" }, plantRoom.DataPoints.ConvertAll(p => p.Description).ToArray());
        }

        static readonly Guid Point1 = new Guid("153d96c4-60c4-4eaa-b37f-587108693bea"), Point2 = new Guid("735ebe38-7133-4c42-8b70-44c154dd8e0d");
        /// <summary>
        /// Only non-public instance members match these flags, so the helpers below never find
        /// public or static members.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        static object Call(object target, string method, params object[] args)
        {
            // The name must identify exactly one non-public instance method. Otherwise GetMethod
            // throws for an ambiguous match, or returns null and the Invoke call fails.
            return target.GetType().GetMethod(method, Private).Invoke(target, args);
        }

        static T Field<T>(object target, string name)
        {
            // T must fit the field's runtime value, or the cast throws InvalidCastException.
            return (T)target.GetType().GetField(name, Private).GetValue(target);
        }

        static void Set(object target, string name, object value)
        {
            target.GetType().GetField(name, Private).SetValue(target, value);
        }

        // A dispatcher as Start leaves it, unlicensed (the trial licence), without threads and live data.
        static HistoryDispatcher NewDispatcher()
        {
            var dispatcher = new HistoryDispatcher();
            Set(dispatcher, "liInfo", LicenseProvider.CreateTrialLicense());
            Set(dispatcher, "mux", new Dictionary<Guid, MuxItem>());
            Set(dispatcher, "variables", new Dictionary<Guid, IVariable>());
            Set(dispatcher, "observations", new List<DataObservation>());
            return dispatcher;
        }

        static LiveDataResponseItemList Response(Guid itemId, ItemStatusCode status, double value)
        {
            // Only the item id, status, timestamp and value are set; the data source name is left
            // unset.
            return new LiveDataResponseItemList { new LiveDataResponseItem { Id = itemId, ItemStatus = status, Timestamp = DateTime.UtcNow, Value = new TypedValue(value) } };
        }

        [Fact]
        public void RecorderTurnsExpressionsIntoObservationsForTheTrialsNinePointsAndKeepsUnchangedPointsOnReload()
        {
            var itemId = Guid.NewGuid();
            var ids = Enumerable.Range(0, 10).Select(i => Guid.NewGuid()).ToList();
            // The point file exists only long enough for LoadFromFile and is deleted right after
            // loading.
            var file = Path.GetTempFileName();
            // All ten points depend on the single data item Temp. Point 0 computes Temp * 2 + 1
            // and the others pass Temp through.
            File.WriteAllText(file, "<dataPointConfiguration xmlns=\"http://MisaLio/HistoryDataPoints.xsd\"><dataPoints>"
                + string.Concat(ids.Select((id, i) => "<dataPoint id=\"" + id + "\" expression=\"" + (i == 0 ? "Temp * 2 + 1" : "Temp") + "\" description=\"p" + i + "\" />"))
                + "</dataPoints><dataItems><dataItem id=\"" + itemId + "\" name=\"Temp\" type=\"Double\" dataSource=\"OpcDemo\" templateName=\"regularDoubleTag\" /></dataItems></dataPointConfiguration>");
            var points = DataPointConfiguration.LoadFromFile(file);
            File.Delete(file);

            var dispatcher = NewDispatcher();
            Call(dispatcher, "AddDataPointDefinitions", points);
            Call(dispatcher, "AddDataSourceDefinitions", points);
            Call(dispatcher, "CreateDataPointOutputDictionary", points);
            var mux = Field<Dictionary<Guid, MuxItem>>(dispatcher, "mux");
            // Ten points are defined but the mux holds nine, the count the trial licence set in
            // NewDispatcher allows according to the test name.
            Assert.Equal(9, mux.Count);

            var observations = new List<DataObservation>();
            // The quantifier works on the dispatcher's own dictionaries but appends to a separate
            // list, so observations can be counted here without touching the dispatcher's list.
            var quantifier = new LiveDataQuantifier(mux, Field<Dictionary<Guid, IVariable>>(dispatcher, "variables"), Field<Dictionary<string, IVariable>>(dispatcher, "expressions"), observations);
            quantifier.QuantifyResults(0, null, Response(itemId, ItemStatusCode.Good, 20));
            Assert.Equal(9, observations.Count);
            var first = observations.Single(o => o.DataPointId == ids[0]);
            // Temp 20 gives 20 * 2 + 1 = 41 for point 0, both as Value and as LastValue of its raw
            // observation.
            Assert.Equal(41, first.Value);
            Assert.Equal(41, first.LastValue);
            Assert.Equal(ObservationStatusCode.Ok, first.Status);
            Assert.Equal(SamplingRate.Raw, first.SamplingRate);

            // A run of faults records one fault observation per point.
            observations.Clear();
            // Two NotInitialized responses in a row still give nine observations, one per point,
            // not eighteen.
            quantifier.QuantifyResults(0, null, Response(itemId, ItemStatusCode.NotInitialized, 0));
            quantifier.QuantifyResults(0, null, Response(itemId, ItemStatusCode.NotInitialized, 0));
            Assert.Equal(9, observations.Count);
            Assert.All(observations, o => Assert.Equal(ObservationStatusCode.System, o.Status));

            // Reloading the same file keeps the points; a changed expression replaces its point.
            var kept = mux[ids[1]];
            var replaced = mux[ids[0]];
            points.DataPointDefinitions[0].Expression = "Temp * 3";
            // The second load goes through the same method with the same points, with only point
            // 0's expression changed.
            Call(dispatcher, "AddDataPointDefinitions", points);
            Assert.Equal(9, mux.Count);
            // Assert.Same compares references: an unchanged point keeps its MuxItem object, while
            // point 0 gets a new one for its changed expression.
            Assert.Same(kept, mux[ids[1]]);
            Assert.NotSame(replaced, mux[ids[0]]);
        }

        // The recorder's DbTarget from its shipped App.config, on a table of the test's own, with the connection open.
        static HistoryDispatcher ConnectedDispatcher(string table, params string[] replacements)
        {
            // The table name in the recorder's config is swapped for the test's own before any
            // other replacement is applied.
            var text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MisaLio.Server.HistoryRecorder.exe.config")).Replace("history_observations", table);
            // Replacements come as pairs of old and new text, so i steps by two.
            for (int i = 0; i < replacements.Length; i += 2)
                text = text.Replace(replacements[i], replacements[i + 1]);
            var file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            // The first section of the GroupOne section group is taken as the DbTarget section.
            var section = (IDbTargetConfigurationSection)new Configurator(file).GetConfiguration().GetSectionGroup("GroupOne").Sections[0];
            File.Delete(file);

            var dispatcher = NewDispatcher();
            // Single requires exactly one DbTarget whose Name equals ActiveDbTarget; none or
            // several throw.
            Set(dispatcher, "dt", section.DbTargets.Cast<IDbTargetConfigurationElement>().Single(t => t.Name == section.ActiveDbTarget));
            Set(dispatcher, "useAnsiQuotes", true);
            // Opens the connection and then creates the test table through the dispatcher's own
            // code.
            Call(dispatcher, "CreateDbConnection");
            Call(dispatcher, "CreateDbTables");
            return dispatcher;
        }

        static void Drop(HistoryDispatcher dispatcher, string table)
        {
            var command = Field<System.Data.Common.DbConnection>(dispatcher, "connection").CreateCommand();
            // IF EXISTS lets the drop run in finally even when the table was never created.
            command.CommandText = "DROP TABLE IF EXISTS " + table;
            command.ExecuteNonQuery();
            command.Connection.Close();
        }

        static DataObservationList Read(string table, DateTime from, DateTime to, SamplingRate rate)
        {
            var file = Path.GetTempFileName();
            // The reader's config is pointed at the same table as the writer's by the same name
            // replacement.
            File.WriteAllText(file, File.ReadAllText(ReaderConfig).Replace("history_observations", table));
            var ids = new MisaLio.Common.SerializableGuidList { Point1, Point2 };
            // Point1 and Point2 are requested on every read, and GetUpdates returns the serialized
            // observations in the out bytes.
            Assert.Equal(HistoryReaderResponseStatus.Ok, new Multiplexor().GetUpdates(ids.Serialize(), from, to, rate, out var bytes, new Configurator(file)));
            File.Delete(file);
            var observations = new DataObservationList();
            observations.Deserialize(bytes);
            return observations;
        }

        [Fact]
        public void DownsampledObservationsAreWrittenInBatchesAndReadBackRawAndTenSeconds()
        {
            // Format N has no dashes, so the table name is a plain identifier and is unique per
            // run.
            var table = "history_test_" + Guid.NewGuid().ToString("N");
            // Short batches: two observations' inserts do not fit, so each one is a batch of its own.
            var dispatcher = ConnectedDispatcher(table, "maxQueryLength=\"8000\"", "maxQueryLength=\"400\"");
            try
            {
                var start = new DateTime(2020, 1, 1, 0, 0, 0, 500);
                // Builds 25 raw observations one second apart, each with a value equal to i. The
                // test i % 5 == 4 sends i = 4, 9, 14, 19 and 24 to Point2 and the other 20 to
                // Point1.
                var raw = Enumerable.Range(0, 25).Select(i => new DataObservation { DataPointId = i % 5 == 4 ? Point2 : Point1, Status = ObservationStatusCode.Ok, SamplingRate = SamplingRate.Raw, Timestamp = start.AddSeconds(i), Value = i, MinValue = i, MaxValue = i, LastValue = i }).ToList();
                // A 26th raw observation with System status and no value, one second after the
                // last.
                raw.Add(new DataObservation { DataPointId = Point1, Status = ObservationStatusCode.System, SamplingRate = SamplingRate.Raw, Timestamp = start.AddSeconds(25) });
                // The returned list is what gets written: the raw observations plus the TenSeconds
                // observations downsampled from them.
                var written = new DownsamplerEngine().DownsampleObservations(raw, true);
                // A failed write leaves the connection closed: the writer reopens it for the next batches.
                Field<System.Data.Common.DbConnection>(dispatcher, "connection").Close();
                Call(dispatcher, "WriteObservations", new object[] { written.ToArray() });

                var rawRead = Read(table, start, start.AddMinutes(1), SamplingRate.Raw);
                // All 26 raw observations come back, and Point2's values read back as 4, 9, 14, 19
                // and 24 in that order.
                Assert.Equal(26, rawRead.Count);
                Assert.Equal(raw.Where(o => o.DataPointId == Point2).Select(o => o.Value), rawRead.Where(o => o.DataPointId == Point2).Select(o => o.Value));
                // The System status is stored and read back as UnknownOrBad.
                Assert.Equal(ObservationStatusCode.UnknownOrBad, rawRead.Single(o => o.Timestamp == start.AddSeconds(25)).Status);

                // Sorted by the id's string form and then by time, which is the order the reader's
                // result is expected to have.
                var tens = written.Where(o => o.SamplingRate == SamplingRate.TenSeconds).OrderBy(o => o.DataPointId.ToString()).ThenBy(o => o.Timestamp).ToList();
                var tensRead = Read(table, start, start.AddMinutes(1), SamplingRate.TenSeconds);
                Assert.NotEmpty(tens);
                Assert.Equal(tens.Select(o => o.Timestamp), tensRead.Select(o => o.Timestamp));
                // Values are compared to six decimals, so small differences in the stored doubles
                // do not fail the test.
                Assert.Equal(tens.Select(o => Math.Round(o.Value, 6)), tensRead.Select(o => Math.Round(o.Value, 6)));
            }
            finally
            {
                Drop(dispatcher, table);
            }
        }

        [Fact]
        public void MaintenanceRemovesOnlyObservationsOlderThanTheMaximumAge()
        {
            var table = "history_test_" + Guid.NewGuid().ToString("N");
            // maxObservationAge stays at its default, an hour.
            var dispatcher = ConnectedDispatcher(table, "queryDelimiter=", "maintenanceInterval=\"1\" queryDelimiter=");
            try
            {
                var now = DateTime.UtcNow;
                // Writes three observations: two hours old, fifty minutes old and current. Against
                // an hour's maximum age, only the first is too old.
                Call(dispatcher, "WriteObservations", new object[] { new[] { now.AddHours(-2), now.AddMinutes(-50), now }
                    .Select(t => new DataObservation { DataPointId = Point1, Status = ObservationStatusCode.Ok, SamplingRate = SamplingRate.Raw, Timestamp = t, Value = 1 }).ToArray() });

                // MaintenanceProc loops on its own thread until maintenanceExit is set. The sleep
                // leaves time for a pass at the short interval.
                var maintenance = new Thread(() => Call(dispatcher, "MaintenanceProc"));
                maintenance.Start();
                Thread.Sleep(1600);
                Field<EventWaitHandle>(dispatcher, "maintenanceExit").Set();
                // Join waits for the maintenance loop to end, so the read below sees the table
                // after the pass.
                maintenance.Join();

                // The read window reaches a day back, so the two-hour-old observation would show
                // up if it had not been removed.
                Assert.Equal(new[] { now.AddMinutes(-50), now }, Read(table, now.AddDays(-1), now.AddMinutes(1), SamplingRate.Raw).Select(o => o.Timestamp));
            }
            finally
            {
                Drop(dispatcher, table);
            }
        }

        [Fact]
        public void RecorderLicenceCheckFindsTheSignatureAndRefusesOneThatIsNotTheProducts()
        {
            var file = Path.GetTempFileName();
            // The licence XML is left unclosed so it can be closed with or without a Signature
            // element.
            var licence = "<LicenseInfo><ProductName>x</ProductName><HistoricalDataPoints>1000</HistoricalDataPoints>";
            File.WriteAllText(file, licence + "</LicenseInfo>");
            // Without a Signature element, loading throws with this message.
            Assert.Equal("License signature missing", Assert.Throws<CryptographicException>(() => LicenseProvider.LoadVerifiedLicense(file, LicenseProvider.PublicKeyXml)).Message);

            const string ds = "http://www.w3.org/2000/09/xmldsig#";
            // A complete enveloped signature whose digest and signature values are zero bytes of
            // SHA-1 and 2048-bit RSA length. It parses, but it does not verify against the
            // product's public key.
            File.WriteAllText(file, licence + "<Signature xmlns=\"" + ds + "\"><SignedInfo><CanonicalizationMethod Algorithm=\"http://www.w3.org/TR/2001/REC-xml-c14n-20010315\" />"
                + "<SignatureMethod Algorithm=\"" + ds + "rsa-sha1\" /><Reference URI=\"\"><Transforms><Transform Algorithm=\"" + ds + "enveloped-signature\" /></Transforms>"
                + "<DigestMethod Algorithm=\"" + ds + "sha1\" /><DigestValue>" + Convert.ToBase64String(new byte[20]) + "</DigestValue></Reference></SignedInfo>"
                + "<SignatureValue>" + Convert.ToBase64String(new byte[256]) + "</SignatureValue></Signature></LicenseInfo>");
            Assert.Equal("License signed XML check failed", Assert.Throws<CryptographicException>(() => LicenseProvider.LoadVerifiedLicense(file, LicenseProvider.PublicKeyXml)).Message);
            File.Delete(file);
        }
    }
}
