using OpcRcw.Comn;
using OpcRcw.Da;

namespace MisaLio.Server.DataSource.Opc
{
    /// <summary>
    /// A subscription group added to the OPC server, with the callback connection that delivers its changes.
    /// </summary>
    internal class OpcGroup
    {
        public IOPCGroupStateMgt Group;
        public int ServerHandle;
        public int ItemCount;
        public int CallBackConnectionCookie;
        public IConnectionPoint ConnectionPoint;
    }
}
