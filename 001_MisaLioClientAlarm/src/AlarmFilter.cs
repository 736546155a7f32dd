/*
 * Holds a named set of on/off switches for alarm states (acked, unacked, active, inactive, valid,
 * faulted) plus one switch per priority value, and raises PropertyChanged when a switch is set
 * through its property. New filters start with every switch on. Serialize and Deserialize use the
 * same fixed field order, so they must change together. IsPriority0 to IsPriority7 reach priority
 * entries by their position in the dictionary, not by value, through the two wf_ helpers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using MisaLio.Common;
using MisaLio.Common.Dto.Alarm;
using System.Windows;
using System.Windows.Controls;

namespace MisaLio.Client.Alarm
{
	public class AlarmFilter : SerializableItem<AlarmFilter>, INotifyPropertyChanged
	{
		#region Fields

		protected	string						_title;
		protected	bool						_isAcked;
		protected	bool						_isUnacked;
		protected	bool						_isActive;
		protected	bool						_isInactive;
		protected	bool						_isValid;
		protected	bool						_isFaulted;
		/// <summary>
		/// Maps a priority value to whether that priority passes; a value with no entry counts as
		/// enabled.
		/// </summary>
		protected	Dictionary<int, bool>	_isPriority	=	new Dictionary<int, bool>();

		public			event		PropertyChangedEventHandler		PropertyChanged;
		#endregion

		public AlarmFilter()
		{
			_isAcked		=	true;
			_isUnacked	=	true;
			_isActive	=	true;
			_isInactive	=	true;
			_isValid		=	true;
			_isFaulted	=	true;
		}

		public AlarmFilter(string name, PriorityLevelItemList levels)
		{
			_title		=	name;
			_isAcked		=	true;
			_isUnacked	=	true;
			_isActive	=	true;
			_isInactive	=	true;
			_isValid		=	true;
			_isFaulted	=	true;
			// Adding a duplicate priority value throws ArgumentException, so levels must hold
			// distinct values.
			foreach(PriorityLevelItem item in levels)
			{
				_isPriority.Add(item.Value, true);
			}
		}

		public AlarmFilter(AlarmFilter other)
		{
			_title			=	other.Title;
			_isAcked			=	other.IsAcked;
			_isUnacked		=	other.IsUnacked;
			_isActive		=	other.IsActive;
			_isInactive		=	other.IsInactive;
			_isValid			=	other.IsValid;
			_isFaulted		=	other.IsFaulted;
			// Entries are copied into this filter's own dictionary, so changing one filter's
			// priority switches leaves the other alone.
			foreach (int item in other._isPriority.Keys)
			{
				_isPriority.Add(item, other._isPriority[item]);
			}
		}

		public override void Deserialize(BinaryReader br)
		{
			_title		=	br.ReadString();
			_isAcked		=	br.ReadBoolean();
			_isUnacked	=	br.ReadBoolean();
			_isActive	=	br.ReadBoolean();
			_isInactive	=	br.ReadBoolean();
			_isValid		=	br.ReadBoolean();
			_isFaulted	=	br.ReadBoolean();
			// Clearing first means the result holds only the stored pairs, not entries left from a
			// constructor.
			lock (_isPriority)
			{
				_isPriority.Clear();
				int count	=	br.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					_isPriority.Add(br.ReadInt32(), br.ReadBoolean());
				}
			}
		}

		public override void Serialize(BinaryWriter wtr)
		{
			wtr.Write(_title);
			wtr.Write(_isAcked);
			wtr.Write(_isUnacked);
			wtr.Write(_isActive);
			wtr.Write(_isInactive);
			wtr.Write(_isValid);
			wtr.Write(_isFaulted);
			lock (_isPriority)
			{
				// After the six flags comes an Int32 count, then one Int32 value and one Boolean
				// per entry, which is the order Deserialize reads back.
				wtr.Write(_isPriority.Keys.Count);
				foreach (int index in _isPriority.Keys)
				{
					wtr.Write(index);
					wtr.Write(_isPriority[index]);
				}
			}
		}

		public bool IsPriority(int priority)
		{
			try
			{
				// A missing key throws KeyNotFoundException, which is caught so unknown priorities
				// are treated as enabled.
				return _isPriority[priority];
			}
			catch (System.Exception)
			{
				return true;
			}
		}

		/// <summary>
		/// Returns the entry at position index in the dictionary's enumeration. For example, with
		/// keys 1, 5 and 9 enumerated in that order, index 1 reads the entry for 5; an index past
		/// the end yields true.
		/// </summary>
		private bool wf_get_IsPriority(int index)
		{
			int j = 0;
			lock (_isPriority)
			{
				foreach (int key in _isPriority.Keys)
				{
					if (j++ == index)
					{
						return _isPriority[key];
					}
				}
			}
			return true;
		}

		private void wf_set_IsPriority(int index, bool value)
		{
			int j = 0;
			lock (_isPriority)
			{
				foreach (int key in _isPriority.Keys)
				{
					// Remove then Add stores the new value, and the break leaves the loop before
					// the enumerator moves on over the changed dictionary. An index past the end
					// changes nothing and raises no event.
					if (j++ == index)
					{
						if (_isPriority.ContainsKey(key))
						{
							_isPriority.Remove(key);
						}
						_isPriority.Add(key, value);
						OnPropertyChanged("IsPriority" + index.ToString());
						break;
					}
				}
			}
		}

		/// <summary>
		/// Eight fixed slots for binding: with fewer levels, the extra slots read true and ignore
		/// writes.
		/// </summary>
		public bool IsPriority0
		{
			get	{	return wf_get_IsPriority(0);	}
			set	{	wf_set_IsPriority(0, value);	}
		}

		public bool IsPriority1
		{
			get	{	return wf_get_IsPriority(1);	}
			set	{	wf_set_IsPriority(1, value);	}
		}

		public bool IsPriority2
		{
			get	{	return wf_get_IsPriority(2);	}
			set	{	wf_set_IsPriority(2, value);	}
		}

		public bool IsPriority3
		{
			get	{	return wf_get_IsPriority(3);	}
			set	{	wf_set_IsPriority(3, value);	}
		}

		public bool IsPriority4
		{
			get	{	return wf_get_IsPriority(4);	}
			set	{	wf_set_IsPriority(4, value);	}
		}

		public bool IsPriority5
		{
			get	{	return wf_get_IsPriority(5);	}
			set	{	wf_set_IsPriority(5, value);	}
		}

		public bool IsPriority6
		{
			get	{	return wf_get_IsPriority(6);	}
			set	{	wf_set_IsPriority(6, value);	}
		}

		public bool IsPriority7
		{
			get	{	return wf_get_IsPriority(7);	}
			set	{	wf_set_IsPriority(7, value);	}
		}

		public string Title
		{
			get	{	return _title;					}
			set
			{
				_title	=	value;
				OnPropertyChanged("Title");
			}
		}

		public bool IsAcked
		{
			get	{	return _isAcked;				}
			set
			{
				_isAcked		=	value;
				OnPropertyChanged("IsAcked");
			}
		}

		public bool IsUnacked
		{
			get	{	return _isUnacked;			}
			set
			{
				_isUnacked	=	value;
				OnPropertyChanged("IsUnacked");
			}
		}

		public bool IsActive
		{
			get	{	return _isActive;				}
			set
			{
				_isActive	=	value;
				OnPropertyChanged("IsActive");
			}
		}

		public bool IsInactive
		{
			get	{	return _isInactive;			}
			set
			{
				_isInactive	=	value;
				OnPropertyChanged("IsInactive");
			}
		}

		public bool IsValid
		{
			get	{	return _isValid;				}
			set
			{
				_isValid		=	value;
				OnPropertyChanged("IsValid");
			}
		}

		public bool IsFaulted
		{
			get	{	return _isFaulted;			}
			set
			{
				_isFaulted	=	value;
				OnPropertyChanged("IsFaulted");
			}
		}

		protected					virtual		void OnPropertyChanged(string propName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}
	}
}
