/*
 * Builds a tree of areas and alarm groups for display, with selection and group flags that notify
 * bound views when changed. The area constructor adds an area's groups, then recurses into its
 * child areas, passing one shared map so each group id gets a single node that may appear under
 * several areas. Group nodes have an empty child collection.
 */
using System;
using System.ComponentModel;
using MisaLio.Common.Dto.Alarm;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MisaLio.Client.Alarm
{
	public class AlarmHierarchyItem : INotifyPropertyChanged
	{
		#region Properties
		public string Title { get; set; }
		public Guid Id { get; set; }
		public AlarmHierarchyItemCollection Items { get; set; }
		#endregion

		#region Properties
		private bool _isAlarmGroup;
		public bool IsAlarmGroup
		{
			get
			{
				return _isAlarmGroup;
			}
			set
			{
				_isAlarmGroup = value;
				NotifyPropetyChanged("IsAlarmGroup");
			}
		}
		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				_isSelected = value;
				NotifyPropetyChanged("IsSelected");
			}
		}
		#endregion

		#region Constructors
		public AlarmHierarchyItem()
		{
			Id = Guid.Empty;
			Title = string.Empty;
			_isAlarmGroup = true;
			Items = new AlarmHierarchyItemCollection();
		}

		public AlarmHierarchyItem(GroupDefinitionItem item)
		{
			Id = item.GroupId;
			Title = item.Description;
			_isAlarmGroup = true;
			Items = new AlarmHierarchyItemCollection();
		}

		public AlarmHierarchyItem(
			AreaDefinitionItem item,
			Dictionary<Guid, AlarmHierarchyItem> map)
		{
			Id = item.Id;
			Title = item.Name;
			_isAlarmGroup = false;
			Items = new AlarmHierarchyItemCollection();
			foreach (GroupDefinitionItem group in item.AlarmGroups)
			{
				// Reusing the mapped node keeps one object per group id across the whole tree, so
				// setting IsSelected on it shows under every area that lists the group.
				if (map.ContainsKey(group.GroupId))
				{
					Items.Add(map[group.GroupId]);
				}
				else
				{
					AlarmHierarchyItem sub = new AlarmHierarchyItem(group);
					map.Add(group.GroupId, sub);
					Items.Add(sub);
				}
			}
			foreach (AreaDefinitionItem area in item.Areas)
			{
				// Child areas are built with the same map, so groups met in an earlier branch are
				// reused here; nesting depth follows the area data.
				Items.Add(new AlarmHierarchyItem(area, map));
			}
		}
		#endregion

		#region Implementation of INotifyPropertyChanged
		protected void NotifyPropetyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		#endregion
		private bool _isSelected;
	}

	public class AlarmHierarchyItemCollection : ObservableCollection<AlarmHierarchyItem>
	{
		/// <summary>
		/// Key of the collection in SubscriptionPanel's resources.
		/// </summary>
		public const string THIS_NAME = "AlarmHierarchyItemCollection";
	}
}
