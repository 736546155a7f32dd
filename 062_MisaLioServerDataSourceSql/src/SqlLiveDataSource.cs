/*
 * Polls a SQL database for subscribed live-data items and reports their values and status through
 * the ItemChanged event. Open reads the configuration, opens a connection through an ADO.NET
 * provider factory, and starts a watchdog thread that calls RefreshSubscriptionItems every
 * UpdateRate milliseconds. Each refresh first checks the connection: if it is missing, broken or
 * closed, it marks every item Reset and waits out ResetTimeout before reconnecting. Otherwise it
 * treats each item's read path as SQL text, runs it, converts the first column of the first row,
 * and raises one event per subscription of every item whose value or status changed. Subscribe and
 * Unsubscribe change the shared item map under lock(this), and Close signals the shutdown event,
 * joins the thread and closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

using System.Data.Common;
using System.Threading;

using System.Text;
using MisaLio.Server.Diagnostics;
using MisaLio.Common;
using MisaLio.Common.Dto.LiveData;

namespace MisaLio.Server.DataSource.Sql
{
    /// <summary>
    /// Shares its fields between the watchdog thread and the callers' threads. Locks are taken in
    /// the order this, then _map, then an item, then its Subscriptions list; the connection object
    /// is also locked around every command, and within a read pass items are locked while the
    /// connection lock is held. Events are raised after the map and item locks are released, but a
    /// refresh holds lock(this) for the whole pass, including the broadcasts.
    /// </summary>
    class SqlLiveDataSource : ILiveDataSource
    {
        // This event is raised when a subscription item value changes.
        public event ItemChangedHandler ItemChanged;

        // Watchdog thread interval.
        private const int _watchDogThreadInterval = 100; // milliseconds

        // This interval is used when closing watchdog thread to give it time to terminate normally.
        private const int _closeWaitInterval = 10; // milliseconds

        // This timeout will be used when closing watchdog thread to give it time to terminate normally.
        // If this timeout expires, watchdog thread will be aborted.
        private const int _closeWaitTimeout = 10; // seconds

        // This is the source configuration.
        private SqlLiveDataConfigurationElement _configurationElement;

        // Database connection.
        private DbConnection _dbConnection;

        // This map contains subscription items organized by read path.
        private SubscriptionItemMap _map = new SubscriptionItemMap();

        // Watchdog thread. 
        private Thread _watchDogThread;

        // This event is signalled when shutdown is started.
        private EventWaitHandle _shutDown = new EventWaitHandle(false, EventResetMode.ManualReset);

        // Flag set when connection is open.
        private bool _isOpen = false;

        // Time of last attempt to re-open the connection.
        private DateTime _lastOpenAttempt;

        #region Live data source members

        /// <summary>
        /// Expects configurationElement to be a SqlLiveDataConfigurationElement, because every
        /// later member reads _configurationElement without a null check. Open does not report a
        /// failed connection: InternalOpen only logs it, and the watchdog is started anyway so that
        /// the first refresh sees the closed or missing connection and runs the reset-and-reopen
        /// path.
        /// </summary>
        public void Open(
            System.Configuration.ConfigurationElement configurationElement,
            IDataSourceConfigurationSection configurationSection)
        {
            // The as cast gives null for any other element type, and the trace call on the next
            // line then throws NullReferenceException before a connection or thread is created.
            _configurationElement = configurationElement as SqlLiveDataConfigurationElement;
            TraceUtil.Verbose("Open: data source {0}", _configurationElement.Name);
            // Must run before the thread starts so that _dbConnection and _isOpen are already set
            // when the first refresh looks at them.
            InternalOpen();
            TraceUtil.Info("Open: data source {0}, starting watchdog thread", _configurationElement.Name);
            // A new Thread is a foreground thread by default, so it keeps the process alive until
            // Close signals _shutDown.
            _watchDogThread = new Thread(WatchDogThread);
            _watchDogThread.Start();
            TraceUtil.Verbose("Open: data source {0} success", _configurationElement.Name);
        }

        /// <summary>
        /// Wakes every 100 ms through the timed WaitOne and runs a refresh once UpdateRate
        /// milliseconds have passed since the last one ended. For example, with UpdateRate 250 the
        /// checks at about 100 and 200 ms do nothing and the one at about 300 ms refreshes. Timing
        /// therefore has 100 ms granularity, and a slow refresh stretches the period. WaitOne
        /// returns true as soon as _shutDown is set, which ends the loop.
        /// </summary>
        private void WatchDogThread()
        {
            TraceUtil.Info("WatchDogThread: data source {0}", _configurationElement.Name);

            DateTime myRefreshTime = DateTime.UtcNow;
            while (!_shutDown.WaitOne(_watchDogThreadInterval, false))
            {
                // UpdateRate is taken as milliseconds here; the elapsed time is measured from
                // myRefreshTime, which is reset after each refresh finishes.
                if (DateTime.UtcNow.Subtract(myRefreshTime) >= TimeSpan.FromMilliseconds(_configurationElement.UpdateRate))
                {
                    RefreshSubscriptionItems();
                    myRefreshTime = DateTime.UtcNow;
                }
            }

            TraceUtil.Info("WatchDogThread: data source {0} done", _configurationElement.Name);
        }

        /// <summary>
        /// Builds a new connection object on each call and replaces _dbConnection with it. All of
        /// this runs under lock(this), so Subscribe, Unsubscribe and the read inside
        /// RefreshSubscriptionItems never see _isOpen half updated.
        /// </summary>
        private void InternalOpen()
        {
            TraceUtil.Verbose("InternalOpen: data source {0}", _configurationElement.Name);

            // Open database connection.
            lock (this)
            {
                DbProviderFactory factory;

                try
                {
                    // GetFactory throws when the invariant name is not registered. In that case
                    // the catch below returns before _dbConnection is replaced, so the previous
                    // connection object, if any, stays in place.
                    factory = DbProviderFactories.GetFactory(_configurationElement.SqlProviderInvariantName);
                    _dbConnection = factory.CreateConnection();
                    _dbConnection.ConnectionString = _configurationElement.ConnectionString;
                    // If Open throws, _dbConnection already refers to the new unopened object,
                    // whose state is Closed. The next refresh sees that state and starts another
                    // reset, so failures turn into retries spaced by ResetTimeout.
                    _dbConnection.Open();
                }
                catch (Exception exc)
                {
                    // _isOpen stays at its previous value. After InternalClose that value is
                    // false, so Subscribe is refused and no read runs until an open succeeds.
                    TraceUtil.Warning("InternalOpen: data source {0}, cannot open database connection, provider {1}, error {2}",
                        _configurationElement.Name,
                        _configurationElement.SqlProviderInvariantName,
                        exc.ToString());

                    // Do not throw so that data source will not be failed.
                    return;
                }

                // Remember that connection is open.
                _isOpen = true;
            }

            // This trace is also written when the catch above returned early, because that return
            // leaves only the lock block and the method continues here.
            TraceUtil.Verbose("InternalOpen: data source {0} success", _configurationElement.Name);
        }

        /// <summary>
        /// Stops the watchdog, then closes the connection. The finally block closes the connection
        /// even if Join or Abort throws. Calling Close before Open has started the thread is
        /// covered by the null check in the loop condition.
        /// </summary>
        public void Close()
        {
            TraceUtil.Verbose("Close: data source {0}", _configurationElement.Name);
            // _shutDown is manual-reset, so it stays signalled. This ends the watchdog loop and
            // also cuts short a pending ResetTimeout wait inside RefreshSubscriptionItems, which
            // then skips the reopen.
            _shutDown.Set();
            DateTime myStart = DateTime.UtcNow;
            try
            {
                // Polls Join in 10 ms steps instead of blocking, so the elapsed time can be
                // checked against _closeWaitTimeout between attempts.
                while (_watchDogThread != null && !_watchDogThread.Join(_closeWaitInterval))
                {
                    // new TimeSpan(0, 0, 10) is ten seconds, so abort is used only after about a
                    // thousand 10 ms Join attempts have failed.
                    if (DateTime.UtcNow.Subtract(myStart) >= new TimeSpan(0, 0, _closeWaitTimeout))
                    {
                        TraceUtil.Warning("Close: data source {0}, have to abort watchdog thread, has been waiting {1} sec",
                            _configurationElement.Name, _closeWaitTimeout);
                        _watchDogThread.Abort();
                        break;
                    }
                }
            }
            finally
            {
                InternalClose();
            }
            TraceUtil.Verbose("Close: data source {0} done", _configurationElement.Name);
        }

        /// <summary>
        /// Clears _isOpen first under lock(this), so later Subscribe and Unsubscribe calls are
        /// refused and RefreshSubscriptionItems skips its read. Then it closes the connection under
        /// the connection lock, so a query already running in ReadSubscriptionItems, Read or Write
        /// finishes before Close runs.
        /// </summary>
        private void InternalClose()
        {
            TraceUtil.Verbose("InternalClose: data source {0}", _configurationElement.Name);

            // Close database connection.
            lock (this)
            {
                // The connection object is not set to null. Its state becomes Closed, which is
                // what RefreshSubscriptionItems checks to decide that a reset is needed.
                _isOpen = false;
                if (_dbConnection != null)
                {
                    lock (_dbConnection)
                    {
                        try
                        {
                            _dbConnection.Close();
                        }
                        catch (Exception exc)
                        {
                            // A failure to close is logged at Info level and swallowed, so Close
                            // and the reset path always go on.
                            TraceUtil.Info("InternalClose: data source {0}, error {1}",
                                _configurationElement.Name, exc.Message);
                        }
                    }
                }
            }

            TraceUtil.Verbose("InternalClose: data source {0} done", _configurationElement.Name);
        }

        /// <summary>
        /// Puts every item that is not yet Reset into the Reset state, with a null Value and an
        /// empty description, and queues one event per subscription. Items that are already Reset
        /// are skipped, so repeated reset cycles while the database stays down send nothing new.
        /// For example, with 3 items of 2 subscriptions each, one of them already Reset, this
        /// raises 4 events.
        /// </summary>
        private void NotifyReset()
        {
            TraceUtil.Verbose("NotifyReset: data source {0}", _configurationElement.Name);

            // Mark all subscription items as reset.
            DateTime myTimeStamp = DateTime.UtcNow;  // all values will have same timestamp which is the time reset was detected.

            // Have to do it in 2 steps since raising ItemChanged event while iterating map is not legal.
            var myList = new List<ItemChangedEventArgs>();
            // The _map lock keeps Subscribe and Unsubscribe from changing the collection while it
            // is enumerated; each item is also locked because readers snapshot Value and status
            // under that item lock.
            lock (_map)
            {
                foreach (var item in _map.Values)
                {
                    lock (item)
                    {
                        // This status check is what makes the method idempotent across consecutive
                        // failed reconnect attempts.
                        if (item.ItemStatusCode != ItemStatusCode.Reset)
                        {
                            // Clearing Value matters later: ReadSubscriptionItems treats a null
                            // Value as "publish the next non-null read unconditionally", so every
                            // item is re-sent once the connection returns.
                            item.Value = null;
                            item.ItemStatusCode = ItemStatusCode.Reset;
                            item.DataSourceErrorDescription = String.Empty;
                            // Subscriptions gets its own lock because Subscribe and Unsubscribe
                            // change it through the map while this loop enumerates it.
                            lock (item.Subscriptions)
                            {
                                foreach (var subscription in item.Subscriptions)
                                {
                                    myList.Add(
                                        new ItemChangedEventArgs()
                                        {
                                            DataSourceName = _configurationElement.Name,
                                            BatchId = subscription.BatchId,
                                            ItemId = subscription.ItemId,
                                            Timestamp = myTimeStamp,
                                            ItemStatus = item.ItemStatusCode
                                        });

                                }
                            }
                        }
                    }
                }
            }

            // Raised only after all locks are released, so handlers run without holding _map or
            // item locks. Every event in one reset carries the same timestamp, taken when the
            // reset was detected.
            foreach (var data in myList)
            {
                TraceUtil.Verbose("NotifyReset: data source {0}, calling reset for item {1}, data source {2}, batchId {3}",
                    _configurationElement.Name, data.ItemId, data.DataSourceName, data.BatchId);
                // Notify connected clients.
                ItemChanged(this, data);
            }

            TraceUtil.Verbose("NotifyReset: data source {0} done", _configurationElement.Name);
        }

        /// <summary>
        /// Works in two phases. First it turns the map keys (the read paths, which are SQL select
        /// text) into one or more query strings under the _map lock. Then it runs each query under
        /// the connection lock, updates item value and status, and collects the items that changed,
        /// raising ItemChanged only after every query has run. It is called only from
        /// RefreshSubscriptionItems while lock(this) is held and _isOpen is true.
        /// </summary>
        private void ReadSubscriptionItems()
        {
            TraceUtil.Verbose("ReadSubscriptionItems: data source {0}", _configurationElement.Name);

            // This check only writes a trace. In the shown flow the method is reached only when
            // _isOpen is true, which InternalOpen sets only after assigning and opening a
            // connection.
            if (_dbConnection == null)
            {
                // Connection was never opened
                TraceUtil.Verbose("ReadSubscriptionItems: data source {0}, connection was never opened, no items to read",
                    _configurationElement.Name);
            }

            // Prepare query statements.
            StringBuilder myStatement = new StringBuilder();
            // Holds the items whose selects are in myStatement, in the same order, because result
            // sets are later matched to items by position.
            List<SqlLiveDataItem> myItemsToRead = new List<SqlLiveDataItem>();
            // The following list will contain queries to execute and the items associated with them.
            // Each query may be a batch of selects or a single select.
            var myQueries = new List<KeyValuePair<string, List<SqlLiveDataItem>>>();
            // With BatchSelects, selects are packed into one statement separated by QueryDelimiter
            // until the next one would not fit in MaxQueryLength. For example, with limit 100,
            // delimiter ";" and three 40-character selects, the first two make 41 and then 82
            // characters. The third needs 122, which exceeds 99, so it starts a second query. The
            // result is two queries, with two items and one item.
            lock (_map)
            {
                int myIndex = 0;
                foreach (var item in _map.Keys)
                {
                    if (_configurationElement.BatchSelects)
                    {
                        // Batch of selects.
                        bool myNewBatch;
                        // Subtracting the delimiter length reserves room for the delimiter
                        // appended after the item, so the finished statement, delimiter included,
                        // stays within MaxQueryLength.
                        if (myStatement.Length + item.Length <= _configurationElement.MaxQueryLength - _configurationElement.QueryDelimiter.Length)
                        {
                            myStatement.Append(item);
                            myStatement.Append(_configurationElement.QueryDelimiter);
                            myItemsToRead.Add(_map[item]);
                            myNewBatch = false;
                        }
                        else
                        {
                            myNewBatch = true;
                        }
                        // Flushes the current batch either when the item did not fit, or when this
                        // is the last key, so the final batch goes out with the item already in
                        // it.
                        if (myNewBatch || myIndex == _map.Keys.Count - 1)
                        {
                            // Need a new batch of selects.
                            myQueries.Add(new KeyValuePair<string, List<SqlLiveDataItem>>
                                (myStatement.ToString(), myItemsToRead));
                            // The statement restarts with the current item because on overflow
                            // that item did not make it into the flushed batch.
                            myStatement = new StringBuilder(item);
                            myStatement.Append(_configurationElement.QueryDelimiter);
                            myItemsToRead = new List<SqlLiveDataItem>();
                            // On overflow, the item that did not fit becomes the first member of
                            // the new batch. On a last-key flush the item is already in the
                            // flushed list, so the new list stays empty and the final check after
                            // the loop adds nothing.
                            if (myNewBatch)
                            {
                                myItemsToRead.Add(_map[item]);
                            }
                        }
                    }
                    else
                    {
                        // One select per query.
                        var myList = new List<SqlLiveDataItem>();
                        // Without batching, each query is exactly one read path with no delimiter
                        // and maps to a single item.
                        myList.Add(_map[item]);
                        myQueries.Add(new KeyValuePair<string, List<SqlLiveDataItem>>(item, myList));
                    }
                    myIndex++;
                }
                // Add the last query
                if (myItemsToRead.Count > 0)
                {
                    // Catches a batch started by the last key's overflow, which the loop itself
                    // never flushes.
                    myQueries.Add(new KeyValuePair<string, List<SqlLiveDataItem>>
                        (myStatement.ToString(), myItemsToRead));
                }
            }

            // Send the queries and read the data.
            {
                // Collects every item whose value or status changed in this pass, across all
                // queries, so broadcasting can happen after the connection lock is released.
                var myItemsChanged = new List<SqlLiveDataItem>();
                // Each query has its own try block, so an exception marks only that query's items
                // Bad and the remaining queries still run.
                foreach (var querypair in myQueries)
                {
                    try
                    {
                        // The connection lock serializes this command with InternalClose, Read and
                        // Write, which all lock the same connection object.
                        lock (_dbConnection)
                        {
                            // A connection that is not open skips the query silently and leaves
                            // its items unchanged; the next refresh sees the connection state and
                            // runs the reset path.
                            if (_dbConnection.State == System.Data.ConnectionState.Open)
                            {
                                var myCommand = _dbConnection.CreateCommand();
                                myCommand.CommandText = querypair.Key;
                                using (myCommand)
                                using (var myReader = myCommand.ExecuteReader())
                                {
                                    // r counts result sets, and the nth result set is taken to
                                    // belong to querypair.Value[n], so the provider must return
                                    // one result set per select in statement order. If there are
                                    // more result sets than items, the index lookup throws and the
                                    // catch below marks every item of this query Bad.
                                    int r = 0;
                                    do 
                                    {
                                        // Only the first column of the first row of each result
                                        // set is used; further rows and columns are ignored.
                                        var item = querypair.Value[r]; // this is for error logging
                                        lock (item)
                                        {
                                            // An empty result set leaves the item Bad with a "no
                                            // row" description.
                                            if (myReader.HasRows)
                                            {
                                                // This path sets Bad and queues the item on every
                                                // pass, with no status check, so the same error is
                                                // broadcast on each refresh while it lasts.
                                                if (!myReader.Read())
                                                {
                                                    item.ItemStatusCode = ItemStatusCode.Bad;
                                                    item.DataSourceErrorDescription = "Read() returned false for item " + item.ItemReadPath;
                                                    myItemsChanged.Add(item);  // so that error is broadcasted
                                                }
                                                else
                                                {
                                                    try
                                                    {

                                                        // If item was bad and is suddenly good, need to update it so that connections will be notified.
                                                        if (item.ItemStatusCode != ItemStatusCode.Good || item.Value == null)
                                                        {
                                                            if (!myReader.IsDBNull(0))
                                                            {
                                                                // New value read.
                                                                if (item.ItemTypeCode == TypeCode.Boolean)
                                                                {
                                                                    // Boolean items are always converted by
                                                                    // BooleanFromIntegerOrDecimal, whatever column type
                                                                    // the provider returns.
                                                                    item.Value = TypedValue.BooleanFromIntegerOrDecimal(myReader[0]);
                                                                }
                                                                else
                                                                {
                                                                    // Decimal columns use the decimal constructor; every
                                                                    // other runtime type goes through the general
                                                                    // constructor with Strict conversion. A conversion
                                                                    // that throws lands in the catch below and marks the
                                                                    // item Bad.
                                                                    if (myReader[0].GetType() == typeof(Decimal))
                                                                    {
                                                                        item.Value = new TypedValue((decimal)myReader[0], item.ItemTypeCode);
                                                                    }
                                                                    else
                                                                    {
                                                                        item.Value = new TypedValue(myReader[0], item.ItemTypeCode, TypedValueConversion.Strict);
                                                                    }
                                                                }
                                                                // DataSourceErrorDescription is not cleared here,
                                                                // but broadcasts include it only when the status is
                                                                // Bad, so a stale description is never sent with
                                                                // Good.
                                                                item.ItemStatusCode = ItemStatusCode.Good;
                                                                myItemsChanged.Add(item);
                                                            }
                                                            else if (item.ItemStatusCode != ItemStatusCode.Bad)
                                                            {
                                                                item.ItemStatusCode = ItemStatusCode.Bad;
                                                                item.DataSourceErrorDescription = "Value is NULL";
                                                                myItemsChanged.Add(item);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Do we have a new value or the same value?
                                                            if (myReader.IsDBNull(0))
                                                            {
                                                                item.ItemStatusCode = ItemStatusCode.Bad;
                                                                item.DataSourceErrorDescription = "Value is NULL";
                                                                myItemsChanged.Add(item);
                                                            }
                                                            else
                                                            {
                                                                // Converted the same way as in the branch above, so
                                                                // that the equality and deadband checks compare
                                                                // values of the same kind.
                                                                TypedValue myNewValue;
                                                                if (item.ItemTypeCode == TypeCode.Boolean)
                                                                {
                                                                    myNewValue = TypedValue.BooleanFromIntegerOrDecimal(myReader[0]);
                                                                }
                                                                else
                                                                {
                                                                    if (myReader[0].GetType() == typeof(Decimal))
                                                                    {
                                                                        myNewValue = new TypedValue((decimal)myReader[0], item.ItemTypeCode);
                                                                    }
                                                                    else
                                                                    {
                                                                        myNewValue = new TypedValue(myReader[0], item.ItemTypeCode, TypedValueConversion.Strict);
                                                                    }
                                                                }

                                                                // Set once the deadband path has decided, so the
                                                                // equality check below does not publish a value that
                                                                // the deadband has already rejected.
                                                                bool myValueHandled = false;
                                                                if (item.ItemTypeCode == TypeCode.Single ||
                                                                    item.ItemTypeCode == TypeCode.Double)
                                                                {
                                                                    // AnalogDeadband is a percentage of the last
                                                                    // published value, and 0.0 turns the deadband off.
                                                                    // For example, with a deadband of 2 and a stored
                                                                    // 200, a read of 203 gives |(200 - 203) / 200 * 100|
                                                                    // = 1.5 and is ignored, while 204 gives 2.0 and is
                                                                    // published. The comparison is always against the
                                                                    // last published value, so slow drift builds up
                                                                    // until it crosses the threshold.
                                                                    if (_configurationElement.AnalogDeadband != 0.0)
                                                                    {
                                                                        // Check if value changes more than deadband.
                                                                        if (item.ItemStatusCode == ItemStatusCode.Good &&
                                                                            item.Value != null &&
                                                                            (item.Value.TypeCode == TypeCode.Single ||
                                                                             item.Value.TypeCode == TypeCode.Double))
                                                                        {
                                                                            try
                                                                            {
                                                                                double myCurrentDoubleValue = item.Value.ToDouble();
                                                                                double myNewDoubleValue = myNewValue.ToDouble();
                                                                                if (Math.Abs((myCurrentDoubleValue - myNewDoubleValue) / myCurrentDoubleValue * 100.0) >= _configurationElement.AnalogDeadband)
                                                                                {
                                                                                    // Outside of deadband.
                                                                                    item.Value = myNewValue;
                                                                                    item.ItemStatusCode = ItemStatusCode.Good;
                                                                                    myItemsChanged.Add(item);
                                                                                }
                                                                                else
                                                                                {
                                                                                    // Within deadband.
                                                                                    TraceUtil.Verbose("ReadSubscriptionItems: data source {0}, item change ({1}) does not exceed deadband, ignored",
                                                                                        _configurationElement.Name,
                                                                                        item.ItemReadPath);
                                                                                }
                                                                            }
                                                                            catch (Exception exc)
                                                                            {
                                                                                TraceUtil.Warning("ReadSubscriptionItems: data source {0}, item ({1}), cannot check deadband, {2}",
                                                                                    _configurationElement.Name, item.ItemReadPath, exc.Message);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            // This is the first value after data source opened or after error. Set value.
                                                                            item.Value = myNewValue;
                                                                            item.ItemStatusCode = ItemStatusCode.Good;
                                                                            myItemsChanged.Add(item);
                                                                        }
                                                                        myValueHandled = true;
                                                                    }
                                                                }

                                                                // If status of item is GOOD, check if values are equal.
                                                                if (!myValueHandled &&
                                                                    (item.Value == null ||
                                                                        !item.Value.Equals(myNewValue)))
                                                                {
                                                                    item.Value = myNewValue;
                                                                    item.ItemStatusCode = ItemStatusCode.Good;
                                                                    myItemsChanged.Add(item);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    catch (Exception exc)
                                                    {
                                                        // Conversion or deadband arithmetic that throws
                                                        // marks the item Bad once; later failures on an item
                                                        // that is already Bad are only logged.
                                                        TraceUtil.Error("ReadSubscriptionItems: data source {0}, cannot update item {1}, error {2}.",
                                                            _configurationElement.Name, item.ItemReadPath, exc.Message);
                                                        if (item.ItemStatusCode != ItemStatusCode.Bad)
                                                        {
                                                            item.ItemStatusCode = ItemStatusCode.Bad;
                                                            item.DataSourceErrorDescription = "Cannot convert value for item " + item.ItemReadPath;
                                                            myItemsChanged.Add(item);
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Guarded by the status check, so an item that keeps
                                                // returning no rows is broadcast once, while the
                                                // warning below is logged on every pass.
                                                if (item.ItemStatusCode != ItemStatusCode.Bad)
                                                {
                                                    item.ItemStatusCode = ItemStatusCode.Bad;
                                                    item.DataSourceErrorDescription = "No row returned for item " + item.ItemReadPath;
                                                    myItemsChanged.Add(item);
                                                }
                                                TraceUtil.Warning("ReadSubscriptionItems: data source {0}, reading {1} returned no rows",
                                                    _configurationElement.Name, querypair.Value[r].ItemReadPath);
                                            }
                                        }
                                        // Advances to the next item before NextResult moves the
                                        // reader to the next result set; the loop ends when there
                                        // are no more result sets.
                                        r++;
                                    } while (myReader.NextResult());
                                        // If there is another data result set, it is assumed that it is another read for another item.
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // Any exception from running the query or reading its results marks every
                        // item of the query Bad that is not already Bad. This includes items whose
                        // result sets were handled before the failure.
                        TraceUtil.Error("ReadSubscriptionItems: data source {0}, error {1}. Query: {2}",
                            _configurationElement.Name, exc.Message, querypair.Key);
                        // Mark items read by this query when all items read as bad.
                        for (int i = 0; i < querypair.Value.Count; i++)
                        {
                            // Items are locked one at a time while their status is set, in the
                            // same way as in the main read loop.
                            var item = querypair.Value[i];
                            lock (item)
                            {
                                if (item.ItemStatusCode != ItemStatusCode.Bad)
                                {
                                    item.ItemStatusCode = ItemStatusCode.Bad;
                                    item.DataSourceErrorDescription = String.Format("SQL query error, datasource {0}. See server error log.",
                                        _configurationElement.Name);
                                    myItemsChanged.Add(item);
                                }
                            }
                        }
                        continue; // The other queries still run, so one failing query does not leave their items stale.
                    }
                }

                // Broadcast changes.
                if (myItemsChanged.Count > 0)
                {
                    TraceUtil.Verbose("ReadSubscriptionItems: data source {0} calling ItemChanged for {1} items",
                        _configurationElement.Name, myItemsChanged.Count);
                    // A single timestamp taken after all queries have run is stamped on every
                    // event of this pass.
                    DateTime myRefreshTime = DateTime.UtcNow;
                    foreach (var item in myItemsChanged)
                    {
                        // Prepare broadcast list.
                        var messages = new List<ItemChangedEventArgs>();
                        // The Value reference, status and description are snapshot under the item
                        // lock, so each message is consistent even if another thread touches the
                        // item before the event is raised.
                        lock (item)
                        {
                            lock (item.Subscriptions)
                            {
                                foreach (var subscription in item.Subscriptions)
                                {
                                    ItemChangedEventArgs data;
                                    messages.Add(
                                        data = new ItemChangedEventArgs()
                                        {
                                            ItemId = subscription.ItemId,
                                            BatchId = subscription.BatchId,
                                            DataSourceName = _configurationElement.Name,
                                            Timestamp = myRefreshTime,
                                            Value = item.Value,
                                            ItemStatus = item.ItemStatusCode,
                                            DataSourceErrorDescription = item.ItemStatusCode == ItemStatusCode.Bad ? item.DataSourceErrorDescription : null
                                        });
                                }
                            }
                        }
                        // Broadcast.
                        foreach (var message in messages)
                        {
                            // Raised outside the item and Subscriptions locks, but still inside
                            // the lock(this) that RefreshSubscriptionItems holds.
                            ItemChanged(this, message);
                        }
                    }
                }

                TraceUtil.Verbose("ReadSubscriptionItems: data source {0} done", _configurationElement.Name);
            }
        }

        /// <summary>
        /// Runs on the watchdog thread. When the connection is missing, broken or closed, it sends
        /// Reset to every item, closes the connection, and waits whatever remains of ResetTimeout
        /// since the last reopen attempt before trying again. For example, with ResetTimeout 5 and
        /// the last attempt 2 s ago it waits 3000 ms; if the last attempt was 7 s ago the negative
        /// remainder is clamped to 0. _lastOpenAttempt starts at DateTime.MinValue and Open does
        /// not set it, so the first reconnect runs immediately.
        /// </summary>
        public void RefreshSubscriptionItems()
        {
            TraceUtil.Verbose("RefreshSubscriptionItems: data source {0}", _configurationElement.Name);

            if (_dbConnection == null || _dbConnection.State == System.Data.ConnectionState.Broken || _dbConnection.State == System.Data.ConnectionState.Closed)
            {
                // Reset and re-open.
                TraceUtil.Warning("RefreshSubscriptionItems: data source {0}, reset required",
                    _configurationElement.Name);
                NotifyReset();
                InternalClose();

                // Calculate wait time.
                DateTime myNow = DateTime.UtcNow;
                // ResetTimeout is in seconds and is turned into milliseconds here.
                double myResetTimeoutMs = _configurationElement.ResetTimeout * 1000.0;
                TimeSpan myInterval = myNow.Subtract(_lastOpenAttempt);
                double myWait = myResetTimeoutMs - myInterval.TotalMilliseconds;
                if (myWait < 0)
                {
                    myWait = 0;
                }  

                // Wait reset timeout and try to re-open connection.
                TraceUtil.Info(
                    "RefreshSubscriptionItems: data source {0} - will wait for {1} ms before re-opening",
                    _configurationElement.Name,
                    myWait);
                // This wait blocks the watchdog thread, so no reads happen during it. A shutdown
                // signal ends the wait early and the reopen is skipped.
                if (!_shutDown.WaitOne((int)(myWait), false))
                {
                    // Stamped before InternalOpen so that the next reset waits a full ResetTimeout
                    // from this attempt, whether it succeeds or fails.
                    _lastOpenAttempt = DateTime.UtcNow;
                    InternalOpen();
                }
                TraceUtil.Info("RefreshSubscriptionItems: data source {0} reset complete", _configurationElement.Name);
            }

            // Holding lock(this) for the whole read and broadcast keeps InternalClose, Subscribe
            // and Unsubscribe from running mid-pass. A failed reopen leaves _isOpen false and
            // skips the read.
            lock (this)
            {
                if (_isOpen)
                {
                    ReadSubscriptionItems();
                }
            }
            TraceUtil.Verbose("RefreshSubscriptionItems: data source {0} done", _configurationElement.Name);
        }


        /// <summary>
        /// Returns false only when the source is closed; otherwise it returns true and immediately
        /// raises one ItemChanged for this subscriber. The event is raised on the caller's thread
        /// while lock(this) is held. A new item gets Configuring status until the next refresh sets
        /// its real state.
        /// </summary>
        public bool Subscribe(
            Guid batchId,
            Guid itemId,
            String itemPath,
            TypeCode itemTypeCode)
        {
            TraceUtil.Verbose("Subscribe: data source {0}, batch {1}, itemId {2}, itemPath {3}", 
                _configurationElement.Name, batchId, itemId, itemPath);

            lock (this)
            {
                // Check if connection is open
                if (!_isOpen)
                {
                    TraceUtil.Verbose("Subscribe: data source {0}, batch {1}, itemId {2}, itemPath {3} failed, data source is closed",
                        _configurationElement.Name, batchId, itemId, itemPath);
                    return false;
                }

                SqlLiveDataItem myItem;
                if (_map.AddItemSubscription(batchId, itemId, itemPath, itemTypeCode, out myItem))
                {
                    // Item is new.
                    // Notify subscriber that the item status is configuring.
                    TraceUtil.Verbose("Subscribe: data source {0}, batch {1}, itemId {2}, itemPath {3} - adding new item to subscription",
                        _configurationElement.Name, batchId, itemId, itemPath);
                    // The first read finds a non-Good status and therefore publishes the real
                    // value, or the error, to every subscriber.
                    myItem.ItemStatusCode = ItemStatusCode.Configuring;
                    UpdateDispatcherItem(batchId, itemId, myItem);
                }
                else
                {
                    // Item already in subscription.
                    // Notify subscriber of the current item status.
                    TraceUtil.Verbose("Subscribe:  data source {0}, batch {1}, itemId {2}, itemPath {3} - the item is already on subscription",
                        _configurationElement.Name, batchId, itemId, itemPath);
                    // A linear scan for the item with an ordinal read-path match; if several
                    // matched, the last one would win. When nothing is found, only a warning is
                    // logged, no event is sent, and the method still returns true.
                    SqlLiveDataItem item = null;
                    lock (_map)
                    {
                        foreach (var dsItem in _map.Values)
                        {
                            if (dsItem.ItemReadPath.Equals(itemPath, StringComparison.Ordinal))
                            {
                                item = dsItem;
                            }
                        }
                    }
                    if (item != null)
                    {
                        UpdateDispatcherItem(batchId, itemId, item);
                    }
                    else
                    {
                        TraceUtil.Warning("Subscribe: data source {0}, batch {1}, itemId {2}, itemPath {3} - internal error - cannot find subscription item to perform instant update",
                        _configurationElement.Name, batchId, itemId, itemPath);
                    }
                }
            }
            TraceUtil.Verbose("Subscribe: data item {0} batch {1}, itemId {2}, itemPath {3} done",
                _configurationElement.Name, batchId, itemId, itemPath);
            return true;
        }

        /// <summary>
        /// Builds one event for a single subscriber from a snapshot of the item taken under its
        /// lock, then raises it after releasing that lock. The error description is included only
        /// when the status is Bad, matching the broadcasts in ReadSubscriptionItems.
        /// </summary>
        private void UpdateDispatcherItem(
            Guid batchId,
            Guid itemId,
            SqlLiveDataItem item)
        {
            ItemChangedEventArgs data;
            lock (item)
            {
               data = 
                   new ItemChangedEventArgs()
                   {
                       ItemId = itemId,
                       BatchId = batchId,
                       DataSourceName = _configurationElement.Name,
                       Timestamp = DateTime.UtcNow,
                       Value = item.Value,
                       ItemStatus = item.ItemStatusCode,
                       DataSourceErrorDescription = item.ItemStatusCode == ItemStatusCode.Bad ? item.DataSourceErrorDescription : null
                   };
            }

            // Notify dispatcher.
            ItemChanged(this, data);
        }

        /// <summary>
        /// Does nothing, apart from a trace, while the source is closed; otherwise it removes the
        /// subscription from the map under lock(this), so the change cannot land in the middle of a
        /// refresh pass.
        /// </summary>
        public void Unsubscribe(
            Guid batchId,
            Guid itemId,
            string itemPath)
        {
            TraceUtil.Verbose("Unsubscribe: data source {0}, batch {1}, itemId {2}", _configurationElement.Name, batchId, itemId);

            lock (this)
            {
                // Check if connection is open.
                if (!_isOpen)
                {
                    TraceUtil.Verbose("Unsubscribe: data source {0}, batch {1}, itemId {2} failed, data source is already closed",
                       _configurationElement.Name, batchId, itemId);
                    return;
                }

                _map.RemoveItemSubscription(batchId, itemId, itemPath);
            }

            TraceUtil.Verbose("Unsubscribe: data source {0}, batch {1}, itemId {2} done", _configurationElement.Name, batchId, itemId);
        }

        /// <summary>
        /// Dispose simply runs the full Close sequence: signal shutdown, join or abort the thread,
        /// then close the connection.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Reads _map.Count without taking the _map lock, so the value may be out of date while
        /// Subscribe, Unsubscribe or a refresh changes the map.
        /// </summary>
        public int TotalSubscriptionItems
        {
            get 
            {
                return _map.Count;
            }
        }

        #endregion

        #region Direct read and write items. Used for testing and debugging only.

        // Read an item.
        // Reading is performed synchronously bypassing client session timeout.
        // If client times out, the item will be completed later.
        public MisaLio.Common.Dto.LiveData.SyncReadResponseItem Read(string itemPath, TypeCode itemTypeCode)
        {
            // Runs itemPath as a query on the caller's thread, bypassing the subscription map and
            // item state, and converts the first column of the first row with the same rules as
            // the refresh. Every failure is reported through ErrorDescription instead of an
            // exception. If Read() returns false, only a warning is logged and the response is
            // returned without a value or description.
            TraceUtil.Verbose("Read: data source {0}, itemPath {1}", _configurationElement.Name, itemPath);

            var response = new MisaLio.Common.Dto.LiveData.SyncReadResponseItem();

            if (_dbConnection != null)
            {
                DbConnection connection;
                // Locks the connection object referenced at this moment, which serializes the
                // command with the watchdog's reads and with InternalClose.
                lock (connection = _dbConnection)
                {
                    try
                    {
                        // A closed or broken connection is reported as an error; this method never
                        // reopens the connection, since only the watchdog does that.
                        if (_dbConnection.State == System.Data.ConnectionState.Open)
                        {
                            var myCommand = _dbConnection.CreateCommand();
                            myCommand.CommandText = itemPath;
                            using (myCommand)
                            using (var myReader = myCommand.ExecuteReader())
                            {
                                // A query that returns no rows sets ErrorDescription instead of a
                                // value, unlike the subscription path, which marks the item Bad.
                                if (myReader.HasRows)
                                {
                                    if (!myReader.Read())
                                    {
                                        TraceUtil.Warning("Read: data source {0} reading {1} returned false",
                                                _configurationElement.Name, itemPath);
                                    }
                                    else
                                    {
                                        TraceUtil.Verbose("Read: data source {0}, itemPath {1} success",
                                            _configurationElement.Name, itemPath);
                                        // The conversion matches ReadSubscriptionItems, so a
                                        // direct read and a subscription give the same TypedValue
                                        // for the same column.
                                        if (itemTypeCode == TypeCode.Boolean)
                                        {
                                            return new MisaLio.Common.Dto.LiveData.SyncReadResponseItem()
                                            {
                                                Value = TypedValue.BooleanFromIntegerOrDecimal(myReader[0])
                                            };
                                        }
                                        else
                                        {
                                            if (myReader[0].GetType() == typeof(Decimal))
                                            {
                                                return new MisaLio.Common.Dto.LiveData.SyncReadResponseItem()
                                                {
                                                    Value = new TypedValue((decimal)myReader[0], itemTypeCode)
                                                };
                                            }
                                            else
                                            {
                                                return new MisaLio.Common.Dto.LiveData.SyncReadResponseItem()
                                                {
                                                    Value = new TypedValue(myReader[0], itemTypeCode, TypedValueConversion.Strict)
                                                };
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // This text is also written to the trace log as a warning.
                                    response.ErrorDescription = string.Format("Read: data source {0} reading {1} returned no rows",
                                            _configurationElement.Name, itemPath);
                                    TraceUtil.Warning(response.ErrorDescription);
                                }
                            }
                        }
                        else
                        {
                            response.ErrorDescription = String.Format("Read: data source {0}, itemPath {1} failed, data source is closed",
                                _configurationElement.Name, itemPath);
                            TraceUtil.Warning(response.ErrorDescription);
                        }
                    }
                    catch (Exception exc)
                    {
                        // The exception message, but not the stack trace, goes into the response
                        // and the error log.
                        response.ErrorDescription = String.Format("Read: data source {0}, itemPath {1} failed. Error {2}",
                            _configurationElement.Name, itemPath, exc.Message);
                        TraceUtil.Error(response.ErrorDescription);
                    }
                }
            }
            else
            {
                // _dbConnection is still null only while no open attempt has got past creating a
                // connection.
                response.ErrorDescription = String.Format("Read: data source {0}, itemPath {1} failed, data source was never opened",
                                _configurationElement.Name, itemPath);
                TraceUtil.Warning(response.ErrorDescription);
            }
            TraceUtil.Verbose("Read: data source {0}, itemPath {1} returns null", _configurationElement.Name, itemPath);
            return response;
        }

        // Write an item.
        // Writing is performed synchronously in current thread bypassing client session timeout.
        // If client times out, the write completion will be logged an ignored.
        public MisaLio.Common.Dto.LiveData.SyncWriteResponseItem Write(string itemPath, TypedValue value)
        {
            // Runs itemPath as a non-query after replacing its "($value)" token with the value's
            // text. For example, "UPDATE t SET v = ($value) WHERE id = 1" with 42 becomes "UPDATE
            // t SET v = 42 WHERE id = 1", because the parentheses are part of the token. Failures
            // are reported through ErrorDescription.
            TraceUtil.Verbose("Write: data source {0}, itemPath {1}", _configurationElement.Name, itemPath);

            var response = new MisaLio.Common.Dto.LiveData.SyncWriteResponseItem();

            if (_dbConnection != null)
            {
                DbConnection connection;
                // Uses the same connection lock as Read and the refresh, so a write never
                // interleaves with a running query.
                lock (connection = _dbConnection)
                {
                    try
                    {
                        if (_dbConnection.State == System.Data.ConnectionState.Open)
                        {
                            var myCommand = _dbConnection.CreateCommand();
                            // With UseZeroAndOneForBoolean, booleans are written as the literals 1
                            // and 0 instead of the text that ToString produces.
                            if (value.TypeCode == TypeCode.Boolean && _configurationElement.UseZeroAndOneForBoolean)
                            {
                                myCommand.CommandText = itemPath.Replace("($value)", value.BoolValue ? "1" : "0");
                            }
                            else
                            {
                                // Strings are wrapped in single quotes with embedded quotes
                                // doubled, so O'Neil becomes 'O''Neil'; all other types are
                                // inserted as their ToString text without quotes.
                                myCommand.CommandText = itemPath.Replace("($value)",
                                    value.TypeCode == TypeCode.String ? "'" + value.ToString().Replace("'", "''") + "'" : value.ToString());
                            }
                            // The command is disposed after executing; the affected row count from
                            // ExecuteNonQuery is not checked.
                            using (myCommand)
                                myCommand.ExecuteNonQuery();
                        }
                        else
                        {
                            response.ErrorDescription = String.Format("Write: data source {0}, itemPath {1} failed, data source is closed",
                                _configurationElement.Name, itemPath);
                            TraceUtil.Warning(response.ErrorDescription);
                        }
                    }
                    catch (Exception exc)
                    {
                        // A failure to execute the SQL is turned into ErrorDescription and logged
                        // as an error, so callers never see the exception.
                        response.ErrorDescription = String.Format("Write: data source {0}, itemPath {1} failed. Error {2}",
                            _configurationElement.Name, itemPath, exc.Message);
                        TraceUtil.Error(response.ErrorDescription);
                    }
                }
            }
            else
            {
                // Same never-opened case as in Read: no connection object exists yet, so nothing
                // is executed.
                response.ErrorDescription = String.Format("Write: data source {0}, itemPath {1} failed, data source was never opened",
                    _configurationElement.Name, itemPath);
                TraceUtil.Warning(response.ErrorDescription);
            }
            // This trace is written on every return path, including those that set
            // ErrorDescription.
            TraceUtil.Verbose("Write: data source {0}, itemPath {1} succeeded", _configurationElement.Name, itemPath);
            return response;
        }

        #endregion
    }
}
