using System;
using System.Collections;
using System.Collections.Generic;
using MisaLio.Common.Dto.Alarm;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.Alarm
{	
	/// <summary>
	///     A FIFO cache of alarm history events.
	/// </summary>
	internal class AlarmEventBuffer : IEnumerable<AlarmEvent>
	{
		#region Fields

		/// <summary>
		///     Storage for the event buffer.
		/// </summary>
		private AlarmEvent[] mBuffer;

		/// <summary>
		///     The end-of-buffer.
		/// </summary>
		private int mEob;

		/// <summary>
		///     The id of the last event added to the cache.
		/// </summary>
		private long mLastEventId;

		#endregion

		#region Properties

		/// <summary>
		///     Returns the buffer size.
		/// </summary>
		internal int Capacity
		{
			get
			{
				if (mBuffer == null)
					throw new InvalidOperationException("There is no message buffer");
				return mBuffer.Length;
			}
		}

		/// <summary>
		///     Returns the event id of the newest event.
		/// </summary>
		internal long LatestEventId
		{
			get { return mLastEventId; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		///     Constructor.
		/// </summary>
		/// <param name="size">The number of events the buffer holds.</param>
		internal AlarmEventBuffer(int size)
		{
			mBuffer = new AlarmEvent[size];
		}

		/// <summary>
		///     Add a new event to a storage location, invalidating any prior events.
		/// </summary>
		/// <param name="evt">The alarm event object being added.</param>
		internal void Add(AlarmEvent evt)
		{
			lock (this)
			{
				//Invalidate existing events affected by the new event
				for (int i = 0; i < mBuffer.Length; i++)
				{
					if (i == mEob)
						continue;
					if (mBuffer[i] == null)
						continue;
					if (mBuffer[i].ThresholdIndex != evt.ThresholdIndex &&
						evt.EventType != AlarmEventType.Faulted &&
						evt.EventType != AlarmEventType.Deleted)
						continue;
					switch (evt.EventType)
					{
						case AlarmEventType.Active:
							mBuffer[i].InScope = false;
							break;
						case AlarmEventType.Ack:
							if (mBuffer[i].EventType != AlarmEventType.Ack)
								continue;
							mBuffer[i].InScope = false;
							break;
						case AlarmEventType.Inactive:
							if (mBuffer[i].EventType != AlarmEventType.Inactive &&
								mBuffer[i].EventType != AlarmEventType.Faulted)
								continue;
							mBuffer[i].InScope = false;
							break;
						case AlarmEventType.Faulted:
							if (mBuffer[i].EventType != AlarmEventType.Faulted)
								continue;
							mBuffer[i].InScope = false;
							break;
						case AlarmEventType.Deleted:
							mBuffer[i].InScope = false;
							break;
						default:
							TraceUtil.Error("Unexpected event type");
							break;
					}
				}

				mBuffer[mEob] = evt;
				if (mEob == mBuffer.Length - 1)
					mEob = 0;
				else
					mEob++;
				mLastEventId = evt.AlarmEventId;
			}
		}

		/// <summary>
		///     Return a list of all events still in scope.
		/// </summary>
		/// <param name="results">Target to which events should be added.</param>
		/// <param name="since">The last event that has already been distributed.</param>
		/// <param name="latestEventId">The most recent event in the results.</param>
		internal void CollectSince(
			List<AlarmEvent> results,
			long since,
			out long latestEventId)
		{
			TraceUtil.Verbose("Generating data for event id: {0}", since);
			latestEventId = since;
			lock (this)
			{
				// Oldest first: the ring starts at the slot that the next event overwrites.
				for (int i = 0; i < mBuffer.Length; i++)
				{
					AlarmEvent item = mBuffer[(mEob + i) % mBuffer.Length];
					if (item != null)
					{
						if (item.InScope && item.AlarmEventId > since)
						{
							results.Add(item);
							if (item.AlarmEventId > latestEventId)
								latestEventId = item.AlarmEventId;
						}
					}
				}
			}
			TraceUtil.Verbose("Generated {0} results", results.Count);
		}

		#endregion

		#region IEnumerable<AlarmEvent> Members

		public IEnumerator<AlarmEvent> GetEnumerator()
		{
			return new AlarmEventEnumerator(mBuffer,
				(mEob == mBuffer.Length - 1) ? 0 : mEob + 1);
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
