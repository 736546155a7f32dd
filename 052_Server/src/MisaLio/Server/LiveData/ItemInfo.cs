/*
 * Keeps a fixed-size ring buffer of recent samples for one subscribed item and copies them into
 * responses. Record overwrites the slot at _end with the new status, timestamp, sequence and
 * value, then advances _end with wraparound. So the newest sample always sits just before _end,
 * and once the ring has filled, the oldest sits at _end. CollectSamples walks either the history
 * or only the newest slot, and CollectSample filters each sample by sequence and tracks the
 * largest sequence returned. Both Record and CollectSamples lock the item, so writing and reading
 * never interleave.
 */
using System;
using System.Collections.Generic;
using MisaLio.Common;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Server.DataSource;

namespace MisaLio.Server.LiveData
{
    internal class SubscribedItem
    {
        #region Public Fields

        public Guid Id;

        public string Name;

        public KeyValuePair<string, string>[] Properties;

        public TypeCode ValueType;

        #endregion

        #region Private Fields

        /// <summary>
        /// Slots start null, are created on their first write, and are then reused in place.
        /// </summary>
        private Sample[] _changes;

        /// <summary>
        /// Index of the slot the next Record writes to, always within 0 to Capacity - 1.
        /// </summary>
        private int _end;

        #endregion

        #region Ctor

        /// <summary>
        /// capacity fixes the ring size for the item's whole life; it must be at least 1 for Record
        /// to have a slot to write.
        /// </summary>
        public SubscribedItem(Guid id, string name, TypeCode valueType, KeyValuePair<string, string>[] properties, int capacity)
        {
            Id = id;
            Name = name;
            Properties = properties;
            ValueType = valueType;

            _changes = new Sample[capacity];
        }

        #endregion

        #region Public Properties

        public int Capacity
        {
            get
            {
                return _changes.Length;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Overwrites the slot at _end, so once Capacity samples are held, each new one replaces
        /// the oldest.
        /// </summary>
        public void Record(LiveDataDispatcher dispatcher, ItemChangedEventArgs args, long sequence)
        {
            lock (this)
            {
                if (_changes[_end] == null)
                {
                    _changes[_end] = new Sample();
                }

                _changes[_end].ItemStatus = args.ItemStatus;
                _changes[_end].Timestamp = args.Timestamp;
                _changes[_end].Sequence = sequence;
                _changes[_end].DataSourceName = args.DataSourceName;

                // Only Good and Warning keep a value; other statuses store null, so a reused slot
                // does not keep an older value.
                if (args.ItemStatus == ItemStatusCode.Good || args.ItemStatus == ItemStatusCode.Warning)
                {
                    _changes[_end].Value = args.Value;
                }

                else
                {
                    _changes[_end].Value = null;
                }

                if (args.ItemStatus == ItemStatusCode.Bad || args.ItemStatus == ItemStatusCode.Warning)
                {
                    _changes[_end].ErrorDescription = args.DataSourceErrorDescription;
                }

                // Wraps to 0 after the last slot; with capacity 3, _end goes 0, 1, 2, 0.
                if (_end == _changes.Length - 1)
                {
                    _end = 0;
                }

                else
                {
                    _end++;
                }
            }
        }

        /// <summary>
        /// changesSinceSequence filters out samples the caller has already seen. largestSequence
        /// carries the highest sequence returned, across calls for different items.
        /// </summary>
        public void CollectSamples(
            LiveDataResponseItemList list,
            long changesSinceSequence,
            bool includeUnchanged,
            bool includeHistory,
            ref long largestSequence)
        {
            lock (this)
            {
                if (includeHistory)
                {
                    // Starts at _end and visits every slot once; with capacity 4 and _end at
                    // 1 it visits slots 1, 2, 3 and 0, oldest to newest.
                    for (int x = _end, n = 0; n < _changes.Length; n++)
                    {
                        CollectSample(x, list, changesSinceSequence, includeUnchanged, ref largestSequence);

                        if (x == _changes.Length - 1)
                        {
                            x = 0;
                        }

                        else
                        {
                            x++;
                        }
                    }
                }

                else
                {
                    // The newest slot is the one before _end; with _end at 0 and capacity 4, that
                    // is slot 3.
                    int x = _end == 0 ? _changes.Length - 1 : _end - 1;

                    CollectSample(x, list, changesSinceSequence, includeUnchanged, ref largestSequence);
                }
            }
        }

        #endregion

        #region Private Methods

        private void CollectSample(
            int index,
            LiveDataResponseItemList list,
            long changesSinceSequence,
            bool includeUnchanged,
            ref long largestSequence)
        {
            Sample sample = _changes[index];

            // Slots not yet written are null and add nothing.
            if (sample == null)
            {
                return;
            }

            // With changesSinceSequence at 10, a sample with sequence 10 is skipped and one with
            // 11 is returned, unless includeUnchanged asks for it anyway.
            if (sample.Sequence <= changesSinceSequence && !includeUnchanged)
            {
                return;
            }

            LiveDataResponseItem item = new LiveDataResponseItem()
            {
                DataSourceName = sample.DataSourceName,
                Id = Id,
                Timestamp = sample.Timestamp,
                ItemStatus = sample.ItemStatus
            };

            // The error text is copied only when the response item reports IsError.
            if (item.IsError)
            {
                item.DataSourceErrorDescription = sample.ErrorDescription;
            }

            // This is null for any status other than Good or Warning, as Record stores it.
            item.Value = sample.Value;

            ((List<LiveDataResponseItem>) list).Add(item);

            // Only ever raised, never lowered, so the caller's starting value stays when nothing
            // newer is returned.
            if (sample.Sequence > largestSequence)
            {
                largestSequence = sample.Sequence;
            }
        }

        #endregion
    }

    /// <summary>
    /// One reusable slot of the ring; Record changes its fields in place under the item's lock.
    /// </summary>
    internal class Sample
    {
        #region Public Fields

        public ItemStatusCode ItemStatus;

        public string ErrorDescription;

        public DateTime Timestamp;

        public TypedValue Value;

        public long Sequence;

        public string DataSourceName;

        #endregion
    }
}
