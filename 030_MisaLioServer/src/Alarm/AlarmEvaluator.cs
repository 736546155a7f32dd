using System;
using System.Collections.Generic;
using MisaLio.Common;
using MisaLio.Common.Dto.Alarm;
using MisaLio.Expression;
using MisaLio.Server.Diagnostics;
using System.Threading;

namespace MisaLio.Server.Alarm
{
	/// <summary>
	///     Represents a configured alarm definition, its states and supporting data.  Provides
	///     processing of new inputs, publication of events, and state updates.
	/// </summary>
	internal class AlarmEvaluator
	{
		#region Fields

		/// <summary>The smallest value change that is treated as a new value.</summary>
		private const double ValueCompareTolerance = 1e-08;

		/// <summary>The static event ID used to identify new alarm events.</summary>
		private static long mEventId;

		/// <summary>The unique identifier of the alarm.</summary>
		private readonly Guid mId;

		/// <summary>The unique identifier of the alarm group.</summary>
		private readonly Guid mGroupId;

		/// <summary>The fixed alarm priority.</summary>
		private readonly int mPriority;

		/// <summary>The alarm expression.</summary>
		private readonly string mExpression;

		/// <summary>The admin configured description of the alarm.</summary>
		private string mDescription;

		/// <summary>A flag denoting whether the alarm will generate continuous events.</summary>
		private bool mContinuous;

		/// <summary>A flag denoting whether generated events are returned for the history.</summary>
		private bool mSaveHistory;

		/// <summary>The configured alarm delay, in seconds.</summary>
		private byte mDelay;

		/// <summary>The threshold limits for this alarm.</summary>
		private AlarmThresholdDefinition[] mThresholds;

		/// <summary>The aggregation of emitted event messages and states.</summary>
		private AlarmEventBuffer mEventCache;

		/// <summary>The last value, its time, the processing phase and the threshold states.</summary>
		private SampleBlock mDataTrackState;

		/// <summary>The parsed expression for this alarm.</summary>
		private ParsedExpression mParsedExpression;

		#endregion

		#region Properties

		private AlarmStatus mAlarmState;
		/// <summary>
		///     Retrieves the <see cref="AlarmStatus" /> of this alarm.
		/// </summary>
		public AlarmStatus Status { get { return mAlarmState; } }

		public void Disable()
		{
			mAlarmState = AlarmStatus.AwaitingDelay;
		}

		/// <summary>
		///     Gets the misconfiguration delay, in seconds.
		/// </summary>
		public byte Delay { get { return mDelay; } }

		/// <summary>
		///     Sets the maximum length of a formatted event message.
		/// </summary>
		public int MessageLength { set { mMsgBufferSize = value; } }

		private int mMsgBufferSize;

		/// <summary>
		///     Retrieves the alarm description.
		/// </summary>
		public string Description { get { return mDescription; } }

		/// <summary>
		///     Gets the event cache.
		/// </summary>
		public AlarmEventBuffer Events { get { return mEventCache; } }

		/// <summary>
		///     Gets the number of thresholds.
		/// </summary>
		public int ThresholdCount { get { return mThresholds.Length; } }

		/// <summary>
		///     Gets the alarm id.
		/// </summary>
		public Guid AlarmId { get { return mId; } }

		/// <summary>
		///     Gets the next alarm event id.
		/// </summary>
		public static long NextEventId
		{
			get { return Interlocked.Increment(ref mEventId); }
		}

		/// <summary>
		///     Sets the alarm event id counter.
		/// </summary>
		public static void SetEventIdCounter(long value)
		{
			mEventId = value;
		}

		#endregion

		#region Public Methods

