/*
 * Walks an array of alarm events as a ring, starting just after a given start position and
 * wrapping from the last element back to index 0. The constructor stores the array and start
 * index, then calls Reset to place the cursor. MoveNext and Current share that cursor field.
 * Dispose drops the array, so later Reset or Current calls throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MisaLio.Common.Dto.Alarm;

namespace MisaLio.Server.Alarm
{
    internal class AlarmEventEnumerator : IEnumerator<AlarmEvent>
    {
        private AlarmEvent[] events;
        private int startIndex;
        private int currentIndex;

        public AlarmEvent Current
        {
            get
            {
                if (this.events == null)
                {
                    throw new InvalidOperationException(StringDecoder.LookupString(0x6C20));
                }

                // Reading at the start slot itself is rejected, as is an index outside the array.
                // The message joins the cursor, the start index and the array length.
                if (this.currentIndex == this.startIndex || this.currentIndex > this.events.Length || this.currentIndex < 0)
                {
                    object[] parts = new object[6];
                    parts[0] = StringDecoder.LookupString(0x634B);
                    parts[1] = this.currentIndex.ToString();
                    parts[2] = StringDecoder.LookupString(0x6307);
                    parts[3] = this.startIndex.ToString();
                    parts[4] = StringDecoder.LookupString(0x6317);
                    parts[5] = this.events.Length;
                    throw new InvalidOperationException(string.Concat(parts));
                }

                return this.events[this.currentIndex];
            }
        }

        object IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        public AlarmEventEnumerator(AlarmEvent[] events, int startIndex)
        {
            this.events = events;
            this.startIndex = startIndex;
            Reset();
        }

        public void Dispose()
        {
            events = null;
        }

        public bool MoveNext()
        {
            // Stepping off the last element wraps to 0. For example, with 4 events and the cursor
            // at 3, the next position is 0.
            if (currentIndex == events.Length - 1)
            {
                currentIndex = 0;
            }
            else
            {
                currentIndex++;
            }

            return currentIndex != startIndex;
        }

        public void Reset()
        {
            if (events == null)
            {
                throw new InvalidOperationException(StringDecoder.LookupString(0x6C20));
            }

            // The cursor rests on startIndex, so the first MoveNext lands on the slot after it,
            // with wrapping: with 4 events, startIndex 3 gives 0 and startIndex 1 gives 2.
            if (startIndex == events.Length - 1)
            {
                currentIndex = startIndex;
                return;
            }

            currentIndex = startIndex;
        }
    }
}
