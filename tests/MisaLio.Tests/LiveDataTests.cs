using System;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Server.LiveData;
using Xunit;

namespace MisaLio.Tests
{
    public class LiveDataTests
    {
        [Fact]
        public void MultiplexorAsksToResendItemsOfAnUnknownBatch()
        {
            byte[] checkPoints = null;
            byte[] response;
            var status = new Multiplexor().GetLiveData(Guid.NewGuid(), Guid.NewGuid(), 5, null, false, ref checkPoints, out response, null);
            Assert.Equal((int)LiveDataMuxResponseStatus.ResendItemDefinitions, status);
            Assert.Null(response);
        }
    }
}
