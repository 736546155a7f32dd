using MisaLio.Common;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Expression;
using MisaLio.Server.Diagnostics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MisaLio.Server.LiveData
{
    /// <summary>
    /// Put a calculus on a live data request's response.
    /// </summary>
    public class LiveDataQuantifier
    {
        Dictionary<Guid, IVariable> _leaves;

        Dictionary<Guid, MuxItem> _muxItems;

        ICollection _queuedItems;

        /// <summary>
        /// Variables that may be referenced in expressions.
        /// </summary>
        private Dictionary<string, IVariable> _variables;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="muxItems">See <see cref="MisaLio.Server.LiveData.LiveDataQuantifier._muxItems"/></param>
        /// <param name="leafItems">See <see cref="MisaLio.Server.LiveData.LiveDataQuantifier._leaves"/></param>
        /// <param name="variables">Named variables</param>
        public LiveDataQuantifier(Dictionary<Guid, MuxItem> muxItems, Dictionary<Guid, IVariable> leafItems, Dictionary<string, IVariable> variables, ICollection queuedItems)
        {
            this._muxItems = muxItems;
            this._leaves = leafItems;
            this._variables = variables;
            this._queuedItems = queuedItems;
        }

        /// <summary>
        /// Called when a request for live data items has been responded.
        /// </summary>
        /// <param name="getLiveDataResult">Status of the response. <see cref="MisaLio.Common.Dto.LiveData.LiveDataResponseStatus"/></param>
        /// <param name="checkPointBytes">Checkpoints that indicate the request for each partition that was processed.</param>
        /// <param name="responseItems">Data returned in the response.</param>
        /// <returns>The number of dirty <see cref="MisaLio.Server.LiveData.MuxItem"/>s, the values of which have changed as a result of processing this response.</returns>
        public int QuantifyResults(int getLiveDataResult, byte[] checkPointBytes, LiveDataResponseItemList responseItems)
        {
            /* _leaves is a shared resource and should be locked appropriately */
            
            Dictionary<System.Guid, IVariable> variablesLocker = _leaves, muxItemsLocker = _leaves; // Shared resources (for locking)

            int dirtyCounter = 0;
            int itemCount = responseItems.Count, iItem = 0;
            while (true)
            {
                if (itemCount <= iItem)
                {
                    break;
                }
                DateTime timestamp = DateTime.MinValue;

                /* find the highest timestamp */
                foreach (LiveDataResponseItem item in responseItems)
                {
                    if (item.Timestamp > timestamp)
                    {
                        timestamp = item.Timestamp;
                    }
                }
                /* there should always be at least one item whose timestamp is other than the minvalue of DateTime */
                if (timestamp.Ticks == 0)
                {
                    timestamp = DateTime.UtcNow;
                    TraceUtil.Warning(global::ResourceStrings.LookupResource(21202), responseItems.Count);
                }
                Dictionary<Guid, LiveDataItemVariable> variableGroup = new Dictionary<Guid, LiveDataItemVariable>();

                DateTime currentGroupTimestamp = DateTime.MinValue;
                DateTime lastGoodCountedTs = DateTime.MinValue;
                Dictionary<Guid, MuxItem> itemGroup = null;

                bool lockInfo = false;
                try
                {
                    Monitor.Enter(variablesLocker, ref lockInfo);
                    foreach (LiveDataResponseItem item in responseItems)
                    {
                        if (currentGroupTimestamp == DateTime.MinValue || currentGroupTimestamp > item.Timestamp || ((item.Timestamp.Ticks - currentGroupTimestamp.Ticks) / (1000 * 10)) > 250 || variableGroup.ContainsKey(item.Id))
                        {
                            /* new group of items ... update group timestamp, process the items in the group, and start a new group */
                            /* Group items by timestamps so that we can apply formulas just once for all leaf items */
                            if (variableGroup.Count > 0)
                            {
                                dirtyCounter += this.QuantifyNodes(variableGroup.Values, lastGoodCountedTs, ref itemGroup);
                            }
                            variableGroup = new Dictionary<Guid, LiveDataItemVariable>();
                            currentGroupTimestamp = item.Timestamp;
                        }
                        lastGoodCountedTs = item.Timestamp;
                        LiveDataItemVariable variable = variablesLocker[item.Id] as LiveDataItemVariable;
                        variable.Status = item.ItemStatus;
                        if (variable.IsGood)
                        {
                            variable.Value = item.Value;
                        }
                        else
                        {
                            variable.Value = null;
                        }
                        variableGroup.Add(item.Id, variable);
                    }
                    if (variableGroup.Count > 0)
                    {
                        dirtyCounter += this.QuantifyNodes(variableGroup.Values, lastGoodCountedTs, ref itemGroup);
                    }
                    if (itemGroup != null)
                    {
                        dirtyCounter += this.QuantifyNodes(timestamp, itemGroup);
                    }
                }
                finally
                {
                    if (lockInfo)
                    {
                        Monitor.Exit(variablesLocker);
                    }
                }
                break;
            }
            if (getLiveDataResult != 0)
            {
                LiveDataCheckPointList list = new LiveDataCheckPointList();
                list.Deserialize(checkPointBytes);
                foreach (LiveDataCheckPoint checkpoint in list)
                { 
                    if (checkpoint.PartitionResponseStatus == 0 || checkpoint.PartitionResponseStatus == 2)
                    {
                        continue;
                    }
                    TraceUtil.Warning(global::ResourceStrings.LookupResource(21029), checkpoint.PartitionName, checkpoint.PartitionResponseStatus);
                    if (checkpoint.DataSourceNames == null)
                    {
                        TraceUtil.Error(global::ResourceStrings.LookupResource(21495), checkpoint.PartitionName, checkpoint.PartitionResponseStatus);
                        continue;
                    }
                    Dictionary<Guid, MuxItem> itemGroup = new Dictionary<Guid, MuxItem>();
                    bool lockInfo = false;
                    try
                    {
                        Monitor.Enter(muxItemsLocker = _leaves, ref lockInfo);
                        foreach (LiveDataItemVariable variable2 in _leaves.Values)
                        {
                            
                            if (!checkpoint.DataSourceNames.ContainsKey(variable2.RequestItem.DataSourceName))
                            {
                                continue;
                            }
                            variable2.Status = ItemStatusCode.Faulted;
                            foreach (Guid guid in variable2.MuxItemIds)
                            {
                                if (!itemGroup.ContainsKey(guid))
                                {
                                    MuxItem muxItem;
                                    _muxItems.TryGetValue(guid, out muxItem);
                                    if (muxItem != null)
                                    {
                                        itemGroup.Add(guid, muxItem);
                                    }
                                    else
                                    {
                                        TraceUtil.Warning(global::ResourceStrings.LookupResource(21383), variable2.Name, guid);
                                    }
                                }
                            }
                        }
                        dirtyCounter += this.QuantifyNodes(DateTime.UtcNow, itemGroup);
                        continue;
                    }
                    finally
                    {
                        if (lockInfo)
                        {
                            Monitor.Exit(muxItemsLocker);                            
                        }
                    }
                }
            }
            return dirtyCounter;
        }

        /// <summary>
        /// Update the <see cref="MisaLio.Server.LiveData.MuxItem"/>s to processed abnormal state, taking into account the <see cref="MisaLio.Common.ItemStatusCode"/> of data items.
        /// </summary>
        /// <param name="timestamp">A (nearly) unique timestamp that associates various state changes to a single moment</param>
        /// <param name="impactedItems"><see cref="MisaLio.Server.LiveData.MuxItem"/>s to be processed</param>
        int QuantifyNodes(DateTime timestamp, Dictionary<Guid, MuxItem> impactedItems)
        {
            int _dirtyCount = 0;
            TraceUtil.Verbose(global::ResourceStrings.LookupResource(21278), impactedItems.Count);
            bool locker = false;
            try
            {
                Monitor.Enter(_queuedItems, ref locker);
                foreach (MuxItem m in impactedItems.Values)
                {
                    m.OnFault(timestamp, _queuedItems);
                    _dirtyCount++;
                }
            }
            finally
            {
                if (locker)
                {
                    Monitor.Exit(_queuedItems);
                }
            }
            TraceUtil.Verbose(global::ResourceStrings.LookupResource(20672));
            return _dirtyCount;
        }

        /// <summary>
        /// Update the <see cref="MisaLio.Server.LiveData.MuxItem"/>s to reflect new state, taking into account the <see cref="MisaLio.Common.ItemStatusCode"/> of data items.
        /// </summary>
        /// <param name="variables">Data received from the LDS. Some may be in MisaLio.Common.ItemStatusCode other than "Good".</param>
        /// <param name="timestamp">A (nearly) unique timestamp that associates various state changes to a single moment</param>
        /// <param name="uncertainMuxItems">Receives the <see cref="MisaLio.Server.LiveData.MuxItem"/>s whose data is neither good nor faulted</param>
        int QuantifyNodes(IEnumerable<LiveDataItemVariable> variables, DateTime timestamp, ref Dictionary<Guid, MuxItem> uncertainMuxItems)
        {           
            TraceUtil.Verbose(global::ResourceStrings.LookupResource(20645));
            Dictionary<Guid,MuxItem> resultItems = new Dictionary<Guid,MuxItem>();
            /* Some mux items may be running on faults... collect those items that should not be evaluated until we know that their data is Good. */
            
            foreach (LiveDataItemVariable leaf in variables)
            {
                foreach(Guid muxItemId in leaf.MuxItemIds)
                {        
                    if(leaf.IsGood || leaf.Status == ItemStatusCode.Faulted) // Items based upon faulted data can be evaluated
                    {
                        if (!resultItems.ContainsKey(muxItemId)) 
                        {
                            MuxItem muxItem;
                            _muxItems.TryGetValue(muxItemId, out muxItem);
                            if (muxItem != null)
                            {
                                resultItems.Add(muxItemId, muxItem);

                            }
                            else
                            {
                                TraceUtil.Warning(global::ResourceStrings.LookupResource(20612), leaf.Name, muxItemId);
                            }
                        }
                    }
                    else // Items based upon data other than good should be combined with Item's state to determine abnormal status'
                    {
                        if (uncertainMuxItems == null)
                        {
                            uncertainMuxItems = new Dictionary<Guid, MuxItem>();
                        }
                        if (!uncertainMuxItems.ContainsKey(muxItemId))
                        {
                            MuxItem muxItem;
                            _muxItems.TryGetValue(muxItemId, out muxItem);
                            if (muxItem != null)
                            {
                                uncertainMuxItems.Add(muxItemId, muxItem);
 
                            }
                            else
                            {
                                TraceUtil.Warning(global::ResourceStrings.LookupResource(20974), leaf.Name, muxItemId);
                            }                                
                        }
                    }
                }
            }
            // Remove faulted items from summary items with good data
            if(uncertainMuxItems!=null)
            {
                foreach(MuxItem muxItem in uncertainMuxItems.Values)
                {
                    if(resultItems.ContainsKey(muxItem.Id))
                    {
                        // remove faulted item from group, faults are applied as a separate "call".
                        resultItems.Remove(muxItem.Id);
                    }
                }
            }
            int dirtyCounter = 0;
            
            if (resultItems.Count > 0)
            {
                
                TraceUtil.Verbose(global::ResourceStrings.LookupResource(20814), resultItems.Count);
                bool locker = false;
                try
                {
                    Monitor.Enter(_queuedItems, ref locker);
                    foreach (MuxItem item2 in resultItems.Values)
                    {
                        
                        dirtyCounter += item2.OnDataItemsChanged(_variables, timestamp, _queuedItems);
                    }
                }
                finally
                {
                    if (locker)
                    {
                        Monitor.Exit(_queuedItems);
                    }
                }
            }
            
            TraceUtil.Verbose(global::ResourceStrings.LookupResource(20798));
            return dirtyCounter;
        }
    }
}
