/*
 * Keeps a per-alarm, per-threshold record of state flags built up from alarm events.
 * AlarmStateMap.Save routes each event to the AlarmState for its alarm ID and threshold index,
 * creating entries the first time they are seen. AlarmState.FromEvent folds the event type into a
 * bit set of Active, Acked and Faulted. Enumerating the map flattens both dictionary levels into
 * one sequence of AlarmState objects, ready to print or to turn into ack signals.
 */
namespace MisaLio.Server.WcfAlarmAgent {

    using System;
    using System.Collections.Generic;
    using System.Text;
    using MisaLio.Common.Dto.Alarm;

    /// <summary>
    /// Alarm states.
    /// </summary>
    public enum AlarmStates {

        /// <summary>
        /// Each value is a separate bit, so one State int can hold any combination; 3 means active
        /// and acknowledged.
        /// </summary>
        Active = 1,
        Acked = 2,
        Faulted = 4
    }

    /// <summary>
    /// State of one alarm threshold.
    /// </summary>
    public class AlarmState {

        /// <summary>
        /// Group ID.
        /// </summary>
        public Guid GroupId;

        /// <summary>
        /// Alarm ID.
        /// </summary>
        public Guid AlarmId;

        /// <summary>
        /// Threshold index.
        /// </summary>
        public int ThresholdIndex;

        /// <summary>
        /// The last event ID.
        /// </summary>
        public long EventId;

        /// <summary>
        /// The priority.
        /// </summary>
        public int Priority;

        /// <summary>
        /// Current state.
        /// </summary>
        public int State;

        /// <summary>
        /// Get a string of "Active" or "Inactive", followed by "Acked" and "Faulted" where they apply.
        /// </summary>
        public string StateToString() {
            // Exactly one of Active or Inactive leads the string; State 5 gives "Active, Faulted".
            StringBuilder sb = new StringBuilder();
            if ((State & (int) AlarmStates.Active) != 0) {
                sb.Append("Active");
            }
            else {
                sb.Append("Inactive");
            }
            if ((State & (int) AlarmStates.Acked) != 0) {
                sb.Append(", Acked");
            }
            if ((State & (int) AlarmStates.Faulted) != 0) {
                sb.Append(", Faulted");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Update from an event.
        /// </summary>
        public void FromEvent(AlarmEvent alarmEvent) {
            GroupId = alarmEvent.GroupId;
            AlarmId = alarmEvent.AlarmId;
            // A fault event covers the whole alarm, so its threshold index is ignored and each
            // slot keeps its own.
            if (alarmEvent.EventType != AlarmEventType.Faulted) {
                ThresholdIndex = alarmEvent.ThresholdIndex;
            }
            EventId = alarmEvent.AlarmEventId;
            Priority = alarmEvent.Priority;

            // Each case derives the new flags from the old ones, so flags the event does not name
            // survive.
            int state = State;
            switch (alarmEvent.EventType) {

                case AlarmEventType.Ack:
                    State = state | (int)AlarmStates.Acked;
                    break;

                case AlarmEventType.Active:
                    // Activation sets Active and clears Faulted and Acked, so a reactivated alarm
                    // needs a fresh ack; State 6 becomes 1.
                    State = (state | (int) AlarmStates.Active) & ~(int) AlarmStates.Faulted & ~(int) AlarmStates.Acked;
                    break;

                case AlarmEventType.Inactive:
                    // Clearing keeps Acked; State 3 becomes 2. Event types not listed leave State
                    // unchanged.
                    State = state & ~(int)AlarmStates.Active & ~(int)AlarmStates.Faulted;
                    break;

                case AlarmEventType.Faulted:
                    State = state | (int) AlarmStates.Faulted;
                    break;
            }
        }

        /// <summary>
        /// Return an ack signal.
        /// </summary>
        public AckSignal ToAckSignal() {
            AckSignal res = new AckSignal();
            res.AlarmId = AlarmId;
            res.GroupId = GroupId;
            // The sign of the stored event ID picks which ack field receives it; the other field
            // keeps its default.
            if (EventId >= 0) {
                res.PrimaryAckedAlarmEventId = EventId;
            }
            else {
                res.SecondaryAckedAlarmEventId = EventId;
            }

            res.ThresholdIndex = ThresholdIndex;
            return res;
        }

    }

    /// <summary>
    /// Maintains a sate map by alarm ID and threshold index.
    /// </summary>
    public class AlarmStateMap : Dictionary<Guid, Dictionary<int, AlarmState>>, IEnumerable<AlarmState> {

        /// <summary>
        /// Save an alarm event to the state map.
        /// </summary>
        public void Save(AlarmEvent alarmEvent) {
            Dictionary<int, AlarmState> map;
            if (ContainsKey(alarmEvent.AlarmId)) {
                map = this[alarmEvent.AlarmId];
            } else {
                map = new Dictionary<int, AlarmState>();
                Add(alarmEvent.AlarmId, map);
            }
            AlarmState alarmState;
            
            // A fault updates every threshold already recorded for the alarm; with none recorded,
            // only the empty inner map is created.
            if (alarmEvent.EventType == AlarmEventType.Faulted) {
                // This is the entire alarm state.
                foreach (var state in map.Values) {
                    state.FromEvent(alarmEvent);
                }

            } else {
                // Other events touch only their own threshold, which starts at State 0 (inactive)
                // when first seen.
                if (map.ContainsKey(alarmEvent.ThresholdIndex)) {
                    alarmState = map[alarmEvent.ThresholdIndex];
                } else {
                    alarmState = new AlarmState();
                    map.Add(alarmEvent.ThresholdIndex, alarmState);
                }
                alarmState.FromEvent(alarmEvent);
            }

        }

        /// <summary>
        /// Hides the base enumerator, so a foreach over an AlarmStateMap yields AlarmState values
        /// instead of key/value pairs.
        /// </summary>
        public new IEnumerator<AlarmState> GetEnumerator() {
            foreach (var byAlarmId in Values) {
                foreach (var byThresholdIndex in byAlarmId.Values) {
                    yield return byThresholdIndex;
                }
            }
        }
    }

}
