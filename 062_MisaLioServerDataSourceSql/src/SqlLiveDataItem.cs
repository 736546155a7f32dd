using System;
using Configuration = System.Configuration;
using data = System.Data;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.DataSource.Sql
{
    #region Declarations
    /// <summary>
    /// Internal usage live data item
    /// </summary>
    class SqlLiveDataItem : LiveDataItemBase
    {
        public string ItemReadPath;

        /// <summary>
        /// internal usage c'tor.
        /// </summary>
        public SqlLiveDataItem()
        {         
        }

        /// <summary>
        /// Initializes the item with its read path and type.
        /// </summary>
        /// <param name="itemReadPath">The item's SQL read path.</param>
        /// <param name="itemTypeCode">The item's type.</param>
        public override void Initialize(string itemReadPath, TypeCode itemTypeCode)
        {
            base.Initialize(itemReadPath, itemTypeCode);
            this.ItemReadPath = itemReadPath;
        }
    }
    #endregion Declarations
}
