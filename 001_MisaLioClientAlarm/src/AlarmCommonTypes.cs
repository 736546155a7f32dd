/*
 * Supplies WPF binding converters and data types for an alarm summary view.
 * StateToForegroundConverter picks a text brush from an item's faulted and active flags, and reads
 * priority colours from the shared PriorityMap while holding a monitor lock on that map.
 * TimeConverter formats timestamps, and ViewConfiguration stores five view flags as booleans. The
 * event argument classes carry received events, errors, success messages and item counts.
 * LocalizedStrings exposes one shared string resource and turns a numeric multiplexer status into
 * a readable label.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MisaLio.Common;
using MisaLio.Common.Dto.Alarm;

namespace MisaLio.Client.Alarm
{
	public sealed class StateToForegroundConverter : IValueConverter
	{

		/// <summary>
		/// Faulted wins over active, so an item that is both faulted and active is painted gray.
		/// The value must be an AlarmSummaryItemAppearance, or the cast throws.
		/// </summary>
		object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			AlarmSummaryItemAppearance r= (AlarmSummaryItemAppearance) value;
			if (r.IsFaulted)
			{
				return new SolidColorBrush(Colors.Gray);
			}
			else
				if (r.IsActive)
				{
					// locked records whether Monitor.Enter actually took the lock, so the finally
					// block releases only a lock that is held.
					bool locked=false;
					PriorityMap map=null;
					try
					{
						map=PriorityMap.Current;
						// Locks on the map instance, so this brush lookup does not overlap with
						// other code that locks the same map.
						System.Threading.Monitor.Enter(map, ref locked);
						if (PriorityMap.Current.ForegroundBrushes.ContainsKey(r.Priority))
						{
							// An active item whose priority has no configured brush falls back to
							// black; for example, priority 3 missing from ForegroundBrushes gives
							// a black brush.
							return PriorityMap.Current.ForegroundBrushes[r.Priority];
						}
						else
							return new SolidColorBrush(Colors.Black);

					}
					finally
					{
						if(locked)
							System.Threading.Monitor.Exit(map);
					}
				}

				// Reached when the item is neither faulted nor active.
				return new SolidColorBrush(Colors.Gray);
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

	}

	public sealed class TimeConverter : IValueConverter
	{
		object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// DateTime.MinValue marks an unset time and shows as an empty cell. Any other value is
			// shown as a short date plus a long time in the current culture.
			DateTime time= (DateTime) value;
			if(time==DateTime.MinValue)
				return String.Empty;
			
			return time.ToShortDateString()+" "+time.ToLongTimeString();
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// The binary layout is five booleans in the order Serialize writes them. Deserialize must read
	/// them in the same order, and adding a flag changes the stored format for both methods.
	/// </summary>
	public class ViewConfiguration : SerializableItem<ViewConfiguration>
	{
		public bool IsSortOnTheFly;
		public bool IsAlarmDefinition;
		public bool IsAlarmState;
		public bool IsAlarmAck;
		public bool IsMessagePanel;
		public override void Deserialize(System.IO.BinaryReader r)
		{
			IsSortOnTheFly = r.ReadBoolean();
			IsAlarmDefinition = r.ReadBoolean();
			IsAlarmState = r.ReadBoolean();
			IsAlarmAck = r.ReadBoolean();
			IsMessagePanel = r.ReadBoolean();
		}

		public override void Serialize(System.IO.BinaryWriter w)
		{
			w.Write(IsSortOnTheFly);
			w.Write(IsAlarmDefinition);
			w.Write(IsAlarmState);
			w.Write(IsAlarmAck);
			w.Write(IsMessagePanel);
		}

		
	}

	public class AlarmSummaryDataReceivedEventArgs : EventArgs
	{
		private IEnumerable<AlarmEvent> _events;

		public IEnumerable<AlarmEvent> Events
		{
			get
			{
				return _events;
			}
		}

		public AlarmSummaryDataReceivedEventArgs(IEnumerable<AlarmEvent> events)
		{
			_events = events;


		}
	}

	public class AlarmSummaryErrorEventArgs : EventArgs
	{
		private string _description;
		private bool _isPeriodic;

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		public bool IsPeriodic
		{
			get { return _isPeriodic; }
			set { _isPeriodic = value; }
		}

		public AlarmSummaryErrorEventArgs(string description, bool isPeriodic)
		{
			Description = description;
			IsPeriodic = isPeriodic;
		}
	}

	public class AlarmSummarySuccessfulOperationEventArgs : EventArgs
	{
		private string _message;

		public string Message
		{
			get { return _message; }
		}

		public AlarmSummarySuccessfulOperationEventArgs(string message)
		{
			_message = message;
		}
	}

	/// <summary>
	/// Holds the counts for one summary update. The values are stored as given, with no check that
	/// the parts add up to TotalItems.
	/// </summary>
	public class AlarmSummaryUpdatedEventArgs : EventArgs
	{
		private int _totalItems;
		private int _activeItems;
		private int _ackedItems;
		private int _faultedItems;
		private int _shelvedItems;

		public int TotalItems
		{
			get { return _totalItems; }
			set { _totalItems = value; }
		}

		public int ActiveItems
		{
			get { return _activeItems; }
			set { _activeItems = value; }
		}

		public int AckedItems
		{
			get { return _ackedItems; }
			set { _ackedItems = value; }
		}

		public int FaultedItems
		{
			get { return _faultedItems; }
			set { _faultedItems = value; }
		}

		public int ShelvedItems
		{
			get { return _shelvedItems; }
			set { _shelvedItems = value; }
		}

		public AlarmSummaryUpdatedEventArgs(int totalItems, int activeItems, int ackedItems, int faultedItems, int shelvedItems)
		{
			TotalItems = totalItems;
			ActiveItems = activeItems;
			AckedItems = ackedItems;
			FaultedItems = faultedItems;
			ShelvedItems = shelvedItems;


		}

	}



	public class LocalizedStrings
	{
		/// <summary>
		/// A single Strings instance is shared by every LocalizedStrings object, so all bindings
		/// see the same resource.
		/// </summary>
		private static Strings _stringResource = new Strings();
		public LocalizedStrings()
		{
		}

		public Strings StringResource
		{
			get
			{
				return _stringResource;
			}
		}

		/// <summary>
		/// Produces the enum member name followed by the raw number in parentheses. Any number that
		/// matches no listed member becomes Unknown with that number; for example, an unlisted
		/// value n gives Unknown(n).
		/// </summary>
		public static string MuxStatusToString(int status)
		{
			switch ((AlarmMuxResponseStatus) status)
			{
				case AlarmMuxResponseStatus.TagNotFound:
					return String.Format("{0}({1})", AlarmMuxResponseStatus.TagNotFound, status);
				case AlarmMuxResponseStatus.EventDefinitionNotFound:
					return String.Format("{0}({1})", AlarmMuxResponseStatus.EventDefinitionNotFound, status);
				case AlarmMuxResponseStatus.NoSummaryFound:
					return String.Format("{0}({1})", AlarmMuxResponseStatus.NoSummaryFound, status);
				case AlarmMuxResponseStatus.InvalidSummaryId:
					return String.Format("{0}({1})", AlarmMuxResponseStatus.InvalidSummaryId, status);
				case AlarmMuxResponseStatus.NoViewConfiguration:
					return String.Format("{0}({1})", AlarmMuxResponseStatus.NoViewConfiguration, status);
				case AlarmMuxResponseStatus.EventDefinitionsOnlyChecksumError:
					return String.Format("{0}({1})", AlarmMuxResponseStatus.EventDefinitionsOnlyChecksumError, status);
				case AlarmMuxResponseStatus.EventsIngestionRejected:
					return String.Format("{0}({1})", AlarmMuxResponseStatus.EventsIngestionRejected, status);
				case AlarmMuxResponseStatus.Success:
					return String.Format("{0}({1})", AlarmMuxResponseStatus.Success, status);
				default:
					return String.Format("{0}({1})", "Unknown", status);
			}
		}

	}
}
