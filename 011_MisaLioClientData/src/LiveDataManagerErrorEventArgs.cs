using System;

namespace MisaLio.Client.Data
{
    /// <summary>
    /// Arguments of error event.
    /// </summary>
    public class LiveDataManagerErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets error description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="description">Error description.</param>
        public LiveDataManagerErrorEventArgs(string description)
        {
            Description = description;
        }
    }
}
