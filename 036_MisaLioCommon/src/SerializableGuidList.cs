using System;
using System.Collections.Generic;
using System.Text;

namespace MisaLio.Common
{
	/// <summary>
	/// Implements handy serialization to String functionality. Guids are separated by ';'.
	/// </summary>
	public class SerializableGuidList : List<Guid>
	{
		/// <summary>
		/// Constructs empty list of <see cref="Guid"/>s.
		/// </summary>
		public SerializableGuidList() { }

		/// <summary>
		/// Constructs a guid list from a regular list.
		/// </summary>
		/// <param name="guidList">
		/// List of guids. It cannot be null.
		/// </param>
		public SerializableGuidList(List<Guid> guidList)
		{
			foreach (Guid guid in guidList)
			{
				this.Add(guid);
			}
		}

		/// <summary>
		/// Represents a guid list as a delimited string, for example a;b;c;.
		/// </summary>
		/// <returns>Formatted string.</returns>
		public string Serialize()
		{
			StringBuilder builder = new StringBuilder();
			foreach (Guid pair in this)
			{
				builder.Append(pair);
				builder.Append(';');
			}
			return builder.ToString();
		}

		/// <summary>
		/// Creates a list of guids from a string of the following form:
		/// { guid1;guid2; ... guidN }. A null string results in an empty list.
		/// </summary>
		/// <param name="serializedContent">String containing the guid list.</param>
		public void Deserialize(string serializedContent)
		{
			this.Clear();
			if (serializedContent == null)
			{
				return;
			}

			int currentStartIndex = 0;
			while (currentStartIndex < serializedContent.Length)
			{
				// first search for the delimiter
				int delimiterIndex = serializedContent.IndexOf(';', currentStartIndex);
				if (delimiterIndex == -1)
				{
					// there is no delimiter at the end, the rest of the string should be treated
					// as a single value
					delimiterIndex = serializedContent.Length;
					if (delimiterIndex - currentStartIndex == 0)
					{
						// empty serializedContent string
						return;
					}
				}

				// we found the guid
				string guidString = serializedContent.Substring(currentStartIndex, delimiterIndex - currentStartIndex);
				if (guidString.Length == 0)
				{
					throw new ArgumentException("Guid cannot be empty");
				}
				try
				{
					this.Add(new Guid(guidString));
				}
				catch (FormatException)
				{
					throw new ArgumentException("Invalid guid format: " + guidString + ", found in guid list: " + serializedContent);
				}

				// now we advance the index past the delimiter
				currentStartIndex = delimiterIndex + 1;
			}
		}
	}
}
