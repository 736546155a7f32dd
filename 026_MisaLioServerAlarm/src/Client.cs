/*
 * Binds the generic pool and cached-client base classes to IAlarmServer; both constructors just
 * forward to their bases.
 */
using MisaLio.Server.Diagnostics;
using MisaLio.Server.ClientPool;

namespace MisaLio.Server.Alarm
{
    class AlarmClientPool : ClientPoolBase<IAlarmServer> {
		public AlarmClientPool() : base() { }
	}

    class CachedAlarmClient : CachedClientBase<IAlarmServer> {
        public CachedAlarmClient(string uri) : base(uri) { }
	}
}
