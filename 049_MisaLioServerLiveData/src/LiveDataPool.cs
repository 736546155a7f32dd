/*
 * Specializes ClientPoolBase for ILiveDataServer clients, adding no members of its own.
 */
using MisaLio.Server.ClientPool;

namespace MisaLio.Server.LiveData
{
    class LiveDataPool : ClientPoolBase<ILiveDataServer>
    {
        public LiveDataPool()
        {
        }
    }
}
