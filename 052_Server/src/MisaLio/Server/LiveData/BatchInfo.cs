/*
 * Holds the bookkeeping for one batch: its item groups keyed by string, its client subscriptions
 * keyed by Guid, and a DefinitionChange counter. Each subscription records when it was last queried in UTC
 * (Expiry), its LastQueriedCookie and a ClientLifeSpan given at construction.
 */
using System;
using System.Collections.Generic;

namespace MisaLio.Server.LiveData
{
    internal class BatchSession
    {
        #region Public Fields

        public Guid Id;

        public Dictionary<string, SourceGroup> ItemsPerDataSource = new Dictionary<string, SourceGroup>();

        public Dictionary<Guid, ClientSubscription> Clients = new Dictionary<Guid, ClientSubscription>();

        public long DefinitionChange;

        #endregion

        #region Ctor

        public BatchSession(Guid batchId)
        {
            Id = batchId;
        }

        #endregion
    }

    internal class ClientSubscription
    {
        #region Public Fields

        public DateTime Expiry = DateTime.UtcNow;

        public long LastQueriedCookie;

        public TimeSpan ClientLifeSpan;

        #endregion

        #region Ctor

        public ClientSubscription(TimeSpan timeout)
        {
            ClientLifeSpan = timeout;
        }

        #endregion
    }
}
