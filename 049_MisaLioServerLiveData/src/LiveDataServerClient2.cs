/*
 * A client for the ILiveDataServer contract that adds nothing beyond passing its endpoint string
 * to CachedClientBase.
 */
using MisaLio.Common;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Server.ClientPool;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.LiveData
{
    internal class LiveDataServerClient2 : CachedClientBase<ILiveDataServer>
    {
        public LiveDataServerClient2(string endPoint) : base(endPoint) { }
    }
}