		/// <summary>
		///     Constructor.
		/// </summary>
		public AlarmEvaluator(AlarmDefinition definition, int eventMessageCacheSize)
		{
			mId = definition.Id;
			mGroupId = definition.GroupId;

			mExpression = definition.Expression;
			mDescription = definition.Description;
			mContinuous = definition.Continuous;
			mSaveHistory = definition.SaveHistory;
			mDelay = (byte)(definition.Delay >= 0 && definition.Delay <= 255 ? definition.Delay : 0);
			mEventCache = new AlarmEventBuffer(definition.ThresholdDefinitions.Length * 4);
			mThresholds = definition.ThresholdDefinitions;
			mPriority = GetPriority();
			mMsgBufferSize = eventMessageCacheSize;
		}

		/// <summary>
		///     Gets the highest priority threshold in the threshold array.
		/// </summary>
		/// <returns>The highest priority threshold.</returns>
		private int GetPriority()
		{
			if (mThresholds == null)
				throw new InvalidOperationException("There are no threshold definitions");
			if (mThresholds.Length == 0)
				throw new ArgumentNullException(string.Format("The alarm {0} has no threshold definitions.", mId));
			int min = mThresholds[0].Priority;
			for (int i = 0; i < mThresholds.Length; i++)
			{
				if (mThresholds[i].Priority < min)
					min = mThresholds[i].Priority;
			}
			return min;
		}

		/// <summary>
		///     Checks if the definition of this alarm differs from the supplied definition.
		/// </summary>
		/// <param name="definition">The alarm definition to check against.</param>
		/// <returns>True if they differ.</returns>
		internal bool MatchesDefinition(AlarmDefinition definition)
		{
			lock (this)
			{
				if (!mExpression.Equals(definition.Expression, StringComparison.Ordinal) ||
					mThresholds.Length != definition.ThresholdDefinitions.Length)
					return true;
				for (int i = 0; i < mThresholds.Length; i++)
				{
					if (!mThresholds[i].Equals(definition.ThresholdDefinitions[i]))
					{
						return true;
					}
				}
				return false;
			}
		}


		/// <summary>
		/// Takes over the description, continuous, delay and history settings of the supplied definition.
		/// </summary>
		/// <param name="definition">The updated alarm definition.</param>
		internal void UpdateFrom(AlarmDefinition definition)
		{
			lock (this)
			{
				if (mAlarmState == AlarmStatus.AwaitingDelay)
				{
					mDataTrackState.Source = AlarmPhase.Unknown;
					mAlarmState = AlarmStatus.Normal;
				}
				if (String.CompareOrdinal(mDescription, definition.Description) != 0)
					mDescription = definition.Description;
				if (mContinuous != definition.Continuous)
					mContinuous = definition.Continuous;
				if (mDelay != definition.Delay)
					mDelay = (byte)(definition.Delay >= 0 && definition.Delay <= 255 ? definition.Delay : 0);
				if (mSaveHistory != definition.SaveHistory)
					mSaveHistory = definition.SaveHistory;
			}

		}		

		/// <summary>
		///     Re-create the data-tracking object and the parsed expression, and register this alarm with
		///     the variables it depends on.  While the alarm is awaiting its delay, it is unregistered
		///     from those variables instead.
		/// </summary>
		/// <param name="symbolTable">A copy of the current symbol table.</param>
		/// <param name="variableMap">The variable map copy.</param>
		public void RegisterDependencies(Dictionary<string, TypeCode> symbolTable, Dictionary<string, IVariable> variableMap)
		{
			lock (this)
			{
				if (mAlarmState != AlarmStatus.AwaitingDelay)
				{
					mDataTrackState = new SampleBlock(mThresholds.Length);
					mParsedExpression = ExpressionParser.Parse(mExpression, symbolTable);
					if (!TypedValue.IsNumeric(mParsedExpression.ReturnType))
						throw new ArgumentException(string.Format(
							"Cannot use a {1} expression as an alarm value for alarm id {0}.",
							AlarmId, mParsedExpression.ReturnType));
					foreach (string variableName in mParsedExpression.DependencyVariables)
					{
						AlarmSubscription variable = variableMap[variableName] as AlarmSubscription;
						if (variable != null)
						{
							lock (variable.itemIds)
							{
								if (!variable.itemIds.Exists(AreYouAlive))
									variable.itemIds.Add(mId);
							}
							continue;
						}
						DeploymentVariable athresh = variableMap[variableName] as DeploymentVariable;
						if (athresh != null)
							continue;
						throw new ArgumentException(string.Format(
							"Processing Alarm {0} -- Cannot find variable {1} in the variable map.", mId, variableName));
					}
				}
				else
				{
					//Unregister from the dependency variables in the alarm AwaitingDelay, since clients have already been
					// informed			
					if (mParsedExpression != null)
					{
						foreach (string variableName in mParsedExpression.DependencyVariables)
						{
							AlarmSubscription variable = variableMap[variableName] as AlarmSubscription;
							if (variable != null)
							{
								lock (variable.itemIds)
								{
									if (variable.itemIds.Exists(IsMyId))
										variable.itemIds.Remove(mId);
								}
							}							
						}
					}
				}
			}
		}

