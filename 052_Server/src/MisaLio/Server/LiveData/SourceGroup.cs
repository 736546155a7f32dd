/*
 * Groups subscribed items under one named data source, keyed by Guid in ItemDefinitions.
 */
using System;
using System.Collections.Generic;

namespace MisaLio.Server.LiveData
{

    internal class SourceGroup
    {
        #region Public Fields

        public string DataSourceName;

        public Dictionary<Guid, SubscribedItem> ItemDefinitions = new Dictionary<Guid, SubscribedItem>();

        #endregion
        #region Ctor

        public SourceGroup()
        {
        }

        #endregion
    }
}
