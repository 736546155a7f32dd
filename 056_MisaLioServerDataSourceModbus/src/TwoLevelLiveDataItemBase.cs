using System;

namespace MisaLio.Server.DataSource.Modbus
{
    /// <summary>
    /// A live data item kept in a two-level subscription map under two keys.
    /// </summary>
    public abstract class TwoLevelLiveDataItemBase<T1, T2> : LiveDataItemBase
    {
        public abstract void Initialize(T1 key1, T2 key2, string itemReadPath, TypeCode itemTypeCode);
    }
}
