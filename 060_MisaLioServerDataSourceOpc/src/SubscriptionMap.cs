using System;
using System.Collections.Generic;
using System.Threading;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.DataSource.Opc
{
    internal class SubscriptionMap : Dictionary<int,DataTopic>
    {
        #region Additional Declarations

        private const int c_maxTokenLength = 256;

        private bool m_isCaseSensitive;

        #endregion

        #region Private Methods

        /// <summary>
        /// Finds the ItemHandle by it's item
        /// </summary>
        /// <param name="item">The item path.</param>
        /// <param name="itemHandle">The ItemHandle index, or the free slot when the item is not found.</param>
        /// <returns>DataTopic</returns>
        private DataTopic FindByItem(string item, out int itemHandle)
        {
            TraceUtil.Verbose("FindByItem({0})", item);
            string normalized = !m_isCaseSensitive
                ? item.ToUpper()
                : item;
            itemHandle = normalized.GetHashCode();
            int handle = itemHandle;
            bool hasFree = false;
            int probes = 0;
            while (probes <= c_maxTokenLength + 1)
            {
                if (!ContainsKey(handle))
                {
                    if (!hasFree)
                    {
                        itemHandle = handle;
                        hasFree = true;
                    }
                }
                else if (this[handle].m_normalized.Equals(normalized, StringComparison.Ordinal))
                {
                    TraceUtil.Verbose("Match at hash table ({1},{0})", normalized, handle);
                    itemHandle = handle;
                    return this[handle];
                }

                probes++;
                handle++;
            }
            if (!hasFree)
            {
                TraceUtil.Error("Hash table is full - cannot assign new entry ({0},{1})", normalized, probes);
                throw new ArgumentOutOfRangeException(
                    string.Format("Hash table is full - cannot assign new entry ({0},{1})", normalized, probes));
            }
            TraceUtil.Verbose("FindByItem Returns null, {0} not found", normalized);
            return null;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds the specified subscription.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="hClient">The client handle.</param>
        /// <param name="item">The item.</param>
        /// <param name="typeCode">The type code.</param>
        /// <param name="itemHandle">The ItemHandle index .</param>
        /// <param name="newItem">The new ItemHandle.</param>
        /// <returns><c>true</c> if the item was not subscribed before; otherwise, <c>false</c>.</returns>
        public bool Subscribe(Guid subscriptionId, Guid hClient, string item, TypeCode typeCode, out int itemHandle,
                        out DataTopic newItem)
        {
            TraceUtil.Verbose("Enter SubscriptionMap.Subscribe Client={0},Item={1},Sub={2}", hClient, item,subscriptionId);
            DataTopic newHandle = null;
            bool isNew = false;
            try
            {
                Monitor.Enter(this);
                 newHandle = FindByItem(item, out itemHandle); // first search item in the list of subscribed items
                if (null == newHandle)
                {
                    isNew = true;
                    TraceUtil.Verbose("Client={0} is subscribing new item", hClient);
                    newHandle = new DataTopic();
                    newHandle.Initialize(item, typeCode);
                    newHandle.m_normalized = m_isCaseSensitive ? item : item.ToUpper();
                    Add(itemHandle, newHandle);
                }
                else
                {
                    string format = "Client={0} is subscribed to existing item";
                    TraceUtil.Verbose(format, hClient);
                }
                //for new item as well as existing item we will add subscription here
                newHandle.AddSubscription(subscriptionId, hClient);
                newItem = newHandle;
            }
            finally
            {
                Monitor.Exit(this);
            }

            TraceUtil.Verbose("Exit SubscriptionMap.Subscribe Client={0},Item={1},Sub={2}", hClient, item,subscriptionId);
            return isNew;
        }

        /// <summary>
        /// Removes the client's subscription and return
        /// the item handle if the item is no longer subscribed
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="hClient">The h client.</param>
        /// <param name="item">The item.</param>
        /// <param name="itemIndex">The index.</param>
        /// <param name="orphanSubscription">The orphan item.</param>
        /// <returns><c>true</c> if an item lost its last subscription and was removed; otherwise, <c>false</c>.</returns>
        public bool Unsubscribe(Guid subscriptionId, Guid hClient, string item, out int itemIndex,
                           out DataTopic orphanSubscription)
        {
            TraceUtil.Verbose("Enter SubscriptionMap.Unsubscribe Client={0},Sub={1}", hClient, subscriptionId);
            bool find = false;
            int index = 0;
            orphanSubscription = null;
            try
            {
                Monitor.Enter(this);
                foreach (int i in Keys)
                {
                    TraceUtil.Verbose("Enter RemoveItemSubscription Client={0},subscriptionId={1},Key={2}", hClient, subscriptionId, i);
                    DataTopic item2 = this[i];
                    if (!string.IsNullOrEmpty(item) && !(m_isCaseSensitive ? item : item.ToUpper()).Equals(item2.m_normalized, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    if (item2.RemoveSubscription(subscriptionId, hClient))
                    {
                        TraceUtil.Verbose("Exit RemoveItemSubscription Client={0},subscriptionId={1},Key={2} found", hClient, subscriptionId, i);
                        if (0 == item2.Subscriptions.Count)
                        {
                            orphanSubscription = item2;
                            find = true;
                            TraceUtil.Verbose("subscription bag is empty Client={0},subscriptionId={1},Key={2}", hClient, subscriptionId, i);
                            index = i;
                        }
                    }
                }
                if (find)
                {
                    TraceUtil.Verbose("Delete all subscription for this Client={0},subscriptionId={1}", hClient,subscriptionId);
                    Remove(index);
                }
            }
            finally
            {
                Monitor.Exit(this);
            }

            TraceUtil.Verbose("Exit SubscriptionMap.Unsubscribe Client={0},subscriptionId={1}", hClient,subscriptionId);
            itemIndex = index;
            return find;
        }

        /// <summary>
        /// Sets a value indicating whether this <see cref="SubscriptionMap"/> is case sensitive.
        /// </summary>
        /// <value><c>true</c> if case sensitive; otherwise, <c>false</c>.</value>
        public bool CaseSensitive
        {
            set { m_isCaseSensitive = value; }
        }

        #endregion
    }
}