		/// <summary>
		///     Evaluate the lower and upper bound expressions of all thresholds.
		/// </summary>
		/// <param name="symbolTable">A copy of the current symbol table.</param>
		/// <param name="variableMap">The threshold  variable map copy.</param>
		public void EvaluateBounds(Dictionary<string, TypeCode> symbolTable, Dictionary<string, IVariable> variableMap)
		{
			for (int i = 0; i < mThresholds.Length; i++)
			{
				AlarmThresholdDefinition threshold = mThresholds[i];	
				if (threshold.LowerBoundExpression != null)
				{
					ParsedExpression epex = ExpressionParser.Parse(threshold.LowerBoundExpression, symbolTable);
					if (!TypedValue.IsNumeric(epex.ReturnType))
						throw new ArgumentException(string.Format(
							"Cannot use a {2} expression as a lower-bound for threshold {1} for alarm id {0}: \"{3}\".",
							mId, i, epex.ReturnType, threshold.LowerBoundExpression));
					threshold.LowerBound = epex.Evaluate(variableMap).ToDouble();
				}
				else
				{
					threshold.LowerBound = double.MinValue;
				}
				if (threshold.UpperBoundExpression != null)
				{
					ParsedExpression epex = ExpressionParser.Parse(threshold.UpperBoundExpression, symbolTable);
					if (!TypedValue.IsNumeric(epex.ReturnType))
						throw new ArgumentException(string.Format(
							"Cannot use a {2} expression as an upper-bound for threshold {1} for alarm id {0}: \"{3}\".",
							mId, i, epex.ReturnType, threshold.UpperBoundExpression));
					threshold.UpperBound = epex.Evaluate(variableMap).ToDouble();
				}
				else
				{
					threshold.UpperBound = double.MaxValue;
				}
			}
		}

		/// <summary>
		///     Validate alarm thresholds for lower lower bound greater-than upper bound.
		/// </summary>
		public void CheckAllBounds()
		{
			foreach (AlarmThresholdDefinition threshold in mThresholds)
				threshold.CheckBounds(mId);
		}

		/// <summary>
		///     Construct a formatted message from the threshold message format.
		/// </summary>
		/// <param name="threshold">The threshold.</param>
		/// <param name="value">The value that triggered this alarm message.</param>
		/// <returns>A formatted string.</returns>
		private string CreateMessageFromThreshold(AlarmThresholdDefinition threshold, double value)
		{
			if (threshold.MessageFormat == null || threshold.MessageFormat.Length == 0)
				return string.Empty;
			try
			{
				string ret = string.Format(threshold.MessageFormat,
					value,
					threshold.LowerBound,
					threshold.UpperBound);
				if(ret.Length > mMsgBufferSize)
				{					
					while(ret.Length > mMsgBufferSize )
					{
						ret = ret.Substring(0, mMsgBufferSize - 3);
						int lastSpaceIndex = ret.LastIndexOf(' ');

						if(lastSpaceIndex == -1)
							ret = ret + "...";
						else
							ret = ret.Substring(0, lastSpaceIndex + 1) + "...";
					}
				}
				return ret;
			}
			catch (Exception ex)
			{
				string message = string.Format("Error formatting alarm message -- {0}", ex.Message);
				return message;
			}
		}

