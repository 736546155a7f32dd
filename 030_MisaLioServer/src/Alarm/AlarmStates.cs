namespace MisaLio.Server.Alarm
{
    /// <summary>Whether an alarm is evaluated or waits, disabled, for its configuration to change.</summary>
    internal enum AlarmStatus
    {
        Normal,
        AwaitingDelay
    }

    /// <summary>What a threshold's state machine asks for when the value moves.</summary>
    internal enum TransitionKind
    {
        Nothing,
        Progress,
        Open,
        Update,
        Close
    }

    /// <summary>The state of one threshold.</summary>
    internal enum SlotState
    {
        Unknown,
        Normal,
        Abnormal
    }

    /// <summary>Whether an alarm has evaluated its first value.</summary>
    internal enum AlarmPhase
    {
        Unknown,
        Initial,
        Processed
    }
}
