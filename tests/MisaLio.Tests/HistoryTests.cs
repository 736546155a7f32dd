using System;
using System.Configuration;
using System.IO;
using MisaLio.Common.Dto.History;
using MisaLio.Server;
using MisaLio.Server.History;
using Xunit;

namespace MisaLio.Tests
{
    // The history library (042/043/046) as the reader services use it, with the shipped HistoryReader.config.
    public class HistoryTests
    {
        class Configurator : IConfigurator
        {
            readonly string file;
            public Configurator(string file) { this.file = file; }
            public Configuration GetConfiguration()
            {
                return ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None);
            }
        }

        static readonly string ReaderConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HistoryReader.config");

        [Fact]
        public void TopologyIsTheAreaTreeOfTheHistoryPartitions()
        {
            Assert.Equal(HistoryReaderResponseStatus.Ok, new Multiplexor().GetDataPointTopology(out byte[] bytes, new Configurator(ReaderConfig)));
            var areas = new AreaDefinitionItemList();
            areas.Deserialize(bytes);

            var building = Assert.Single(areas);
            Assert.Equal("Demo building", building.Name);
            Assert.Empty(building.DataPoints);
            var plantRoom = Assert.Single(building.Areas);
            Assert.Equal(new Guid("0cf284ac-d743-4d61-8981-9f96034706d9"), plantRoom.Id);
            Assert.Equal(new[] { "Tag 01", "Tags 01 and 02 added" }, plantRoom.DataPoints.ConvertAll(p => p.Description).ToArray());
        }
    }
}
