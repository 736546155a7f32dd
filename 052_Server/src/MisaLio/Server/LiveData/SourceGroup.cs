/*
 * Groups subscribed items under one named data source, keyed by Guid in Channels.
 */
using System;
using System.Collections.Generic;

namespace MisaLio.Server.LiveData
{

    internal class SourceGroup
    {
        #region Public Fields

        public string Name;

        public Dictionary<Guid, SubscribedItem> Channels = new Dictionary<Guid, SubscribedItem>();

        #endregion
        #region Ctor

        public SourceGroup()
        {
        }

        #endregion
    }
}
