/*
 * Shows a running log of timestamped messages in a text box. A parallel list of entries lets
 * operator actions be deduplicated and old lines be trimmed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;

namespace MisaLio.Client.Alarm
{
	[DesignTimeVisible(false)]
	public partial class MessagePanel : UserControl
	{
		private const string LogMessageSeparator = "\r\n";
		private List<KeyValuePair<DateTime, string>> _logMessages;
		
		public MessagePanel()
		{
			this._logMessages=new List<KeyValuePair<DateTime, string>>();
			this.InitializeComponent();
		}

		public void LogMessage(string message, LogType logType)
		{
			lock(_logMessages)
			{
				if(logType==LogType.OperatorAction)
				{
					int firstIndex;
					
					// An operator action identical to the last logged message, whatever that
					// message's type, is dropped.
					if(_logMessages.Count > 0 && string.CompareOrdinal(this._logMessages[this._logMessages.Count-1].Value, message)==0)
								return;
					
					// Trimming runs before the new entry is added, so the log settles at 17
					// entries: 17 entries become 16 here and 17 again after the append. Each
					// removed entry also drops the first line of the text box.
					while(_logMessages.Count > 16)
					{
						_logMessages.RemoveAt(0);
						
						string txt=this._textBox.Text;
						
						firstIndex=txt.IndexOf(LogMessageSeparator);
						if(firstIndex >= 0)
						{
							this._textBox.Text=txt.Remove(0, firstIndex+LogMessageSeparator.Length);
						}
					}
				}

				InternalLogMessage(message);
			}
		}

		private void InternalLogMessage(string message)
		{
			DateTime now=DateTime.Now;
			this._logMessages.Add(new KeyValuePair<DateTime, string>(now, message));
			
			this._textBox.Text+=string.Format(CultureInfo.CurrentCulture, "{0} - {1} > {2}{3}", now.ToShortDateString(), now.ToLongTimeString(), message, LogMessageSeparator);
		}
	}
}
