/*
 * Creates the OPC live data source by name with a random ProgId that names no server. It then
 * checks that, offline, a subscription is kept but reported Bad, reads and writes fail, and Close
 * runs even if an assertion fails.
 */
using System;
using System.Collections.Concurrent;
using MisaLio.Common;
using MisaLio.Server.DataSource;
using MisaLio.Server.DataSource.Opc;
using Xunit;

namespace MisaLio.Tests
{
    public class OpcTests
    {
        // OPC DA is COM, which Mono cannot activate (it aborts), so the source is tested offline, before its first
        // connection check (every keepAliveCheckRate seconds, 10 by default).
        [Fact]
        public void UnreachableServerLeavesItemsBad()
        {
            var events = new BlockingCollection<ItemChangedEventArgs>();
            var source = (ILiveDataSource)Activator.CreateInstance("MisaLio.Server.DataSource.Opc",
                "MisaLio.Server.DataSource.Opc.OpcLiveDataSource").Unwrap();
            source.ItemChanged += (sender, e) => events.Add(e);
            // The ProgId is a fresh Guid string, so no server can match it.
            source.Open(new OpcLiveDataConfigurationElement
            {
                Name = "Opc", ProgId = Guid.NewGuid().ToString()
            }, null);
            try
            {
                // Subscribe succeeds while offline; the item is counted and given a Bad status.
                Assert.True(source.Subscribe(Guid.NewGuid(), Guid.NewGuid(), "Channel1.Device1.Tag1", TypeCode.Double));
                Assert.Null(StandIn.Next(events, ItemStatusCode.Bad).Value);
                Assert.Contains("offline", source.Read("Channel1.Device1.Tag1", TypeCode.Double).ErrorDescription);
                // Reads and writes return error descriptions instead of throwing.
                Assert.Contains("Offline", source.Write("Channel1.Device1.Tag1", new TypedValue(1.0)).ErrorDescription);
                Assert.Equal(1, source.TotalSubscriptionItems);
            }
            finally
            {
                source.Close();
            }
        }
    }
}
