/*
 * Connects a live-data source to an OPC Data Access server over COM/DCOM, keeps that connection
 * alive, and sends server value changes as ItemChanged events to every batch/item subscription
 * that shares an item path. Open only stores the configuration and starts a keep-alive thread.
 * That thread's periodic KeepAlive call finds no groups or a disabled group, tears everything down
 * through ShutDownOpcServer, reconnects through ConnectToOpcServer and then re-adds every
 * remembered subscription. Subscribed items are spread over server groups of bounded size whose
 * callbacks arrive in OnDataChange, where item errors, quality and an analog deadband decide which
 * changes are broadcast. Read and Write instead add a temporary item to a separate sync read
 * group, make one synchronous call and remove the item again. Shared state is guarded by locks on
 * _groups, _subscriptions, each DataTopic and OpcGroup, and on the instance itself for connection
 * state.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using MisaLio.Common;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Server.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using OpcRcw.Da;
using OpcRcw.Comn;

namespace MisaLio.Server.DataSource.Opc
{
    /// <summary>
    /// The instance itself is the IOPCDataCallback sink advised on every subscription group, so the
    /// OPC server calls OnDataChange independently of the keep-alive thread and of public callers,
    /// which is why the collections and topics it touches are locked.
    /// </summary>
    public class OpcLiveDataSource : ILiveDataSource, IDisposable, IOPCDataCallback
    {
        #region Constants

        /// <summary>
        /// Milliseconds the keep-alive loop waits on _stopSignal per turn, so Close is noticed
        /// within about 100 ms even when KeepAliveCheckRate is many seconds.
        /// </summary>
        private const int CONNECTION_CHECK_RATE = 100;
        private const int MAX_GROUP_SIZE = 10;
        /// <summary>
        /// Milliseconds Close waits for the keep-alive thread; divided by 1000 it gives the
        /// 5-second limit after which the thread is aborted.
        /// </summary>
        private const int STOP_TIMEOUT = 5000;

        #endregion Constants

        #region Private fields

        /// <summary>
        /// Set by Open and read by almost every member (name, rates, deadband, quality and cache
        /// options), so Open must run before any other call.
        /// </summary>
        private OpcLiveDataConfigurationElement _config;
        /// <summary>
        /// COM server object created by ConnectToOpcServer and released and set to null by
        /// ShutDownOpcServer; every subscription group and the sync read group are added through
        /// it.
        /// </summary>
        private IOPCServer _server;
        /// <summary>
        /// Subscription groups, each holding its COM group, server handle, callback cookie,
        /// connection point and item count; NewSubscribe fills them up to MaxGroupSize before
        /// adding another. Guarded by locking the list itself.
        /// </summary>
        private List<OpcGroup> _groups = new List<OpcGroup>();
        /// <summary>
        /// Maps each client item handle to the DataTopic shared by all subscriptions on one item
        /// path; OnDataChange looks up the client handle the server sends back. The map is kept
        /// across reconnects so KeepAlive can re-add every item.
        /// </summary>
        private SubscriptionMap _subscriptions = new SubscriptionMap();
        /// <summary>
        /// Synchronous I/O interface of the separate sync read group; AddIOpcItem and
        /// RemoveIOpcItem cast the same object to IOPCItemMgt to add and drop temporary items.
        /// </summary>
        private IOPCSyncIO _syncIo;
        /// <summary>
        /// Server handle of the sync read group, needed to remove it; zero means no such group
        /// exists.
        /// </summary>
        private int _syncReadGroupHandle;
        private Thread _keepAliveThread;
        /// <summary>
        /// Manual reset, so once Close sets it, it stays signaled: the keep-alive loop exits and
        /// any pending reconnect wait in KeepAlive returns at once instead of reconnecting.
        /// </summary>
        private EventWaitHandle _stopSignal = new EventWaitHandle(false, EventResetMode.ManualReset);
        /// <summary>
        /// True only after ConnectToOpcServer has finished every step, and false from the first
        /// step of ShutDownOpcServer; Read, Write, Subscribe and Unsubscribe check it under
        /// lock(this) to decide whether to touch the server.
        /// </summary>
        private bool _isOpen;
        /// <summary>
        /// Time of the last connection attempt, stamped before any step can fail; KeepAlive waits
        /// until ResetTimeout seconds have passed since it. Its default, DateTime.MinValue, makes
        /// the first reconnect wait zero.
        /// </summary>
        private DateTime _lastConnectionOpen;

        #endregion Private fields

        #region Public methods

        /// <summary>
        /// Open does not contact the server: the first connection is made by the keep-alive thread,
        /// whose first KeepAlive, after KeepAliveCheckRate seconds, finds no groups and runs the
        /// reset path. Items subscribed before then are marked Bad and are added to the server by
        /// that reset.
        /// </summary>
        public void Open(ConfigurationElement configurationElement, IDataSourceConfigurationSection configurationSection)
        {
            // The element must be an OpcLiveDataConfigurationElement; with any other type the
            // as-cast yields null and the next line throws NullReferenceException before the
            // thread starts.
            var config = configurationElement as OpcLiveDataConfigurationElement;
            _config = config;

            // Passed to the map before any subscription arrives; Subscribe's own path search below
            // uses the same setting.
            _subscriptions.CaseSensitive = _config.CaseSensitive;

            TraceUtil.Verbose("For data source '{0}' converting item paths to be insensitive to case...", _config.Name);

            TraceUtil.Verbose("Done converting item paths to be insensitive to case for data source '{0}'.", _config.Name);

            // Created with default settings, so it is a foreground thread that keeps the process
            // alive until Close stops it.
            _keepAliveThread = new Thread(ConnectionKeepAliveThreadMethod);
            _keepAliveThread.Start();

            TraceUtil.Verbose("Successfully opened the OPC DataSource '{0}'.", _config.Name);
        }

        /// <summary>
        /// Runs until _stopSignal is set, calling KeepAlive at most once per KeepAliveCheckRate
        /// seconds; ConnectToOpcServer is reached only through KeepAlive, so this loop drives every
        /// connection attempt.
        /// </summary>
        private void ConnectionKeepAliveThreadMethod()
        {
            TraceUtil.Info("Starting connection keep alive thread for data source '{0}'...", _config.Name);

            DateTime lastKeepAlive = DateTime.UtcNow;

            // WaitOne returns false on its 100 ms timeout and true once Close sets the signal,
            // which ends the loop.
            while (_stopSignal.WaitOne(CONNECTION_CHECK_RATE, false) == false)
            {
                DateTime now = DateTime.UtcNow;
                // Example: with KeepAliveCheckRate 10, KeepAlive runs once at least 10 s have
                // passed; checking every 100 ms puts it between 10.0 and about 10.1 s. A value of
                // 0 makes it run on every turn.
                if (now.Subtract(lastKeepAlive) >= new TimeSpan(0, 0, _config.KeepAliveCheckRate))
                {
                    KeepAlive();

                    // Taken after KeepAlive returns, so a slow reset, including its ResetTimeout
                    // wait, delays the next check instead of triggering one at once.
                    lastKeepAlive = DateTime.UtcNow;
                }
            }

            TraceUtil.Info("Abandoning connection keep alive thread for data source '{0}'...", _config.Name);
        }

        /// <summary>
        /// Builds the connection in order: server object, first subscription group with its
        /// callback, then the sync read group, and only then sets _isOpen. Any failed step logs and
        /// returns with _isOpen still false, which KeepAlive answers by marking every item Bad.
        /// </summary>
        private void ConnectToOpcServer()
        {
            TraceUtil.Verbose("Opening connection of data source '{0}'...", _config.Name);

            // Holding lock(this) keeps Subscribe, Unsubscribe, Read and Write from using _server
            // or _syncIo while they are being replaced.
            lock (this)
            {
                _lastConnectionOpen = DateTime.UtcNow;

                // ProgId may hold either a class id or a ProgID: a string that parses as a Guid is
                // used with Type.GetTypeFromCLSID, and anything else, such as a dotted name, falls
                // through to the ProgID lookup below. Both look the type up on HostName.
                Guid clsid;
                try
                {
                    clsid = new Guid(_config.ProgId);
                }
                catch (Exception)
                {
                    // A parse failure is the normal path for a textual ProgID, hence only an Info
                    // trace; Guid.Empty selects the ProgID branch.
                    TraceUtil.Info(ResourceLoader.LookupCachedString(32180), _config.Name, _config.ProgId);
                    clsid = Guid.Empty;
                }

                if (clsid != Guid.Empty)
                {
                    try
                    {
                        // Activator creates the COM object on HostName; the cast to IOPCServer
                        // queries for that interface and throws if the object lacks it, which the
                        // catch logs like a creation failure.
                        _server = (IOPCServer)Activator.CreateInstance(Type.GetTypeFromCLSID(clsid, _config.HostName));
                    }
                    catch (Exception e)
                    {
                        TraceUtil.Error(ResourceLoader.LookupCachedString(32253),
                                        _config.Name, _config.HostName, _config.ProgId, clsid, e.Message);
                        return;
                    }
                }
                else
                {
                    // GetTypeFromProgID returns null rather than throwing when the ProgID is
                    // unknown, hence the explicit null check.
                    Type opcServerType = Type.GetTypeFromProgID(_config.ProgId, _config.HostName);
                    if (opcServerType == null)
                    {
                        TraceUtil.Error("Opc data source '{0}' does not have a valid ProgId '{1}' on host '{2}'.",
                                        _config.Name, _config.ProgId, _config.HostName);
                        return;
                    }

                    try
                    {
                        _server = (IOPCServer)Activator.CreateInstance(opcServerType);
                    }
                    catch (Exception e)
                    {
                        TraceUtil.Error("OPC data source '{0}' cannot connect using '{1}' of server '{2}': {3}",
                                        _config.Name, _config.ProgId, _config.HostName, e.Message);
                        return;
                    }
                }

                TraceUtil.Info("Successfully connected OPC data source '{0}' with prog id: '{1}', server name: '{2}'...",
                                    _config.Name, _config.ProgId, _config.HostName);

                lock (_groups)
                {
                    // Groups are normally already cleared by ShutDownOpcServer; any still listed
                    // are dropped with a warning, so the first group created below is numbered 0.
                    if (_groups.Count > 0)
                    {
                        _groups.Clear();
                        TraceUtil.Warning(ResourceLoader.LookupCachedString(31489), _config.Name);
                    }
                }

                // Creating group 0 here means _groups is non-empty after a good connect, so the
                // next KeepAlive checks its enabled state instead of forcing another reset. Its
                // ItemCount starts at 0 and grows in NewSubscribe.
                var group = new OpcGroup();
                group.ItemCount = 0;

                try
                {
                    CreateSubscriptionGroup(0, out group.Group, out group.ServerHandle);
                }
                catch (Exception e)
                {
                    TraceUtil.Error(ResourceLoader.LookupCachedString(31672), _config.Name, e.Message);
                    return;
                }

                try
                {
                    // If the callback cannot be advised, the group is removed from the server and
                    // released, because a group without a connection point delivers no
                    // OnDataChange for its items.
                    EstablishDcomCallBackConnection(group.Group, out group.CallBackConnectionCookie, out group.ConnectionPoint);
                }
                catch (Exception e)
                {
                    TraceUtil.Error(ResourceLoader.LookupCachedString(31716), _config.Name, e.Message);
                    ReleaseFailedGroup(group);
                    return;
                }

                lock (_groups)
                {
                    _groups.Add(group);
                }

                // The sync read group is created last; if it fails, group 0 stays in _groups but
                // _isOpen stays false, so public calls treat the source as offline.
                if (!CreateSyncReadGroup())
                {
                    return;
                }

                _isOpen = true;
            }

            TraceUtil.Verbose(ResourceLoader.LookupCachedString(31452), _config.Name);
        }

        /// <summary>
        /// Adds a separate active group with a requested rate of 100 ms for synchronous Read and
        /// Write and keeps its IOPCSyncIO interface; returns false after logging if AddGroup
        /// throws. Null pointers for time bias and percent deadband and locale 0 are passed
        /// straight to AddGroup.
        /// </summary>
        private bool CreateSyncReadGroup()
        {
            try
            {
                Guid iid2 = typeof(IOPCGroupStateMgt).GUID;
                IntPtr intPtr4 = IntPtr.Zero;
                IntPtr intPtr5 = IntPtr.Zero;
                int num = 0;
                _server.AddGroup(_config.Name + "_SyncRead", 1, 100, 0, intPtr4, intPtr5, num, out _syncReadGroupHandle,
                                 out var num2, ref iid2, out var ppUnk);
                // ppUnk is requested as IOPCGroupStateMgt and then queried for IOPCSyncIO with as;
                // if the object lacks it, _syncIo is null and later Reads and Writes fail inside
                // their own try blocks and return an error description.
                _syncIo = ppUnk as IOPCSyncIO;

                TraceUtil.Info("Successfully created sync read group for data source '{0}', server handle: {1}.", _config.Name, _syncReadGroupHandle);

                // num2 is the revised update rate the server granted; a grant of 1000 ms or more
                // is logged as a warning, but the group is still used.
                if (num2 >= 1000)
                {
                    TraceUtil.Warning("Requested update rate of 100 ms or faster for group of data source '{0}' but the server gave {1} ms.", _config.Name, num2);
                }
            }
            catch (Exception e)
            {
                TraceUtil.Error("OPC data source '{0}' cannot add sync read group because this group timer interval is faster: {1}", _config.Name, e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds one active subscription group at SubscriptionUpdateRate ms and returns its
        /// interface and server handle; the revised rate is discarded. It throws on any server
        /// error, and both callers catch and log.
        /// </summary>
        private void CreateSubscriptionGroup(int sub, out IOPCGroupStateMgt nameInterface, out int serverHandle)
        {
            // Reference the IOPCGroupStateMgt and set the group to be active
            Guid iid = typeof(IOPCGroupStateMgt).GUID;
            IntPtr intPtr = IntPtr.Zero;
            IntPtr intPtr2 = IntPtr.Zero;
            int num = 0;
            // Name + '_' + sub concatenates as strings, giving "Source_2" for a data source named
            // Source and sub 2; NewSubscribe passes the current group count, so names follow list
            // position.
            _server.AddGroup(_config.Name + '_' + sub, 1,
                             _config.SubscriptionUpdateRate, 0, intPtr, intPtr2, num,
                             out serverHandle, out _, ref iid, out var ppUnk);
            nameInterface = ppUnk as IOPCGroupStateMgt;

            TraceUtil.Info("Successfully created subscription group '{0}' for data source '{1}', set requested update rate at {0} ms and received server handle at {1}.", _config.Name, serverHandle, sub);
        }

        // Removes and releases a group whose callback connection failed; it was never put in _groups.
        private void ReleaseFailedGroup(OpcGroup group)
        {
            try
            {
                // The second argument 1 is the OPC force flag, asking the server to remove the
                // group even if it still has references.
                _server.RemoveGroup(group.ServerHandle, 1);
            }
            catch (Exception e)
            {
                TraceUtil.Warning("The OPC data source '{0}' threw an error while removing group with handle: {1} - {2}", _config.Name, group.ServerHandle, e.Message);
            }
            // ConnectionPoint is null when FindConnectionPoint itself failed, so it is released
            // only if it was obtained.
            if (group.ConnectionPoint != null)
            {
                Marshal.ReleaseComObject(group.ConnectionPoint);
            }
            if (group.Group != null)
            {
                Marshal.ReleaseComObject(group.Group);
            }
        }

        /// <summary>
        /// Queries the group for IConnectionPointContainer, finds the IOPCDataCallback connection
        /// point and advises this instance; the returned cookie is what ShutDownOpcServer gives to
        /// Unadvise. A group lacking the container interface leaves connectionPointContainer null
        /// and throws here, which callers catch.
        /// </summary>
        private void EstablishDcomCallBackConnection(IOPCGroupStateMgt groupStateMgt, out int connect, out IConnectionPoint connectionPoint)
        {
            var connectionPointContainer = groupStateMgt as IConnectionPointContainer;
            Guid riid = typeof(IOPCDataCallback).GUID;
            connectionPointContainer.FindConnectionPoint(ref riid, out connectionPoint);
            connectionPoint.Advise(this, out connect);
            TraceUtil.Info("Successfully established connection point for data source '{0}' on cookie {1}.", _config.Name, connect);
        }

        /// <summary>
        /// Signals the keep-alive thread, waits up to STOP_TIMEOUT for it and then shuts the
        /// connection down in finally, so teardown runs even if the wait throws.
        /// </summary>
        public void Close()
        {

            TraceUtil.Verbose("Stopping connection keep alive thread for data source '{0}'...", _config.Name);

            _stopSignal.Set();

            var stopTimer = DateTime.UtcNow;
            try
            {
                // _keepAliveThread is null when Open never ran, in which case the loop is skipped
                // and only ShutDownOpcServer runs.
                while (_keepAliveThread != null)
                {
                    var now = DateTime.UtcNow;

                    // With STOP_TIMEOUT 5000, 5000 / 1000 is 5, so after 5 s the thread is aborted
                    // instead of waiting longer.
                    if (now.Subtract(stopTimer) >= new TimeSpan(0, 0, STOP_TIMEOUT / 1000))
                    {
                        TraceUtil.Warning("Waiting for keep alive thread of data source '{0}' to stop for {1} seconds...",
                            _config.Name, STOP_TIMEOUT / 1000);

                        _keepAliveThread.Abort();
                        break;
                    }

                    // Join(10) returns true once the thread has ended; otherwise the loop
                    // re-checks the timeout about every 10 ms.
                    if (_keepAliveThread.Join(10))
                    {
                        break;
                    }
                }
            }
            finally
            {
                ShutDownOpcServer();
            }

            TraceUtil.Verbose("Finished stopping connection keep alive thread for data source '{0}'.", _config.Name);
        }

        /// <summary>
        /// Tears down in a fixed order: mark offline, unadvise callbacks, remove subscribed items,
        /// remove groups, remove the sync read group, release COM references, then release the
        /// server. Callbacks are unadvised before items disappear, and items are removed while
        /// group.Group is still set because RemoveSubscribedItem goes through it. _subscriptions
        /// itself is kept for resubscription.
        /// </summary>
        private void ShutDownOpcServer()
        {
            lock (this)
            {
                TraceUtil.Verbose("Shutting down connection of data source '{0}'...", _config.Name);

                // Cleared first, and lock(this) is held for the whole teardown, so Read, Write,
                // Subscribe and Unsubscribe wait for it to end and then see the source offline.
                _isOpen = false;

                // Shut down and unadvise
                lock (_groups)
                {
                    foreach (OpcGroup group in _groups)
                    {
                        // A cookie of zero marks a group with no advised callback; the cookie is
                        // set to zero after the attempt whether or not Unadvise succeeded.
                        if (group.CallBackConnectionCookie != 0)
                        {
                            try
                            {
                                group.ConnectionPoint.Unadvise(group.CallBackConnectionCookie);
                            }
                            catch (Exception e)
                            {
                                TraceUtil.Error("The OPC data source '{0}' threw an error while trying to clear connection cookie: {1}: {2}", _config.Name, group.CallBackConnectionCookie, e.Message);
                            }
                            group.CallBackConnectionCookie = 0;
                        }
                    }
                }

                // The map is copied under its lock and the items removed afterwards, so
                // RemoveSubscribedItem, which locks each group, runs without holding
                // _subscriptions.
                List<KeyValuePair<int, DataTopic>> list = new List<KeyValuePair<int, DataTopic>>();
                lock (_subscriptions)
                {
                    foreach (var key in _subscriptions.Keys)
                    {
                        list.Add(new KeyValuePair<int, DataTopic>(key, _subscriptions[key]));
                    }
                }

                foreach (var subscriptionList in list)
                {
                    // Each removal decrements its group's ItemCount; the DataTopic keeps its Group
                    // reference and server handle until NewSubscribe overwrites them when
                    // KeepAlive re-adds the item.
                    RemoveSubscribedItem(subscriptionList.Key, subscriptionList.Value);
                }

                // Remove groups
                lock (_groups)
                {
                    foreach (OpcGroup group in _groups)
                    {
                        // Zero marks a handle that was never assigned or is already removed; the
                        // handle is cleared after the attempt either way.
                        if (group.ServerHandle != 0)
                        {
                            try
                            {
                                _server.RemoveGroup(group.ServerHandle, 1);
                            }
                            catch (Exception e)
                            {
                                TraceUtil.Warning("The OPC data source '{0}' threw an error while removing group with handle: {1} - {2}", _config.Name, group.ServerHandle, e.Message);
                            }
                            group.ServerHandle = 0;
                        }
                    }
                }

                if (_syncReadGroupHandle != 0)
                {
                    try
                    {
                        _server.RemoveGroup(_syncReadGroupHandle, 1);
                    }
                    catch (Exception e)
                    {
                        TraceUtil.Warning("The OPC data source '{0}' threw an error while removing sync read group with handle: {1} - {2}", _config.Name, _syncReadGroupHandle, e.Message);
                    }

                    _syncReadGroupHandle = 0;
                }

                // Release COM reference to group
                lock (_groups)
                {
                    // Group objects are released only after every RemoveGroup call, and connection
                    // points after that; each reference is nulled so nothing later in this method
                    // uses a released object.
                    foreach (var group in _groups)
                    {
                        if (group.Group != null)
                        {
                            try
                            {
                                Marshal.ReleaseComObject(group.Group);
                            }
                            catch (Exception e)
                            {
                                TraceUtil.Warning("The OPC data source '{0}' threw an error while releasing COM object for groups: {1}", _config.Name, e.Message);
                            }

                            group.Group = null;
                        }
                    }
                }

                // Release COM reference to sync reference group
                if (_syncIo != null)
                {
                    try
                    {
                        Marshal.ReleaseComObject(_syncIo);
                    }
                    catch (Exception e)
                    {
                        TraceUtil.Warning("The OPC data source '{0}' threw an error while releasing COM object to the sync read group: {1}", _config.Name, e.Message);
                    }
                    _syncIo = null;
                }

                // Release COM reference to connection point
                lock (_groups)
                {
                    foreach (var group in _groups)
                    {
                        if (group.ConnectionPoint != null)
                        {
                            try
                            {
                                Marshal.ReleaseComObject(group.ConnectionPoint);
                            }
                            catch (Exception e)
                            {
                                TraceUtil.Warning("The OPC data source '{0}' threw an error while releasing COM object for connection points: {1}", _config.Name, e.Message);
                            }
                            group.ConnectionPoint = null;
                        }
                    }
                }

                // Clear group table
                lock (_groups)
                {
                    // With the list empty, the next KeepAlive check resets again unless
                    // ConnectToOpcServer has since added group 0.
                    _groups.Clear();
                }

                // Release COM reference to the server
                if (_server != null)
                {
                    try
                    {
                        Marshal.ReleaseComObject(_server);
                    }
                    catch (Exception e)
                    {
                        TraceUtil.Warning("The OPC data source '{0}' threw an error while releasing COM object for the OPC server: {1}", _config.Name, e.Message);
                    }
                    _server = null;
                }

                TraceUtil.Verbose("Finished shutting down connection of data source '{0}'.", _config.Name);
            }
        }

        /// <summary>
        /// Resets the connection when there are no groups or any group reports disabled through
        /// IOPCAsyncIO2.GetEnable. A reset marks every item ConnectionBad, tears down, waits out
        /// the rest of ResetTimeout since the last attempt, reconnects and re-adds every stored
        /// item, and marks everything Bad if the reconnect failed.
        /// </summary>
        public void KeepAlive()
        {
            TraceUtil.Verbose("For data source '{0}' evaluating connections...", _config.Name);

            var groupsNeedReset = false;
            lock (_groups)
            {

                if (_groups.Count == 0)
                {
                    groupsNeedReset = true;
                }
                else
                {
                    foreach (var group in _groups)
                    {
                        // flag starts at 0, so a null group or an exception from GetEnable counts
                        // as disabled and forces a reset, just like a group that reports disabled.
                        var flag = 0;
                        try
                        {
                            if (group.Group == null)
                            {
                                TraceUtil.Info("For data source '{0}' in reset state, group is null.", _config.Name);
                            }
                            else
                            {
                                // as gives null if the group does not implement IOPCAsyncIO2; the
                                // resulting NullReferenceException is caught below and, with flag
                                // still 0, leads to a reset.
                                var asyncIo2 = group.Group as IOPCAsyncIO2;
                                asyncIo2.GetEnable(out flag);
                            }
                        }
                        catch (Exception e)
                        {
                            TraceUtil.Warning("For data source '{0}' ignoring error evaluating enabled state: {1}", _config.Name, e.Message);
                        }

                        if (flag == 0)
                        {
                            groupsNeedReset = true;
                            // One disabled group is enough, so the loop stops at the first one.
                            break;
                        }
                    }
                }
            }

            if (groupsNeedReset)
            {
                TraceUtil.Info("For data source '{0}' resetting connections to OPC server...", _config.Name);
                var reCreateSubscriptions = false;
                // Subscribers hear ConnectionBad before any teardown or waiting begins; this call
                // sends events only and does not change the topics' own values or statuses.
                SetQualityForAllItems(ItemStatusCode.ConnectionBad);
                ShutDownOpcServer();

                var now = DateTime.UtcNow;
                // Example: ResetTimeout 30 gives 30000 ms; if the last attempt was 12 s ago, diff
                // is 12000 and the wait is 18000 ms; if it was 45 s ago the wait is negative and
                // clamped to 0. Attempts therefore start at least ResetTimeout seconds apart.
                var intervalInMilliseconds = _config.ResetTimeout * 1000;
                var diff = (now.Subtract(_lastConnectionOpen)).TotalMilliseconds;
                var wait = intervalInMilliseconds - diff;
                if (wait < 0)
                {
                    wait = 0.0;
                }
                TraceUtil.Info("For data source '{0}' set interval to {1}.", _config.Name, wait);

                // Waiting on _stopSignal rather than sleeping lets Close cancel the reconnect:
                // once the signal is set, the connect and resubscription are skipped and
                // reCreateSubscriptions stays false.
                if (_stopSignal.WaitOne((int)wait, false) == false)
                {
                    ConnectToOpcServer();
                    // lock(this) is taken again after ConnectToOpcServer has released it, so no
                    // Subscribe or Unsubscribe can change the map while _isOpen is read and the
                    // items are re-added.
                    lock (this)
                    {
                        if (_isOpen)
                        {

                            //Re-subscribe all registrations
                            var list = new List<KeyValuePair<int, DataTopic>>();
                            lock (_subscriptions)
                            {
                                foreach (var key in _subscriptions.Keys)
                                {
                                    list.Add(new KeyValuePair<int, DataTopic>(key, _subscriptions[key]));
                                }
                            }

                            // Each stored key is passed back as the client handle, so OnDataChange
                            // finds the same DataTopic after the reconnect. A successful re-add
                            // sends no event and the next data change does; failures are marked
                            // Bad with a null value and sent at once.
                            foreach (var subscriptionList in list)
                            {
                                if (NewSubscribe(subscriptionList.Value.ItemPath, subscriptionList.Key, subscriptionList.Value))
                                {
                                    continue;
                                }

                                subscriptionList.Value.ItemStatusCode = ItemStatusCode.Bad;
                                subscriptionList.Value.DataSourceErrorDescription = "Failure to re-subscribe.";
                                subscriptionList.Value.Value = null;
                                SendItemChange(subscriptionList.Value);
                            }
                        }
                        else
                        {
                            reCreateSubscriptions = true;
                        }
                    }
                }

                TraceUtil.Info("For data source '{0}' completed resetting connections to OPC server...", _config.Name);
                if (reCreateSubscriptions)
                {
                    // Reached only when the reconnect ran and failed, so subscribers learn that
                    // the connection stayed down after the ConnectionBad sent earlier.
                    SetQualityForAllItems(ItemStatusCode.Bad);
                }
            }

            TraceUtil.Verbose("For data source '{0}' completed evaluating connections...", _config.Name);
        }

        /// <summary>
        /// Sends one event per subscription across all topics, carrying only the status and no
        /// value; the topics themselves are not modified. Events are gathered under the map and
        /// topic locks and raised after both are released.
        /// </summary>
        private void SetQualityForAllItems(ItemStatusCode itemStatusCode)
        {
            var now = DateTime.UtcNow;
            var itemChangedEventList = new List<ItemChangedEventArgs>();

            lock (_subscriptions)
            {
                foreach (var subscriptionGroup1 in _subscriptions.Values)
                {
                    lock (subscriptionGroup1.Subscriptions)
                    {
                        foreach (var subscriptionList in subscriptionGroup1.Subscriptions)
                        {
                            var itemChangedEventArgs = new ItemChangedEventArgs
                            {
                                DataSourceName = _config.Name,
                                BatchId = subscriptionList.BatchId,
                                ItemId = subscriptionList.ItemId,
                                Timestamp = now,
                                ItemStatus = itemStatusCode
                            };

                            itemChangedEventList.Add(itemChangedEventArgs);
                        }
                    }
                }
            }

            foreach (var itemChangedEventArgs in itemChangedEventList)
            {
                TraceUtil.Verbose("Sending change for item {1} in data source '{2}' for subscription {3}.", _config.Name, itemChangedEventArgs.ItemId, itemChangedEventArgs.DataSourceName, itemChangedEventArgs.BatchId);
                ItemChanged(this, itemChangedEventArgs);
            }
        }

        /// <summary>
        /// When the map's Subscribe returns true, the item is added to the server through
        /// NewSubscribe; otherwise the existing topic with the same path replays its current value
        /// to the new batch and item. Always returns true, and failures show up as Bad status in
        /// the events it sends.
        /// </summary>
        public bool Subscribe(Guid batchId, Guid itemId, string itemPath, TypeCode itemTypeCode)
        {
            TraceUtil.Verbose("For data source '{0}' subscribing to items with batch {1} and item {2} at {3}...", _config.Name, batchId, itemId, itemPath);
            lock (this)
            {
                // serverItemHandle is passed to NewSubscribe as the OPC client handle, which is
                // the value the server echoes back in OnDataChange.
                if (_subscriptions.Subscribe(batchId, itemId, itemPath, itemTypeCode, out var serverItemHandle, out var subscriptionGroup))
                {
                    // While offline the topic is only marked Bad and reported; the item is added
                    // to the server by KeepAlive when it next reconnects.
                    if (!_isOpen)
                    {
                        subscriptionGroup.ItemStatusCode = ItemStatusCode.Bad;
                        TraceUtil.Verbose("For data source '{0}' this item has already been subscribed for batch {1} and item {2} at {3}.", _config.Name, batchId, itemId, itemPath);
                    }
                    else
                    {
                        TraceUtil.Verbose("For data source '{0}' this item has already been subscribed for batch {1} and item {2} at {3}.", _config.Name, batchId, itemId, itemPath);

                        if (NewSubscribe(itemPath, serverItemHandle, subscriptionGroup))
                        {
                            // Pending lasts until the first OnDataChange for this item sets Ok,
                            // Uncertain or Bad.
                            subscriptionGroup.ItemStatusCode = ItemStatusCode.Pending;
                        }
                        else
                        {
                            subscriptionGroup.ItemStatusCode = ItemStatusCode.Bad;
                            subscriptionGroup.Value = null;
                            subscriptionGroup.DataSourceErrorDescription = "Could not subscribe to OPC server, used old value when connecting to client.";
                        }
                    }

                    // The single-argument overload sends the current status to every subscription
                    // on the topic, not just the new one.
                    SendItemChange(subscriptionGroup);
                }
                else
                {
                    TraceUtil.Verbose("For data source '{0}' connecting item with batch {1} and item {2} at {3}...", _config.Name, batchId, itemId, itemPath);

                    // Linear search over all topics by path with the same case rule as
                    // CaseSensitive; for example, "Tank1.Level" matches "tank1.level" only when
                    // CaseSensitive is false.
                    DataTopic found = null;
                    lock (_subscriptions)
                    {
                        foreach (var value in _subscriptions.Values)
                        {
                            if (value.ItemPath.Equals(itemPath, _config.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
                            {
                                found = value;
                                break;
                            }
                        }
                    }

                    if (found != null)
                    {
                        // Only the new batch and item receive the existing value and status,
                        // through the overload that builds a single event.
                        SendItemChange(found, batchId, itemId);
                    }
                    else
                    {
                        // With no topic found, the subscriber gets no event here and depends on a
                        // later change for that path.
                        TraceUtil.Warning("For data source '{0}' could not find already subscribed item connected via batch {1} and item {2} at {3}, waiting for next update.", _config.Name, batchId, itemId, itemPath);
                    }
                }
            }

            TraceUtil.Verbose("For data source '{0}' done subscribing to items with batch {1} and item {2} at {3}.", _config.Name, batchId, itemId, itemPath);

            return true;
        }

        private void SendItemChange(DataTopic itemGroup)
        {
            SendItemChange(itemGroup, null, null);
        }

        /// <summary>
        /// With both ids set, builds a single event for that pair; otherwise it builds one event
        /// per subscription on the topic. The error description is included only for Bad or
        /// Uncertain status.
        /// </summary>
        private void SendItemChange(DataTopic itemGroup, Guid? batchId, Guid? itemId)
        {
            // Events are sent outside of lock, cannot send events holding a lock.
            var now = DateTime.UtcNow;
            var itemChangedEvents = new List<ItemChangedEventArgs>();
            lock (itemGroup)
            {
                // If batchId and item id are specific then send that one time.
                if (batchId != null && itemId != null)
                {
                    itemChangedEvents.Add(new ItemChangedEventArgs
                    {
                        DataSourceName = _config.Name,
                        BatchId = batchId.Value,
                        ItemId = itemId.Value,
                        Timestamp = now,
                        Value = itemGroup.Value,
                        ItemStatus = itemGroup.ItemStatusCode,
                        DataSourceErrorDescription = (itemGroup.ItemStatusCode == ItemStatusCode.Bad || itemGroup.ItemStatusCode == ItemStatusCode.Uncertain) ? itemGroup.DataSourceErrorDescription : null,
                    });
                }
                else
                {
                    // This step finds all subscriptions that are using this single OPC item and send OPC value change to each one.
                    lock (itemGroup.Subscriptions)
                    {
                        foreach (var subscription in itemGroup.Subscriptions)
                        {
                            itemChangedEvents.Add(new ItemChangedEventArgs
                            {
                                DataSourceName = _config.Name,
                                BatchId = subscription.BatchId,
                                ItemId = subscription.ItemId,
                                Timestamp = now,
                                Value = itemGroup.Value,
                                ItemStatus = itemGroup.ItemStatusCode,
                                DataSourceErrorDescription = (itemGroup.ItemStatusCode == ItemStatusCode.Bad || itemGroup.ItemStatusCode == ItemStatusCode.Uncertain) ? itemGroup.DataSourceErrorDescription : null,
                            });
                        }
                    }
                }
            }

            foreach (var itemChangedEvent in itemChangedEvents)
            {
                ItemChanged(this, itemChangedEvent);
            }
        }

        /// <summary>
        /// Places the item into the first group with room, creating and advising a new group when
        /// all are full, then adds it as an active item with clientItemHandle. On success it stores
        /// the server handle and group in the topic and increments the group's count; any failure
        /// returns false.
        /// </summary>
        private bool NewSubscribe(string itemPath, int clientItemHandle, DataTopic subscriptionGroup)
        {
            TraceUtil.Verbose(ResourceLoader.LookupCachedString(28964), itemPath);

            OpcGroup group = null;
            // Example: MaxGroupSize 10 with groups holding 10 and 4 items picks the second; with
            // 10 and 10, a third group with index 2 is created.
            int maxGroupSize = _config.MaxGroupSize;

            lock (_groups)
            {
                foreach (var candidate in _groups)
                {
                    if (candidate.ItemCount < maxGroupSize)
                    {
                        group = candidate;
                        break;
                    }
                }

                if (group == null)
                {
                    TraceUtil.Info(ResourceLoader.LookupCachedString(28933));
                    group = new OpcGroup();
                    group.ItemCount = 0;

                    try
                    {
                        // _groups.Count names the new group by the list index it will have once
                        // added.
                        CreateSubscriptionGroup(_groups.Count, out group.Group, out group.ServerHandle);
                    }
                    catch (Exception e)
                    {
                        TraceUtil.Error(ResourceLoader.LookupCachedString(29033), itemPath, _config.Name, e.Message);
                        return false;
                    }

                    try
                    {
                        EstablishDcomCallBackConnection(group.Group, out group.CallBackConnectionCookie, out group.ConnectionPoint);
                    }
                    catch (Exception e)
                    {
                        TraceUtil.Error(ResourceLoader.LookupCachedString(29066), itemPath, _config.Name, e.Message);
                        ReleaseFailedGroup(group);
                        return false;
                    }

                    // This thread already holds _groups from the outer block, and Monitor locks
                    // are reentrant, so this nested lock does not block.
                    lock (_groups)
                    {
                        _groups.Add(group);
                        TraceUtil.Info(ResourceLoader.LookupCachedString(28733), _config.Name, _groups.Count);
                    }
                }
            }

            var subscribed = false;

            // Locking the OpcGroup serializes AddItems and RemoveItems on the same group across
            // subscribe, unsubscribe and shutdown.
            lock (group)
            {
                try
                {
                    var itemMgt = group.Group as IOPCItemMgt;

                    var addItemDef = new OPCITEMDEF[1];
                    {
                        ref OPCITEMDEF opcItemDef = ref addItemDef[0];
                        opcItemDef.bActive = true;
                        opcItemDef.hClient = clientItemHandle;
                        opcItemDef.szItemID = itemPath;
                    }

                    // AddItems returns CoTaskMem arrays of item results and HRESULTs; with one
                    // item, the first int of result3 is that item's HRESULT, and a negative value
                    // means the add failed.
                    itemMgt.AddItems(1, addItemDef, out var result2, out var result3);
                    var num = (int)Marshal.PtrToStructure(result3, typeof(int));

                    if (num < 0)
                    {
                        TraceUtil.Error("Could not add to OPC item {0} - {1}", itemPath, num);
                    }
                    else
                    {
                        var opcItemResult = (OPCITEMRESULT)Marshal.PtrToStructure(result2, typeof(OPCITEMRESULT));
                        // hServer is the handle RemoveSubscribedItem later passes to RemoveItems.
                        subscriptionGroup.ServerHandle = opcItemResult.hServer;
                        subscriptionGroup.Group = group;
                        subscribed = true;
                        group.ItemCount++;
                        TraceUtil.Verbose(ResourceLoader.LookupCachedString(28906), itemPath, clientItemHandle, subscriptionGroup.ServerHandle, group.ItemCount);
                    }

                    // Both arrays are freed whether the item's HRESULT reported success or
                    // failure; the OPCITEMRESULT was copied out before this point.
                    Marshal.FreeCoTaskMem(result2);
                    Marshal.FreeCoTaskMem(result3);
                }
                catch (Exception e)
                {
                    TraceUtil.Error(ResourceLoader.LookupCachedString(28422), itemPath, e.Message);
                }
            }

            return subscribed;
        }

        /// <summary>
        /// Removes the subscription from the map. When connected and the map's Unsubscribe returns
        /// true, the OPC item is also removed from its group; while offline, only the map changes.
        /// </summary>
        public void Unsubscribe(Guid batchId, Guid itemId, string itemPath)
        {
            lock (this)
            {
                TraceUtil.Verbose(ResourceLoader.LookupCachedString(28503), batchId, itemId);

                if (!_isOpen)
                {
                    TraceUtil.Verbose(ResourceLoader.LookupCachedString(28576), batchId, itemId);
                    _subscriptions.Unsubscribe(batchId, itemId, itemPath, out _, out _);
                }
                else
                {
                    if (_subscriptions.Unsubscribe(batchId, itemId, itemPath, out var clientItemHandle, out var topic))
                    {
                        if (!RemoveSubscribedItem(clientItemHandle, topic))
                        {
                            TraceUtil.Verbose(ResourceLoader.LookupCachedString(28651), itemId);
                        }
                    }
                    else
                    {
                        TraceUtil.Verbose(ResourceLoader.LookupCachedString(28166), batchId, itemId);
                    }

                    TraceUtil.Verbose(ResourceLoader.LookupCachedString(28230), batchId, itemId);
                }
            }
        }

        /// <summary>
        /// Removes one OPC item from the group recorded in the topic and decrements that group's
        /// ItemCount. Returns false when the topic has no group or the server call throws.
        /// </summary>
        private bool RemoveSubscribedItem(int clientItemHandle, DataTopic topic)
        {
            TraceUtil.Verbose(ResourceLoader.LookupCachedString(28334), topic.ItemPath, clientItemHandle, topic.ServerHandle);

            var removed = false;
            var group = topic.Group;

            if (group == null)
            {
                TraceUtil.Warning(ResourceLoader.LookupCachedString(28380), topic.ItemPath);
                return false;
            }

            lock (group)
            {
                try
                {
                    var iopcitemMgt = group.Group as IOPCItemMgt;
                    var hServers = new int[1];
                    hServers[0] = topic.ServerHandle;

                    // A server handle of 0 means the item never got one; the server call is
                    // skipped, but the item still counts as removed and ItemCount is still
                    // decremented.
                    if (hServers[0] == 0)
                    {
                        TraceUtil.Verbose(ResourceLoader.LookupCachedString(28018), topic.ItemPath, topic.ServerHandle);
                    }
                    else
                    {
                        // The per-item HRESULT array is freed unread; only an exception makes this
                        // method return false.
                        iopcitemMgt.RemoveItems(1, hServers, out var result);
                        Marshal.FreeCoTaskMem(result);
                    }

                    removed = true;
                    group.ItemCount--;
                    TraceUtil.Verbose(ResourceLoader.LookupCachedString(28073), topic.ItemPath, clientItemHandle, topic.ServerHandle, group.ItemCount);
                }
                catch (Exception e)
                {
                    TraceUtil.Info(ResourceLoader.LookupCachedString(28108), topic.ItemPath, e.Message);
                }
            }

            return removed;
        }

        /// <summary>
        /// Disposing stops the keep-alive thread and tears down the connection, exactly as Close
        /// does.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        #endregion Public methods

        #region Public properties

        /// <summary>
        /// Number of entries in the subscription map, one per DataTopic key.
        /// </summary>
        public int TotalSubscriptionItems => _subscriptions.Count;

        #endregion Public properties

        #region Public events

        /// <summary>
        /// Raised with this instance as sender from OnDataChange, SendItemChange and
        /// SetQualityForAllItems.
        /// </summary>
        public event ItemChangedHandler ItemChanged;

        #endregion Public events

        #region Public methods

        /// <summary>
        /// Reads one value synchronously by adding a temporary inactive item to the sync read
        /// group, reading it, removing it and converting the value. Errors come back in
        /// ErrorDescription instead of being thrown, and Value is set only for a good or tolerated
        /// quality.
        /// </summary>
        public SyncReadResponseItem Read(string itemPath, TypeCode itemTypeCode)
        {
            TraceUtil.Verbose("Reading an item with item path: {0}...", itemPath);

            lock (this)
            {
                if (!_isOpen)
                {
                    var itemOffline = new SyncReadResponseItem
                    {
                        ErrorDescription = string.Format("The OPC server to read item '{0}' on is offline because of a system fault.", itemPath)
                    };

                    System.Diagnostics.Trace.TraceError(itemOffline.ErrorDescription);

                    return itemOffline;
                }

                // Holds the server handle returned by AddIOpcItem, which is what the sync read and
                // RemoveIOpcItem expect.
                var hClient = 0;

                try
                {
                    hClient = AddIOpcItem(itemPath);
                }
                catch (Exception e)
                {
                    var itemUnknown = new SyncReadResponseItem
                    {
                        ErrorDescription = string.Format("The OPC server could not find item '{0}' because of: {1}", itemPath, e.Message)
                    };

                    System.Diagnostics.Trace.TraceError(itemUnknown.ErrorDescription);

                    return itemUnknown;
                }

                OPCITEMSTATE ppItemValues;
                int ppErrorsIntPtr;

                try
                {
                    // UseCacheOnSyncRead picks the server's cached value (OPC_DS_CACHE) over a
                    // device read (OPC_DS_DEVICE).
                    var dataSource = _config.UseCacheOnSyncRead ? OPCDATASOURCE.OPC_DS_CACHE : OPCDATASOURCE.OPC_DS_DEVICE;
                    int[] serverHandles = { hClient };
                    try
                    {
                        _syncIo.Read(dataSource, 1, serverHandles, out var ppItemValuesNative, out var ppErrorsNative);

                        try
                        {
                            // Both native arrays are copied into managed values before the finally
                            // frees them.
                            ppItemValues = (OPCITEMSTATE)Marshal.PtrToStructure(ppItemValuesNative, typeof(OPCITEMSTATE));

                            ppErrorsIntPtr = (int)Marshal.PtrToStructure(ppErrorsNative, typeof(int));
                        }
                        finally
                        {
                            Marshal.FreeCoTaskMem(ppItemValuesNative);
                            Marshal.FreeCoTaskMem(ppErrorsNative);
                        }
                    }
                    finally
                    {
                        // Removing the item in finally keeps temporary items from building up in
                        // the sync read group; an exception from the removal reaches the outer
                        // catch and turns even a successful read into an error response.
                        RemoveIOpcItem(itemPath, hClient);
                    }
                }
                catch (Exception e)
                {
                    var itemReadError2 = new SyncReadResponseItem
                    {
                        ErrorDescription = string.Format("The OPC server could not find item '{0}' because of: {1}", itemPath, e.Message)
                    };

                    Trace.TraceError(itemReadError2.ErrorDescription);

                    return itemReadError2;
                }

                // A negative per-item HRESULT skips the quality check and is reported as an error.
                if (ppErrorsIntPtr >= 0)
                {
                    // IgnoreOpcQuality lets a non-good quality through; the inner check only
                    // chooses the trace message.
                    if (IsGoodQuality(ppItemValues.wQuality) || _config.IgnoreOpcQuality == true)
                    {
                        if (IsGoodQuality(ppItemValues.wQuality))
                        {
                            TraceUtil.Verbose("For '{0}' successfully read item value of '{1}' with good quality.", itemPath, ppItemValues.vDataValue != null ? ppItemValues.vDataValue.ToString() : "null");
                        }
                        else
                        {
                            TraceUtil.Verbose("For '{0}' successfully read item value of '{1}' with above bad quality but being interpreted as good quality according to data source configuration, OPC reported quality is '{2}'.", itemPath, ppItemValues.vDataValue != null ? ppItemValues.vDataValue.ToString() : "null", ppItemValues.wQuality);
                        }

                        TypedValue itemValue;
                        // decimal values go through the TypedValue(decimal, TypeCode) constructor
                        // with the requested itemTypeCode, while other types use the object
                        // constructor below, which takes no requested type.
                        if (ppItemValues.vDataValue != null && ppItemValues.vDataValue.GetType() == typeof(decimal))
                        {
                            try
                            {
                                itemValue = new TypedValue((decimal)ppItemValues.vDataValue, itemTypeCode);
                            }
                            catch (Exception e)
                            {
                                var itemTypeCanNotConvert = new SyncReadResponseItem
                                {
                                    ErrorDescription = string.Format("The OPC value for '{0}' that is cast properly to the correct type: {1}", itemPath, e.Message)
                                };

                                System.Diagnostics.Trace.TraceError(itemTypeCanNotConvert.ErrorDescription);

                                return itemTypeCanNotConvert;
                            }

                            return new SyncReadResponseItem
                            {
                                Value = itemValue
                            };
                        }

                        // A null or DBNull value with acceptable quality is reported as an error
                        // carrying the quality, not as an empty value.
                        if (ppItemValues.vDataValue == null || ppItemValues.vDataValue.GetType() == typeof(DBNull))
                        {
                            var itemTypeCanNotConvert2 = new SyncReadResponseItem
                            {
                                ErrorDescription = string.Format("The OPC value for '{0}' that is cast properly to the correct type because c# says this is a null: {1}", itemPath, ppItemValues.wQuality)
                            };

                            System.Diagnostics.Trace.TraceWarning(itemTypeCanNotConvert2.ErrorDescription);

                            return itemTypeCanNotConvert2;
                        }

                        try
                        {
                            itemValue = new TypedValue(ppItemValues.vDataValue);
                        }
                        catch (Exception e)
                        {
                            var itemTypeCanNotConvert3 = new SyncReadResponseItem
                            {
                                ErrorDescription = string.Format("The OPC value for '{0}' could not be cast properly to the correct type: {1}", itemPath, e.Message)
                            };

                            System.Diagnostics.Trace.TraceError(itemTypeCanNotConvert3.ErrorDescription);

                            return itemTypeCanNotConvert3;
                        }

                        return new SyncReadResponseItem
                        {
                            Value = itemValue
                        };
                    }

                    // Reached when the quality is not good and IgnoreOpcQuality is off.
                    var item = new SyncReadResponseItem
                    {
                        ErrorDescription = string.Format("The OPC value for '{0}' has bad quality: {1}", itemPath, ppItemValues.wQuality)
                    };

                    System.Diagnostics.Trace.TraceError(item.ErrorDescription);

                    return item;
                }

                var itemReadError = new SyncReadResponseItem
                {
                    ErrorDescription = string.Format("The OPC server returned a bad HRESULT when doing a synchronous read of '{0}': {1}", itemPath, ppErrorsIntPtr)
                };

                System.Diagnostics.Trace.TraceError(itemReadError.ErrorDescription);

                return itemReadError;
            }
        }

        /// <summary>
        /// Writes one value synchronously through the same temporary-item pattern as Read; the
        /// result carries an ErrorDescription on failure and none on success.
        /// </summary>
        public SyncWriteResponseItem Write(string itemPath, TypedValue value)
        {
            TraceUtil.Verbose("Writing a value for item with item path: {0}...", itemPath);

            SyncWriteResponseItem result3;

            lock (this)
            {
                if (!_isOpen)
                {
                    var result = new SyncWriteResponseItem
                    {
                        ErrorDescription = string.Format("The OPC server to write item '{0}' on is Offline because of a system fault.", itemPath)
                    };

                    Trace.TraceError(result.ErrorDescription);

                    return result;
                }

                var hClient = 0;

                try
                {
                    hClient = AddIOpcItem(itemPath);
                }
                catch (Exception e)
                {
                    var result2 = new SyncWriteResponseItem
                    {
                        ErrorDescription = string.Format("OPC item '{0}' of data source '{0}' could not be written to: {1}", itemPath, e.Message)
                    };

                    System.Diagnostics.Trace.TraceError(result2.ErrorDescription);

                    return result2;
                }

                result3 = new SyncWriteResponseItem();

                try
                {
                    var pItemValues = new[]
                    {
                        value.ToObject()
                    };

                    int[] phServer = {hClient };
                    _syncIo.Write(1, phServer, pItemValues, out var ppErrorsNative);
                    // The first int of the returned HRESULT array belongs to the single written
                    // item; a negative value means the write failed even though no exception was
                    // thrown.
                    var num = (int)Marshal.PtrToStructure(ppErrorsNative, typeof(int));
                    Marshal.FreeCoTaskMem(ppErrorsNative);
                    if (num < 0)
                    {
                        result3.ErrorDescription = string.Format("Writing item '{0}' returned an unsuccessful HRESULT: {1}.", itemPath, num);
                        TraceUtil.Error(result3.ErrorDescription);
                    }
                }
                catch (Exception e)
                {
                    result3.ErrorDescription = string.Format("Writing item '{0}' returned an unsuccessful exception: {1}.", itemPath, e.Message);
                    TraceUtil.Error(result3.ErrorDescription);
                }

                // A failed add has already returned above, so hClient is 0 here only if
                // AddIOpcItem itself returned 0.
                if (hClient != 0)
                {
                    try
                    {
                        RemoveIOpcItem(itemPath, hClient);
                    }
                    catch (Exception e)
                    {
                        TraceUtil.Error("Writing item '{0}' returned an unsuccessful exception: {1}.", itemPath, e.Message);

                        // A failed removal returns the write result unchanged and skips the final
                        // trace.
                        return result3;
                    }
                }
            }

            TraceUtil.Verbose("Finished writing a value for item with item path: {0}.", itemPath);

            return result3;
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Adds itemPath as an inactive item with client handle 0 to the sync read group and
        /// returns its server handle, throwing InvalidOperationException on a negative item
        /// HRESULT. Both result arrays are read and freed before that check, so they are freed on
        /// the failure path too.
        /// </summary>
        private int AddIOpcItem(string itemPath)
        {
            var iOPCItemMgt = _syncIo as IOPCItemMgt;

            OPCITEMDEF[] addItemDef = new OPCITEMDEF[1];
            // Runs once and fills the single definition as NewSubscribe does, except that the item
            // is inactive and has client handle 0.
            for (int i = 0; i < 1; i++)
            {
                ref OPCITEMDEF opcItemDef = ref addItemDef[i];
                opcItemDef.bActive = false;
                opcItemDef.hClient = 0;
                opcItemDef.szItemID = itemPath;
            }

            iOPCItemMgt.AddItems(1, addItemDef, out var result2, out var result3);

            var num = (int)Marshal.PtrToStructure(result3, typeof(int));

            var opcItemResult = (OPCITEMRESULT)Marshal.PtrToStructure(result2, typeof(OPCITEMRESULT));

            Marshal.FreeCoTaskMem(result2);

            Marshal.FreeCoTaskMem(result3);

            if (num < 0)
            {
                throw new InvalidOperationException(string.Format("Could not add to OPC item {0} - {1}", itemPath, num));
            }

            return opcItemResult.hServer;
        }

        // Now only use for sync operation.
        private void RemoveIOpcItem(string itemPath, int serverHandle)
        {
            // Removes the temporary item by its server handle and throws InvalidOperationException
            // on a negative HRESULT; Read and Write each catch that in their own way.
            var iopcitemMgt = _syncIo as IOPCItemMgt;

            var hServers = new int[1];
            hServers[0] = serverHandle;
            iopcitemMgt.RemoveItems(1, hServers, out var result2);

            var result = (int)Marshal.PtrToStructure(result2, typeof(int));
            Marshal.FreeCoTaskMem(result2);

            if (result < 0)
            {
                throw new InvalidOperationException(string.Format("OPC item {0} cannot be removed because: {1}", itemPath, result));
            }
        }

        /// <summary>
        /// The mask 0xFC drops the low two bits before comparing. Worked: 0xC0 and 0xC3 both mask
        /// to 0xC0 and count as good, 0xD8 counts as good, and 0x40 masks to 0x40 and does not.
        /// </summary>
        private bool IsGoodQuality(short quality)
        {
            // Good, or good with local override.
            var masked = quality & 0xFC;
            return masked == 0xC0 || masked == 0xD8;
        }

        // IOPCDataCallback
        //This is a data change callback.
        //\param dwTransid Client's transaction id.
        //\param hGroup Group handle.
        //\param hrMasterquality Master quality of items for this request.
        //\param hrMastererror Master error of items for this request.
        //\param dwCount Number of items with updates.
        //\param phClientItems Array of client item handles.
        //\param pvValues Array of values.
        //\param pwQualities Array of qualities.
        //\param pftTimeStamps Array of time stamps.
        //\param pErrors Array of errors.
        #endregion Private methods

        #region IOPCDataCallbackImplemented

        public void OnCancelComplete(int dwTransid, int hGroup)
        {
        }

        /// <summary>
        /// For each changed item, finds the topic by client handle and updates its value, status
        /// and error text under the topic's lock. When the change should be broadcast, it collects
        /// one event per subscription and raises them after that lock is released. Unknown handles
        /// and null values are skipped.
        /// </summary>
        public void OnDataChange(int dwTransid, int hGroup, int hrMasterquality, int hrMastererror, int dwCount, int[] phClientItems, object[] pvValues, short[] pwQualities, OpcRcw.Da.FILETIME[] pftTimeStamps, int[] pErrors)
        {
            TraceUtil.Verbose("OPC server sent #{0} updated items...", dwCount);

            DateTime now = DateTime.UtcNow;
            for (int i = 0; i < dwCount; i++)
            {
                int num = phClientItems[i];
                DataTopic subscriptionGroup = null;
                lock (_subscriptions)
                {
                    // A handle that is no longer in the map, because its topic was removed, is
                    // skipped with an Info trace.
                    if (_subscriptions.ContainsKey(num))
                    {
                        subscriptionGroup = _subscriptions[num];
                    }
                }

                if (subscriptionGroup == null)
                {
                    TraceUtil.Info("The OPC server is sending default data with item of '{0}' so ignoring update...", num);
                    continue;
                }

                List<ItemChangedEventArgs> list = new List<ItemChangedEventArgs>();
                lock (subscriptionGroup)
                {
                    var flag = false;
                    if (pErrors[i] >= 0)
                    {
                        TypedValue value;
                        if (pvValues[i] != null)
                        {
                            // decimal values are converted with the topic's ItemTypeCode, as in
                            // Read; other values keep their own type.
                            if (pvValues[i].GetType() == typeof(decimal))
                            {
                                value = new TypedValue((decimal)pvValues[i], subscriptionGroup.ItemTypeCode);
                            }
                            else
                            {
                                value = new TypedValue(pvValues[i]);
                            }
                        }
                        else
                        {
                            TraceUtil.Info("OPC value change of '{0}' has no value for  at {1}, skipping this change.", subscriptionGroup.ItemPath, num);

                            // continue leaves the lock and skips this item without any event.
                            continue;
                        }
                        if (IsGoodQuality(pwQualities[i]))
                        {
                            TraceUtil.Verbose("OPC value change of '{0}' has a new good value of '{1}'.", subscriptionGroup.ItemPath, pvValues[i].ToString());
                            // newValue runs before the status is set to Ok, so its deadband test
                            // still sees the previous status; an item coming back from Bad or
                            // Pending therefore always takes the new value.
                            flag = newValue(subscriptionGroup, value, pvValues[i], pwQualities[i]);
                            subscriptionGroup.ItemStatusCode = ItemStatusCode.Ok;
                            subscriptionGroup.DataSourceErrorDescription = null;
                        }
                        else if (_config.IgnoreOpcQuality == true)
                        {
                            TraceUtil.Verbose("OPC value change of '{0}' has a new value of '{1}' with with above bad quality but being interpreted as good quality according to data source client configuration, OPC reported quality is '{2}'.", subscriptionGroup.ItemPath, (pvValues[i] != null) ? pvValues[i].ToString() : "null", pwQualities[i]);
                            flag = newValue(subscriptionGroup, value, pvValues[i], pwQualities[i]);
                            // Under IgnoreOpcQuality, a change of quality alone also triggers a
                            // broadcast, even when the deadband held the value back; for example,
                            // the same value arriving with quality 0x44 after 0x40 is sent.
                            if ((!flag) && (pwQualities[i] != subscriptionGroup.OpcItemQuality))
                            {
                                flag = true;
                            }
                            subscriptionGroup.OpcItemQuality = pwQualities[i];
                            subscriptionGroup.ItemStatusCode = ItemStatusCode.Uncertain;
                            subscriptionGroup.DataSourceErrorDescription = String.Format("OPC value change has a value but it is of below good quality: {0}", pwQualities[i]);
                        }
                        else
                        {
                            TraceUtil.Info("OPC value change of '{0}' is of bad quality of '{1}', not rebroadcasting its value since subscription is configured as such.", subscriptionGroup.ItemPath, pwQualities[i]);
                            // The value is cleared and the change is always broadcast, so
                            // subscribers see Bad with a null value.
                            subscriptionGroup.Value = null;
                            subscriptionGroup.ItemStatusCode = ItemStatusCode.Bad;
                            subscriptionGroup.DataSourceErrorDescription = String.Format("OPC value change has a value but it is of below good quality: {0}", pwQualities[i]);
                            flag = true;
                        }
                    }
                    else
                    {
                        // A negative item error marks the topic Bad but keeps its last Value,
                        // which is sent along with the error text.
                        TraceUtil.Error("OPC value change of '{0}' but the server errors are bad, number of errors: {1}", subscriptionGroup.ItemPath, pErrors[i]);
                        subscriptionGroup.ItemStatusCode = ItemStatusCode.Bad;
                        subscriptionGroup.DataSourceErrorDescription = string.Format("OPC value change has an HRESULT number of '{0}'.", pErrors[i]);

                        flag = true;
                    }
                    // flag is false only when the value stayed within the deadband and, under
                    // IgnoreOpcQuality, the quality did not change; no events are sent for this
                    // item then.
                    if (flag)
                    {
                        lock (subscriptionGroup.Subscriptions)
                        {
                            foreach (var subscription in subscriptionGroup.Subscriptions)
                            {
                                ItemChangedEventArgs itemChangedEventArgs = new ItemChangedEventArgs
                                {
                                    ItemId = subscription.ItemId,
                                    BatchId = subscription.BatchId,
                                    DataSourceName = _config.Name,
                                    Timestamp = now
                                };
                                itemChangedEventArgs.Value = subscriptionGroup.Value;
                                itemChangedEventArgs.ItemStatus = subscriptionGroup.ItemStatusCode;
                                if (itemChangedEventArgs.ItemStatus == ItemStatusCode.Bad || itemChangedEventArgs.ItemStatus == ItemStatusCode.Uncertain)
                                {
                                    itemChangedEventArgs.DataSourceErrorDescription = subscriptionGroup.DataSourceErrorDescription;
                                }
                                list.Add(itemChangedEventArgs);
                            }
                        }
                    }
                }
                TraceUtil.Verbose("Sending #{0} event changes...", list.Count);
                foreach (ItemChangedEventArgs itemChangedEventArgs3 in list)
                {
                    ItemChanged(this, itemChangedEventArgs3);
                }
            }
            TraceUtil.Verbose("Done reading changes.");
        }

        /// <summary>
        /// Decides whether a new value replaces the stored one. Only Single and Double items with a
        /// non-zero AnalogDeadband, an Ok status and a floating-point stored value can be held
        /// back.
        /// </summary>
        private bool newValue(DataTopic item, TypedValue value, object native, short quality)
        {
            var result = false;

            switch (item.ItemTypeCode)
            {
                case TypeCode.Single:
                case TypeCode.Double:
                    if (_config.AnalogDeadband != 0.0 && item.ItemStatusCode == ItemStatusCode.Ok && item.Value != null && (item.Value.TypeCode == TypeCode.Single || item.Value.TypeCode == TypeCode.Double))
                    {
                        try
                        {
                            var @double = item.Value.ToDouble();
                            var double2 = value.ToDouble();
                            // Percentage change relative to the old value: old 100.0 and new 100.5
                            // give 0.5, so with AnalogDeadband 1 nothing is sent; new 102.0 gives
                            // 2, which is stored and sent.
                            if (Math.Abs((@double - double2) / @double * 100.0) >= _config.AnalogDeadband)
                            {
                                item.Value = value;
                                result = true;
                            }
                            else
                            {
                                TraceUtil.Verbose("Value change of '{0}' is within deadband, not sending new value of '{1}'.", item.ItemPath, native.ToString());
                            }
                        }
                        catch (Exception e)
                        {
                            // A conversion failure keeps the old value and returns false, so no
                            // event is raised for this change.
                            TraceUtil.Warning(ResourceLoader.LookupCachedString(26472), item.ItemPath, native.ToString(), e.Message);
                        }
                    }
                    else
                    {
                        item.Value = value;
                        result = true;
                    }
                    break;

                // Boolean and every other type store the value on each change, with no comparison.
                case TypeCode.Boolean:

                    item.Value = value;
                    result = true;
                    break;

                default:

                    item.Value = value;
                    result = true;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Asynchronous read and write completions are not used: reads and writes here go through
        /// IOPCSyncIO, so these callbacks do nothing.
        /// </summary>
        public void OnReadComplete(int dwTransid, int hGroup, int hrMasterquality, int hrMastererror, int dwCount, int[] phClientItems, object[] pvValues, short[] pwQualities, OpcRcw.Da.FILETIME[] pftTimeStamps, int[] pErrors)
        {
        }

        public void OnWriteComplete(int dwTransid, int hGroup, int hrMastererr, int dwCount, int[] pClienthandles, int[] pErrors)
        {
        }

        #endregion IOPCDataCallbackImplemented
    }
}
