using MisaLio.Expression;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MisaLio.Server.LiveData
{
    /// <summary>
    /// A live data multiplexing node.
    /// </summary>
    public abstract class MuxItem
    {
        /// <summary>
        /// Identifies this node.
        /// </summary>
        protected System.Guid _id;

        /// <summary>
        /// An expression that defines the value of the node.
        /// </summary>
        protected string _expression;

        /// <summary>
        /// Some metadata.
        /// </summary>
        protected string _description;

        /// <summary>
        /// Called when live data items that affect this instance have changed.
        /// </summary>
        /// <param name="variableValues">Maps names of variables to the variables themselves.</param>
        /// <param name="timestamp">Time at which data items were generated. All data items are from the same execute.</param>
        /// <param name="queuedItems">List of <see cref="MisaLio.Server.LiveData.MuxItem"/>s to which callback were dispatched.</param>
        public abstract int OnDataItemsChanged(Dictionary<string, IVariable> variableValues, DateTime timestamp, ICollection queuedItems);

        /// <summary>
        /// Called when a fault occurs that affects this instance.
        /// </summary>
        /// <param name="timestamp">Time at which the fault occurred.</param>
        /// <param name="queuedItems">List of <see cref="MisaLio.Server.LiveData.MuxItem"/>s to which callback were dispatched.</param>
        public abstract void OnFault(DateTime timestamp, ICollection queuedItems);

        /// <summary>
        /// Get the description of this node.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
        }

        /// <summary>
        /// Get the expression that defines the value of this node.
        /// </summary>
        public string Expression
        {
            get
            {
                return _expression;
            }
        }

        /// <summary>
        /// Get a GUID that identifies this node.
        /// </summary>
        public Guid Id
        {
            get
            {
                return _id;
            }
        }
    }
}
