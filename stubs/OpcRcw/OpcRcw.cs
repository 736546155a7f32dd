/*
 * Stand-in for the OPC DA interop assemblies (namespaces OpcRcw.Da and OpcRcw.Comn) that the OPC data
 * source (060) is built against: the interfaces, structures and enumerations it uses, with only the
 * members it calls, declared from those calls. OPC DA is COM: an OPC server is activated through DCOM,
 * which Mono on Linux does not have, so these types let the data source compile and load, and nothing
 * here can reach a server.
 */
using System;

namespace OpcRcw.Da
{
    public enum OPCDATASOURCE
    {
        OPC_DS_CACHE = 1,
        OPC_DS_DEVICE
    }

    public struct FILETIME
    {
        public int dwLowDateTime;
        public int dwHighDateTime;
    }

    public struct OPCITEMDEF
    {
        public string szItemID;
        public bool bActive;
        public int hClient;
    }

    public struct OPCITEMRESULT
    {
        public int hServer;
    }

    public struct OPCITEMSTATE
    {
        public object vDataValue;
        public short wQuality;
    }

    public interface IOPCServer
    {
        void AddGroup(string szName, int bActive, int dwRequestedUpdateRate, int hClientGroup, IntPtr pTimeBias,
            IntPtr pPercentDeadband, int dwLCID, out int phServerGroup, out int pRevisedUpdateRate, ref Guid riid, out object ppUnk);

        void RemoveGroup(int hServerGroup, int bForce);
    }

    public interface IOPCGroupStateMgt
    {
    }

    public interface IOPCItemMgt
    {
        void AddItems(int dwCount, OPCITEMDEF[] pItemArray, out IntPtr ppAddResults, out IntPtr ppErrors);

        void RemoveItems(int dwCount, int[] phServer, out IntPtr ppErrors);
    }

    public interface IOPCSyncIO
    {
        void Read(OPCDATASOURCE dwSource, int dwCount, int[] phServer, out IntPtr ppItemValues, out IntPtr ppErrors);

        void Write(int dwCount, int[] phServer, object[] pItemValues, out IntPtr ppErrors);
    }

    public interface IOPCAsyncIO2
    {
        void GetEnable(out int pbEnable);
    }

    public interface IOPCDataCallback
    {
        void OnDataChange(int dwTransid, int hGroup, int hrMasterquality, int hrMastererror, int dwCount, int[] phClientItems,
            object[] pvValues, short[] pwQualities, FILETIME[] pftTimeStamps, int[] pErrors);

        void OnReadComplete(int dwTransid, int hGroup, int hrMasterquality, int hrMastererror, int dwCount, int[] phClientItems,
            object[] pvValues, short[] pwQualities, FILETIME[] pftTimeStamps, int[] pErrors);

        void OnWriteComplete(int dwTransid, int hGroup, int hrMastererr, int dwCount, int[] pClienthandles, int[] pErrors);

        void OnCancelComplete(int dwTransid, int hGroup);
    }
}

namespace OpcRcw.Comn
{
    public interface IConnectionPoint
    {
        void Advise(object pUnkSink, out int pdwCookie);

        void Unadvise(int dwCookie);
    }

    public interface IConnectionPointContainer
    {
        void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP);
    }
}