		/// <summary>
		///     Emit a down event for the whole alarm, put the alarm into the awaiting-delay state
		///     and reset all threshold states.
		/// </summary>
		/// <param name="timestamp">The timestamp of the event.</param>
		/// <param name="results">A list of generated alarm events.</param>
		public void RaiseDisabledEvent(DateTime timestamp, List<AlarmEvent> results)
		{
			lock (this)
			{
				AlarmEvent result =
					new AlarmEvent
						{
							AlarmEventId = NextEventId,
							AlarmId = mId,
							GroupId = mGroupId,
							EventType = AlarmEventType.Deleted,
							ThresholdIndex = -1,
							Priority = mPriority,
							Timestamp = timestamp,
							Value = 0d,
							Message = string.Empty
						};
				mEventCache.Add(result);
				mAlarmState = AlarmStatus.AwaitingDelay;
				for (int i = 0; i < mDataTrackState.Slots.Length; i++)
				{
					mDataTrackState.Slots[i] = SlotState.Normal;
					mDataTrackState.Flags[i] = false;
				}
				if (mSaveHistory)
					results.Add(result);
			}
		}

		/// <summary>
		///     Emit an up event for the whole alarm, unless one has already been emitted or the alarm
		///     is awaiting its delay, and restart processing from the next value.
		/// </summary>
		/// <param name="timestamp">The timestamp of the event.</param>
		/// <param name="results">A list of generated alarm events.</param>
		public void RaiseClearedEvent(DateTime timestamp, List<AlarmEvent> results)
		{
			lock (this)
			{
				if (mDataTrackState.Source != AlarmPhase.Initial && mAlarmState != AlarmStatus.AwaitingDelay)
				{
					AlarmEvent result =
						new AlarmEvent
							{
								AlarmEventId = NextEventId,
								AlarmId = mId,
								GroupId = mGroupId,
								EventType = AlarmEventType.Faulted,
								ThresholdIndex = -1,
								Priority = mPriority,
								Timestamp = timestamp,
								Value = 0d,
								Message = string.Empty
							};
					mEventCache.Add(result);
					for (int i = 0; i < mDataTrackState.Slots.Length; i++)
					{
						mDataTrackState.Slots[i] = SlotState.Unknown;
						mDataTrackState.Flags[i] = false;
					}
					if (mSaveHistory)
						results.Add(result);
					mDataTrackState.Source = AlarmPhase.Initial;
				}
			}
		}

