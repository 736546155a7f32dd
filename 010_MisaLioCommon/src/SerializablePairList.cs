/*
 * Stores ordered string key-value pairs and converts them to and from a text form in which each
 * pair is written as key=value followed by ';'. Serialize escapes backslash, '=' and ';' inside
 * values with a backslash and rejects keys containing ';' or '='. Deserialize reverses this in one
 * pass, switching between a key state and a value state. Both the list constructor and Deserialize
 * send every pair through AddPair with a fresh key map, so duplicate keys raise ArgumentException.
 * Deserialize clears the list first, so an exception leaves only the pairs parsed before it.
 */
using System.Collections.Generic;
using System.Text;
using System;

namespace MisaLio.Common
{
    /// <summary>
    /// Represents list of key-value pairs that can be serialized to string and
    /// deserialized from string.
    /// </summary>
    public class SerializablePairList : List<KeyValuePair<string, string>>
    {
        /// <summary>
        /// Initializes a new instance of the SerializablePairList class.
        /// </summary>
        public SerializablePairList()
        {
            // No code needed
        }

        /// <summary>
        /// Initializes a new instance of the SerializablePairList class using
        /// supplied map of pairs.
        /// </summary>
        /// <param name="pairList">Pairs list to use.</param>
        /// <remarks>
        /// Each key-value pair in the incoming collection must be unique, i. e.
        /// the collection cannot contain duplicate values
        /// </remarks>
        public SerializablePairList(List<KeyValuePair<string, string>> pairList)
        {
            // Tracks keys already added by this constructor; only keys are compared, so two pairs
            // with the same key and different values are still rejected.
            Dictionary<string, bool> map = new Dictionary<string, bool>();

            foreach (KeyValuePair<string, string> pair in pairList)
            {
                // No source string exists here, so the duplicate-key message ends with an empty
                // parameter string.
                AddPair(pair.Key, pair.Value, map, null);
            }
        }

        public string Serialize()
        {
            StringBuilder builder = new StringBuilder();

            foreach (KeyValuePair<string, string> pair in this)
            {
                // Keys are written unescaped, so a ';' or '=' in a key would break the pair
                // boundaries on reading back.
                if ((pair.Key.IndexOf(';') > -1) || (pair.Key.IndexOf('=') > -1))
                {
                    throw new ArgumentException(string.Format(
                        "Parameter names cannot contain ';' or '='. Parameter name {0}, value {1}",
                        pair.Key, pair.Value));
                }

                string s = pair.Value;
                // Backslashes must be doubled before '=' and ';' are escaped; otherwise the
                // backslashes added for them would be doubled too. For example, the value a=b
                // becomes a\=b.
                if (s.IndexOf('\\') > -1)
                {
                    s = s.Replace("\\", "\\\\");
                }

                if (s.IndexOf('=') > -1)
                {
                    s = s.Replace("=", "\\=");
                }

                if (s.IndexOf(';') > -1)
                {
                    s = s.Replace(";", "\\;");
                }

                // The pair ("x", "a;b") is written as x=a\;b; and every pair, including the last,
                // ends with ';'.
                builder.Append(pair.Key);
                builder.Append('=');
                builder.Append(s);
                builder.Append(';');
            }

            return builder.ToString();
        }

