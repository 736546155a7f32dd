using System.Collections.Generic;
using System.Text;
using System;

namespace MisaLio.Common
{
    /// <summary>
    /// Represents list of guids that can be serialized to string and
    /// deserialized from string.
    /// </summary>
    public class SerializableGuidList : List<Guid>
    {
        /// <summary>
        /// Initializes a new instance of the SerializableGuidList class.
        /// </summary>
        public SerializableGuidList()
        {
            // No code needed
        }

        /// <summary>
        /// Initializes a new instance of the SerializableGuidList class.
        /// </summary>
        public SerializableGuidList(List<Guid> guidList)
        {
            foreach(Guid guid in guidList)
            {
                this.Add(guid);
            }
        }
        
        /// <summary>
        /// Serializes this guid list to a string.
        /// </summary>
        /// <returns>A string representing this guid list.</returns>
        public string Serialize()
        {
            StringBuilder builder = new StringBuilder();
            
            foreach(Guid guid in this)
            {
                builder.Append(guid);
                builder.Append(';');
            }
            
            return builder.ToString();
        }
        
        /// <summary>
        /// Deserializes a guid list from a string
        /// </summary>
        /// <param name="serializedContent">The serialized string to deserialize.</param>
        public void Deserialize(string serializedContent)
        {
            this.Clear();
            
            if(serializedContent == null)
            {
                return;
            }
            
            int i = 0;
            while(i < serializedContent.Length)
            {
                int semicolonIndex = serializedContent.IndexOf(';', i);
                if(semicolonIndex == -1)
                {
                    semicolonIndex = serializedContent.Length;
                    
                    // Last line may be spurious (empty) line, length 0
                    if((semicolonIndex - i) == 0)
                    {
                        break;
                    }
                }
                
                string guidString = serializedContent.Substring(i, semicolonIndex - i);
                if(guidString.Length == 0)
                {
                    throw new ArgumentException("Guid cannot be empty");
                }
                
                try
                {
                    Guid guid = new Guid(guidString);
                    this.Add(guid);
                }
                catch (FormatException)
                {
                    throw new ArgumentException("Invalid guid format: " + guidString
                        + ", found in guid list: " + serializedContent);
                }
                
                i = semicolonIndex + 1;
            }
        }
    }
}
