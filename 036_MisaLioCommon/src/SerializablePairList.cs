using System;
using System.Collections.Generic;
using System.Text;

namespace MisaLio.Common
{
	/// <summary>
	/// Implements handy serialization to String functionality. Pairs are separated by ';', pair
	/// entries are separated by '='.
	/// </summary>
	public class SerializablePairList : List<KeyValuePair<string, string>>
	{

		private enum ParseState
		{
			Key,
			Value
		}

		/// <summary>
		/// Constructs empty list of <see cref="KeyValuePair{TKey, TValue}"/>s.
		/// </summary>
		public SerializablePairList() { }

		/// <summary>
		/// Constructs a pair list from a regular list of pairs.
		/// </summary>
		/// <param name="pairList">
		/// List of (string, string) pairs. It cannot be null.
		/// </param>
		public SerializablePairList(List<KeyValuePair<string, string>> pairList)
		{
			Dictionary<string, bool> map = new Dictionary<string, bool>();
			foreach (KeyValuePair<string, string> pair in pairList)
			{
				AddPair(pair.Key, pair.Value, map, null);
			}
		}

		/// <summary>
		/// Represents a parameter list as a delimited string, for example a=b;c=d.
		/// </summary>
		/// <returns>Formatted string.</returns>
		public string Serialize()
		{
			StringBuilder builder = new StringBuilder();
			foreach (KeyValuePair<string, string> pair in this)
			{
				if (pair.Key.IndexOf(';') != -1 ||
					pair.Key.IndexOf('=') != -1)
				{
					throw new ArgumentException(
						string.Format("Parameter names cannot contain ';' or '='. Parameter name {0}, value {1}",
							pair.Key, pair.Value
							)
						);
				}
				// make sure value delimiters are escaped
				string value = pair.Value;
				// need to escape the \ first because we use '\' to escape other characters
				if (value.IndexOf('\\') != -1)
				{
					value = value.Replace(@"\", @"\\");
				}
				if (value.IndexOf('=') != -1)
				{
					value = value.Replace("=", @"\=");
				}
				if (value.IndexOf(';') != -1)
				{
					value = value.Replace(";", @"\;");
				}
				builder.Append(pair.Key);
				builder.Append('=');
				builder.Append(value);
				builder.Append(';');
			}
			return builder.ToString();
		}

		/// <summary>
		/// Creates a list of parameters from a string of the following form:
		/// { param1=value1;param2=value2; ... paramN=valueN }. It cannot be null.
		/// </summary>
		/// <param name="serializedContent">String containing the parameter list.</param>
		public void Deserialize(string serializedContent)
		{
			this.Clear();
			Dictionary<string, bool> map = new Dictionary<string, bool>();
			int currentStartIndex = 0;
			// whether we are looking for a parameter name or a value
			ParseState state = ParseState.Key;
			StringBuilder name = new StringBuilder();
			StringBuilder value = new StringBuilder();
			while (true)
			{
				// first search for the escape character, the value delimiter or the param delimiter
				int delimiterIndex = -1;
				// find the next delimiter/name
				if (currentStartIndex < serializedContent.Length)
				{
					delimiterIndex = serializedContent.IndexOfAny(new char[]{
						'\\',
						'=',
						';'},
						currentStartIndex);
				}
				if (delimiterIndex == -1)
				{
					// there is no delimiter at the end, the rest of the string should be treated
					// all as the value
					if (state != ParseState.Value)
					{
						name.Append(serializedContent, currentStartIndex, serializedContent.Length - currentStartIndex);
						if (name.Length > 0)
						{
							throw new ArgumentException("Parameter name must be followed by '=' and a value. " + 
								"Parameter string in question:" + 
								serializedContent);
						}
						break;
					}

					if (name.Length == 0)
					{
						throw new ArgumentException("Parameter name cannot be empty. " + 
							"Parameter string in question:" + serializedContent);
					}

					value.Append(serializedContent, currentStartIndex, serializedContent.Length - currentStartIndex);
					AddPair(name.ToString(), value.ToString(), map, serializedContent);
					break;
				}

				if (serializedContent[delimiterIndex] == '\\')
				{
					if (state != ParseState.Value)
					{
						// the escape char can only be in the parameter value
						throw new ArgumentException("Backslash is not allowed in the parameter name. " +
							"Parameter string in question:" + serializedContent);
					}
					// this is an escape char, make sure that it's followed by a character to escape
					if (delimiterIndex >= serializedContent.Length - 1)
					{
						throw new ArgumentException(string.Format(
							"Invalid backslash in the end of the parameter string {0}. " +
							"Have you forgotten to escape it?",
							serializedContent));
					}
					char escapedChar = serializedContent[delimiterIndex+1];
					if (escapedChar == '=' ||
						escapedChar == ';' ||
						escapedChar == '\\')
					{
						value.Append(serializedContent, currentStartIndex, delimiterIndex - currentStartIndex);
						value.Append(escapedChar);
						currentStartIndex = delimiterIndex + 2;
					}
					else
					{
						throw new ArgumentException(string.Format(
							"Invalid escaped character {0}. Parameter string in question {1}",
							escapedChar,
							serializedContent
							));
					}
				}
				else if (serializedContent[delimiterIndex] == '=')
				{
					if (state == ParseState.Value)
					{
						// the param/value delimiter is not allowed in the parameter value
						throw new ArgumentException("= is not allowed in the parameter value. Have you forgotten to escape " +
							"it? Parameter string in question:" + serializedContent);
					}
					name.Append(serializedContent, currentStartIndex, delimiterIndex - currentStartIndex);
					state = ParseState.Value;
					value.Length = 0;
					currentStartIndex = delimiterIndex + 1;
				}
				else if (serializedContent[delimiterIndex] == ';')
				{
					if (state != ParseState.Value)
					{
						// the param delimiter is not allowed in the parameter name
						throw new ArgumentException("; is not allowed in the parameter name. " +
							"Parameter string in question:" + serializedContent);
					}
					value.Append(serializedContent, currentStartIndex, delimiterIndex - currentStartIndex);
					AddPair(name.ToString(), value.ToString(), map, serializedContent);
					state = ParseState.Key;
					name.Length = 0;
					currentStartIndex = delimiterIndex + 1;
				}
				else
				{
					throw new InvalidOperationException(
						"SerializablePairList.Deserialize() entered invalid state, found character " +
						serializedContent[delimiterIndex]);
				}
			}
		}

		private void AddPair(string key, string value, Dictionary<string, bool> map, string serializedContent)
		{
			if (map.ContainsKey(key))
			{
				throw new ArgumentException(
					string.Format("Duplicate parameter {0}, value {1}. Parameter string in " +
						"question:{2}", key, value, serializedContent));
			}
			map.Add(key, true);
			this.Add(new KeyValuePair<string, string>(key, value));
		}
	}
}