		/// <summary>
		///     Process the current variable values, generate alarm events for any state
		///     transitions, ack-needed alarm events, or continuous alarm updates.
		/// </summary>
		/// <param name="variables">The current variable values.</param>
		/// <param name="timestamp">The timestamp at which processing is performed.</param>
		/// <param name="results">A list of generated alarm events.</param>
		/// <returns>The count of new results</returns>
		public int EvaluateValue(Dictionary<string, IVariable> variables, DateTime timestamp, List<AlarmEvent> results)
		{
			int newResultCount = 0;
			lock (this)
			{
				if (mParsedExpression != null)
				{					
					double val;
					try
					{
                        if (mAlarmState == AlarmStatus.AwaitingDelay)
						{
							return 0;
						}
						val = mParsedExpression.Evaluate(variables).ToDouble();
					}
					catch (UninitializedVariableException)
					{						
                        TraceUtil.Verbose("Ignoring processing for alarm id:{0} due to uninitialized variable", mId);
						return 0;
					}
					//Processing state
					if (mDataTrackState.Source != AlarmPhase.Processed)
					{
						for (int i = 0; i < mThresholds.Length; i++)
						{
							AlarmThresholdDefinition threshold = mThresholds[i];
							if (threshold.LowerBound < val ||
								threshold.LowerBoundIncluded && threshold.LowerBound == val)
							{
								if (threshold.UpperBound > val ||
									threshold.UpperBoundIncluded && threshold.UpperBound == val)
								{
									//Threshold crossed
									AlarmEvent result = // new results added instead of replacing old one
										new AlarmEvent
											{
												AlarmEventId = NextEventId,
												AlarmId = mId,
												GroupId = mGroupId,
												EventType = AlarmEventType.Active,
												ThresholdIndex = i,
												Priority = threshold.Priority,
												Timestamp = timestamp,
												Value = val,
												Message = CreateMessageFromThreshold(threshold, val)
											};
									mEventCache.Add(result);
									//Update threshold state
									mDataTrackState.Slots[i] = SlotState.Abnormal;
									mDataTrackState.Flags[i] = false;									
									newResultCount++;
									if(mSaveHistory)
										results.Add(result);
									continue;
								}
							}
							//Cleared
							AlarmEvent cleared =
								new AlarmEvent
									{
										AlarmEventId = NextEventId,
										AlarmId = mId,
										GroupId = mGroupId,
										EventType = AlarmEventType.Inactive,
										ThresholdIndex = i,
										Priority = threshold.Priority,
										Timestamp = timestamp,
										Value = val,
										Message = string.Empty
									};
							mEventCache.Add(cleared);
							//Update threshold state
							mDataTrackState.Slots[i] = SlotState.Normal;
							newResultCount++;
							if (mSaveHistory)
								results.Add(cleared);
						}
						//Update process state
						mDataTrackState.Timestamp = timestamp;
						mDataTrackState.Value = val;

						//Set state
						mDataTrackState.Source = AlarmPhase.Processed;
						return newResultCount;
					}

					//if value has not changed there is nothing to do
					if (Math.Abs(val - mDataTrackState.Value) > ValueCompareTolerance)
					{
						//It has changed, so we need to determine unack and (continuous) ack events
						for (int i = 0; i < mThresholds.Length; i++)
						{
							AlarmThresholdDefinition threshold = mThresholds[i];
							TransitionKind action = ImplementDataTrackStateMachine(
								threshold, mDataTrackState.Value, val, mDataTrackState.Slots[i]);
							switch (action)
							{
								case TransitionKind.Progress:
								case TransitionKind.Nothing:
									break;
								//this is an entry -- send down a single unack
								case TransitionKind.Open:
									{
										AlarmEvent result =
											new AlarmEvent
												{
													AlarmEventId = NextEventId,
													AlarmId = mId,
													GroupId = mGroupId,
													EventType = AlarmEventType.Active,
													ThresholdIndex = i,
													Priority = threshold.Priority,
													Timestamp = timestamp,
													Value = val,
													Message = CreateMessageFromThreshold(threshold, val)
												};											
										mEventCache.Add(result);
										//Update threshold state
										mDataTrackState.Slots[i] = SlotState.Abnormal;
										mDataTrackState.Flags[i] = false;
										newResultCount++;
										if (mSaveHistory)
											results.Add(result);
									}
									break;
								//this is a continuous alarm -- send down the unack, and
								//  an ok
								case TransitionKind.Update:
									if (mContinuous)
									{
										double value;
										if (threshold.LowerBound != double.MinValue &&
											threshold.UpperBound != double.MaxValue)
											value = (threshold.UpperBound + threshold.LowerBound)/2.0;
										else
										{
											TraceUtil.Warning("LowerBound or UpperBound is not set for alarm id:{0}",
												mId);
											value = val;

										}
										AlarmEvent result =
												new AlarmEvent
												{
													AlarmEventId = NextEventId,
													AlarmId = mId,
													GroupId = mGroupId,
													EventType = AlarmEventType.Active,
													ThresholdIndex = i,
													Priority = threshold.Priority,
													Timestamp = mDataTrackState.Timestamp + new TimeSpan((timestamp.Ticks - mDataTrackState.Timestamp.Ticks) / 2) - new TimeSpan(0, 0, 0, 0, 1),	// a millisecond earlier so the Ok does not precede it
													Value = value,
													Message = CreateMessageFromThreshold(threshold, value)
												};										
										mEventCache.Add(result);
										mDataTrackState.Flags[i] = false;
										newResultCount++;
										if(mSaveHistory)
											results.Add(result);
										result =
											new AlarmEvent
											{
												AlarmEventId = NextEventId,
												AlarmId = mId,												
												GroupId = mGroupId,
												EventType = AlarmEventType.Inactive,
												ThresholdIndex = i,
												Priority = threshold.Priority,
												Timestamp = timestamp,
												Value = val,
												Message = string.Empty
											};
										mEventCache.Add(result);
										//Update threshold state
										mDataTrackState.Slots[i] = SlotState.Normal;
										newResultCount++;
										if (mSaveHistory)
											results.Add(result);
									}
									break;
								//this is an exit -- send down a single ok
								case TransitionKind.Close:
									{
										AlarmEvent result =
											new AlarmEvent
												{
													AlarmEventId = NextEventId,
													AlarmId = mId,	
													GroupId = mGroupId,
													EventType = AlarmEventType.Inactive,
													ThresholdIndex = i,
													Priority = threshold.Priority,
													Timestamp = timestamp,
													Value = val,
													Message = string.Empty
												};
										mEventCache.Add(result);
										//Update threshold state
										mDataTrackState.Slots[i] = SlotState.Normal;
										newResultCount++;
										if (mSaveHistory)
											results.Add(result);
									}
									break;
								default:
									throw new InvalidOperationException("Unexpected action type");
							}
						}
					}
					else
					{
						TraceUtil.Verbose(
							"Result for alarm id:{0} has not changed state since last event.  Ignoring (last:{1}, current:{2})",
							mId, mDataTrackState.Value, val);
					}

					//Update process state
					mDataTrackState.Timestamp = timestamp;					
					mDataTrackState.Value = val;
				}
				else
				{
					TraceUtil.Info("Processing state of alarm id:{0}", mId);
					return 0;
				}
			}
			return newResultCount;
		}


