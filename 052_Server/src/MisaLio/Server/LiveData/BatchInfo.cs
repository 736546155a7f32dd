/*
 * Holds the bookkeeping for one batch: its item groups keyed by string, its client subscriptions
 * keyed by Guid, and a Sequence counter. Each subscription records when it was created in UTC, a
 * Revision and a Timeout given at construction.
 */
using System;
using System.Collections.Generic;

namespace MisaLio.Server.LiveData
{
    internal class BatchSession
    {
        #region Public Fields

        public Guid BatchId;

        public Dictionary<string, SourceGroup> Items = new Dictionary<string, SourceGroup>();

        public Dictionary<Guid, ClientSubscription> Subscriptions = new Dictionary<Guid, ClientSubscription>();

        public long Sequence;

        #endregion

        #region Ctor

        public BatchSession(Guid batchId)
        {
            BatchId = batchId;
        }

        #endregion
    }

    internal class ClientSubscription
    {
        #region Public Fields

        public DateTime CreatedUtc = DateTime.UtcNow;

        public long Revision;

        public TimeSpan Timeout;

        #endregion

        #region Ctor

        public ClientSubscription(TimeSpan timeout)
        {
            Timeout = timeout;
        }

        #endregion
    }
}
