/*
 * Event data carrying only the id of a removed batch.
 */
using System;

namespace MisaLio.Server.LiveData
{
    public class BatchRemovedEventArgs : EventArgs
    {
        public Guid BatchId;
    }
}