		/// <summary>
		///     Implements the alarm state machine, identifying appropriate reactions to threshold
		///     bound transitions.
		/// </summary>
		/// <param name="threshold">The threshold being checked.</param>
		/// <param name="oldValue">The previous variable value.</param>
		/// <param name="newValue">The new variable value.</param>
		/// <param name="state">The current threshold state.</param>
		/// <returns>The suggested processing action.</returns>
		private TransitionKind ImplementDataTrackStateMachine(
			AlarmThresholdDefinition threshold,
			double oldValue, double newValue,
			SlotState state)
		{
			double upper = threshold.UpperBound;
			double lower = threshold.LowerBound;
			double db = threshold.Deadband;

			double up = upper;
			double down = lower;
			if (db != 0)
			{
				if (up <= double.MaxValue - threshold.Deadband)
				{
					up = up + threshold.Deadband;
				}

				if (down > double.MinValue + threshold.Deadband)
				{
					down = down - threshold.Deadband;
				}
			}

			if (oldValue < newValue)
			{
                #region > rising trend

				if (state == SlotState.Abnormal)
				{
					if (newValue < up || (threshold.UpperBoundIncluded && newValue == up))
						return TransitionKind.Progress;
				}
				//Handle values that jumped the boundary
				if (state == SlotState.Normal)
				{
					if (oldValue < threshold.LowerBound ||
						(threshold.LowerBoundIncluded && threshold.LowerBound == oldValue))
					{
						if (up < newValue ||
							(!threshold.UpperBoundIncluded && newValue == up))
							return TransitionKind.Update;
					}
				}
				if (state == SlotState.Abnormal)
				{
					if (up < newValue ||
						(!threshold.UpperBoundIncluded && up == newValue))
						return TransitionKind.Close;
				}
				if (state == SlotState.Normal &&
					(threshold.LowerBound < newValue ||
					 (threshold.LowerBoundIncluded && threshold.LowerBound == newValue)) &&
					(newValue < up ||
					 (threshold.UpperBoundIncluded && up == newValue)))
				{
					return TransitionKind.Open;
				}
                #endregion
            }
			else
			{
                #region < falling trend

				if (state == SlotState.Abnormal)
				{
					if (down < newValue || threshold.LowerBoundIncluded && down == newValue)
						return TransitionKind.Progress;
				}
				//Handle values that jumped the boundary
				if (state == SlotState.Normal)
				{
					if (threshold.UpperBound < oldValue ||
						(threshold.UpperBoundIncluded && threshold.UpperBound == oldValue))
					{
						if (newValue < down ||
							(!threshold.LowerBoundIncluded && newValue == down))
							return TransitionKind.Update;
					}
				}
				if (state == SlotState.Normal)
				{
					if (down < newValue ||
						(threshold.LowerBoundIncluded && down == newValue))
					{
						if (newValue < threshold.UpperBound ||
							(threshold.UpperBoundIncluded && threshold.UpperBound == newValue))
							return TransitionKind.Open;
					}
				}
				if (state == SlotState.Abnormal &&
					(newValue < down || (!threshold.LowerBoundIncluded && down == newValue)))
				{
					return TransitionKind.Close;
				}
                #endregion
            }
			if (state == SlotState.Abnormal)
				return TransitionKind.Open;
			//No actions
			return TransitionKind.Nothing;
		}

