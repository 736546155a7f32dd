using System.Xml.Serialization;
using System.Collections;
using System.Xml.Schema;
using System;
using System.ServiceModel;

namespace MisaLio.Client.Alarm{
    /// <summary> 
    /// Delegate for handling a comment entered when acknowledging items
    /// </summary> 
	public delegate void AckCommentEnteredHandler(System.Collections.IList items, string comment);
    /// <summary>
    /// Indicates possible states found in the AlarmState_type.
    /// </summary>
    [Flags]
    public enum AlarmStates
    {
        /// <summary>Value is considered active</summary>
        Active = 1,
        /// <summary>Value is considered acked</summary>
        Acked = 2,
        /// <summary>Value is considered faulted</summary>
        Faulted = 4,
        /// <summary>Value is considered delayed active</summary>
        DelayedActive = 8,
    }
    /// <summary>
    /// Setting for indicates whether all
    /// alarms (as opposed to state changes) 
    /// should be logged.
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// Only log if alarm state has changed,
        /// do not log dupliates.
        /// </summary>
        DoNotLogDuplicates,
        /// <summary>
        /// Log always (lots of rows in db).
        /// </summary>
        LogAlways,
        /// <summary>
        /// An operator's action: logged as DoNotLogDuplicates.
        /// </summary>
        OperatorAction = DoNotLogDuplicates
    }

    /// <summary> 
    /// Provide a delegate for notifying that shelving has been updated.
    /// </summary>
    public delegate void ShelvingUpdatedHandler();

    /// <summary> 
    /// Provide a delegate for notifying that a subscription has been updated.
    /// </summary>
    public delegate void SubscriptionUpdatedHandler(SubscriptionPanel sender, SubscriptionUpdatedEventArgs ea);
}