        public void Deserialize(string serializedContent)
        {
            this.Clear();

            Dictionary<string, bool> map = new Dictionary<string, bool>();

            int i = 0;
            ParseState state = ParseState.Key;
            StringBuilder name = new StringBuilder();
            StringBuilder value = new StringBuilder();

            // Each pass finds the next backslash, '=' or ';' from i and consumes the text before
            // it. For example, a=1\;2;b=3 yields (a, "1;2") and then (b, "3").
            while (true)
            {
                int index = -1;
                if (i < serializedContent.Length)
                {
                    index = serializedContent.IndexOfAny(
                        new char[] { '\\', '=', ';' }, i);
                }

                // No special character remains. In key state the leftover text must be empty,
                // which also makes an empty input give an empty list. In value state the final
                // pair may lack its closing ';'.
                if (index == -1)
                {
                    if (state == ParseState.Key)
                    {
                        name.Append(serializedContent, i,
                            serializedContent.Length - i);

                        if (name.Length > 0)
                        {
                            throw new ArgumentException("Parameter name must be "
                                + "followed by '=' and a value. Parameter string "
                                + "in question:" + serializedContent);
                        }
                    }
                    else
                    {
                        if (name.Length == 0)
                        {
                            throw new ArgumentException("Parameter name cannot be "
                                + "empty. Parameter string in question:"
                                + serializedContent);
                        }

                        value.Append(serializedContent, i,
                            serializedContent.Length - i);

                        AddPair(name.ToString(), value.ToString(), map, serializedContent);
                    }
                    break;
                }

                char c = serializedContent[index];

                if (c == '\\')
                {
                    if (state == ParseState.Key)
                    {
                        throw new ArgumentException("Backslash is not allowed in the "
                            + "parameter name. Parameter string in question:" +
                            serializedContent);
                    }

                    // A backslash needs a following character to escape.
                    if (!(index < serializedContent.Length - 1))
                    {
                        throw new ArgumentException(string.Format(
                            "Invalid backslash in the end of the parameter string {0}. "
                            + "Have you forgotten to escape it?", serializedContent));
                    }

                    char escaped = serializedContent[index + 1];

                    if ((escaped == '=') || (escaped == ';') || (escaped == '\\'))
                    {
                        value.Append(serializedContent, i, index - i);
                        value.Append(escaped);
                        // Skips both the backslash and the escaped character, so an escaped '=' or
                        // ';' never changes the state.
                        i = index + 2;
                    }
                    else
                    {
                        throw new ArgumentException(string.Format(
                            "Invalid escaped character {0}. Parameter string in question {1}",
                            escaped, serializedContent));
                    }
                }
                else if (c == '=')
                {
                    // An unescaped '=' inside a value is rejected rather than taken as part of it.
                    if (state == ParseState.Value)
                    {
                        throw new ArgumentException("= is not allowed in the "
                            + "parameter value. Have you forgotten to escape it? "
                            + "Parameter string in question:" + serializedContent);
                    }

                    name.Append(serializedContent, i, index - i);
                    state = ParseState.Value;

                    // Clears the previous pair's value so the new value starts empty.
                    value.Length = 0;
                    i = index + 1;
                }
                else if (c == ';')
                {
                    if (state == ParseState.Key)
                    {
                        throw new ArgumentException("; is not allowed in the parameter "
                            + "name. Parameter string in question:" + serializedContent);
                    }

                    // Ends the current value and records the pair, then returns to reading a key.
                    value.Append(serializedContent, i, index - i);

                    AddPair(name.ToString(), value.ToString(), map, serializedContent);

                    state = ParseState.Key;
                    name.Length = 0;
                    i = index + 1;
                }
                else
                {
                    // IndexOfAny only finds the three handled characters, so this branch guards an
                    // impossible case.
                    throw new InvalidOperationException(
                        "SerializablePairList.Deserialize() entered invalid state, " +
                        "found character " + c);
                }
            } // while
        }

        /// <summary>
        /// Rejects a key already present in the map for the current constructor or Deserialize
        /// call, then records it and appends the pair. The map is not compared against pairs added
        /// to the list in other ways.
        /// </summary>
        private void AddPair(string key, string value,
            Dictionary<string, bool> map, string serializedContent)
        {
            if (map.ContainsKey(key))
            {
                throw new ArgumentException(string.Format(
                    "Duplicate parameter {0}, value {1}. Parameter string in question:{2}",
                    key, value, serializedContent));
            }

            map.Add(key, true);



            base.Add(new KeyValuePair<string, string>(key, value));
        }

        /// <summary>
        /// Key holds while reading up to '='; Value holds from there up to an unescaped ';' or the
        /// end of the string.
        /// </summary>
        private enum ParseState
        {
            Key,
            Value
        }
    }
}
