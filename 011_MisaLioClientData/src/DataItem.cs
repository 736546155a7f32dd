/*
 * Abstract base for a displayed value. Subclasses supply the value through GetValueAsObject, and
 * internal setters record status and source error text, raising PropertyChanged so bound elements
 * refresh. Subclasses call NotifyValueWritten after a write, which hands the item's Guid to
 * ValueWritten listeners.
 */
using MisaLio.Common;
using System;
using System.ComponentModel;
using System.Windows;


namespace MisaLio.Client.Data
{
	public abstract class DataItem : FrameworkElement, INotifyPropertyChanged, INotifyValueWritten
	{
		private ItemStatusCode _statusCode;
		private string _dataSourceErrorDescription;
		private Guid _id;

		#region Public Members
		public abstract object GetValueAsObject();

		public bool ReadAlways { get; set; }

		public DataItemAccess Access { get; set; }

		public string DataSource { get; set; }

		public string TemplateName { get; set; }

		public string Parameters { get; set; }

		public ItemStatusCode Status
		{
			get { return _statusCode; }
		}

		public string DataSourceErrorDescription
		{
			get { return _dataSourceErrorDescription; }
		}

		#endregion
		#region Internal Members
		internal bool IsDirty { get; set; }

		/// <summary>
		/// Sets the status code
		/// </summary>
		internal void SetStatusCode( ItemStatusCode statusCode)
		{
			_statusCode = statusCode;
			// Status has no public setter, so this notification is how bindings learn of a change.
			NotifyPropetyChanged("Status");
		}

		/// <summary>
		/// Sets the DataSource error descriprtion
		/// </summary>
		internal void SetDataSourceErrorDescription( string dataSourceErrorDescription)
		{
			_dataSourceErrorDescription = dataSourceErrorDescription;
			NotifyPropetyChanged( "DataSourceErrorDescription");
		}
		/// <summary>
		/// Gets or sets the item Id
		/// </summary>
		public string Id
		{
			get { return _id.ToString(); }
			// new Guid throws for null or for text that is not a Guid, and leaves the old id in
			// place; the getter returns the standard hyphenated form, whatever format was set.
			set { _id = new Guid(value); }
		}
		#endregion
		#region INotifyPropertyChanged Members
		/// <summary>
		/// Event that is raised whenever a property value changes
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		protected void NotifyPropetyChanged(string propertyName)
		{
			// Without this check, raising with no subscribers would throw NullReferenceException.
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#region INotifyValueWritten Members

		public event ValueWrittenEventHandler ValueWritten;

		protected void NotifyValueWritten()
		{
			if (ValueWritten != null)
				ValueWritten(this, new ValueWrittenEventArgs(this._id));
		}
		
		#endregion
	}
}