		/// <summary>
		///     Process an alarm event ack request and generate an ack event if the threshold
		///     has not already been acknowledged.
		/// </summary>
		/// <param name="ackId">The id of the event being acknowledged.</param>
		/// <param name="thresholdIndex">The zero-based index of the threshold being acknowledged.</param>
		/// <param name="timestamp">The timestamp of the acknowledgment, if applicable.</param>
		/// <param name="message">An acknowledgment description, if applicable.</param>
		/// <param name="ackedBy">The user who acknowledged the event, if applicable.</param>
		/// <param name="ackResults">An aggregated list of update events.</param>
		public void RaiseAckedEvent(
			long ackId,
			int thresholdIndex,
			DateTime timestamp,
			string message,
			string ackedBy,
			List<AlarmEvent> ackResults)
		{
			lock (this)
			{
				if (!mDataTrackState.Flags[thresholdIndex])
				{
					AlarmEvent result =
						new AlarmEvent
							{
								AlarmEventId = NextEventId,
								AlarmId = mId,	
								GroupId = mGroupId,
								ThresholdIndex = thresholdIndex,
								EventType = AlarmEventType.Ack,
								Timestamp = timestamp,
								AckedAlarmEventId = ackId,
								Message = message ?? string.Empty,
								AckedBy = ackedBy ?? string.Empty
							};
					try
					{
						result.Priority = mThresholds[thresholdIndex].Priority;
					}
					catch (Exception)
					{
						TraceUtil.Error("Alarm threshold has been removed since last event.  Threshold: {0}, alarm: {1}",
							thresholdIndex, mId);
					}
                    mEventCache.Add(result);
					mDataTrackState.Flags[thresholdIndex] = true;
					if (mSaveHistory)
						ackResults.Add(result);
				}
				else
				{
					TraceUtil.Warning("ProcessAckRequest() is attempting to report an Undo threshold event ID {0} on alarm ID {1} which has already been reported",
						thresholdIndex, mId);
				}
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		///     Check for membership of the input in the dependency list.
		/// </summary>
		/// <param name="guid">The variable ID to check.</param>
		/// <returns>True if the supplied ID matches this object's ID.</returns>
		private bool AreYouAlive(Guid guid)
		{
			if (guid == mId)
				return true;
			return false;
		}

		/// <summary>
		///     Delegate for generic exists processing.
		/// </summary>
		/// <param name="guid">The variable ID to check.</param>
		/// <returns>True if the supplied ID matches this object's ID.</returns>
		private bool IsMyId(Guid guid)
		{
			if (guid == mId)
				return true;
			return false;
		}


		#endregion
	}
}
