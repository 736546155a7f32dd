/*
 * Keeps a timestamped log of messages in a text box and mirrors each entry in a list, so the
 * oldest text line can be cut when the list is trimmed. LogMessage decides under a lock whether to
 * skip or trim, then AddToTextBox appends the entry to both the list and the box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MisaLio.Client.Trend
{
    /// <summary>
    /// Panel used to view application messages
    /// </summary>
    [System.ComponentModel.DesignTimeVisibleAttribute(false)]
    public partial class MessagePanel : UserControl
    {
        /// <summary>
        /// Ends each text box line; trimming looks for the first one to cut the oldest line.
        /// </summary>
        const string NewLine = "\r\n";

        System.Collections.Generic.List<
            System.Collections.Generic.KeyValuePair<DateTime, String>> _messages =
                new System.Collections.Generic.List<
                        System.Collections.Generic.KeyValuePair<DateTime, String>>();
		
		/// <summary>
		/// Constructor
		/// </summary>
		public MessagePanel()
		{
			this.InitializeComponent();
		}
		
		/// <summary>
        /// Append message to the end of the list.
        /// </summary>
        /// <param name="message">The message to append.</param>
        /// <param name="logType">The kind of message; repeated errors are skipped and old entries trimmed.</param>
		public void LogMessage (string message, LogType logType)
		{
			lock (_messages)
			{
                if (LogType.Error == logType)
                {
                    // An error that matches the last logged message (ordinal compare) is dropped,
                    // so repeats don't flood the box.
                    if (   _messages.Count > 0
                        && 0 == System.String.CompareOrdinal(_messages[_messages.Count - 1].Value, message))
                    {
                        return;
                    }

                    // Only errors trim: from 17 entries one is removed, leaving 16, and the add
                    // below makes 17 again. Each removal cuts the text up to and including the
                    // first separator.
                    while (_messages.Count > 16)
                    {
                        _messages.RemoveAt (0);
                        String text = _textBox.Text;
                        Int32 position = text.IndexOf (NewLine, 0);
                        if (position >= 0)
                            _textBox.Text = text.Remove (0, position + NewLine.Length);
                    }
                }

                AddToTextBox (message);
			}
		}

        private void AddToTextBox (String message)
        {
            DateTime date = DateTime.Now;
            _messages.Add (new System.Collections.Generic.
                KeyValuePair<DateTime, string> (date, message));
            // Each line reads short date, long time, a dash, then the message.
            _textBox.Text += String.Format ("{0} {1} - {2}{3}",
                date.ToShortDateString(), date.ToLongTimeString(), message, NewLine);
        }
	}
}
