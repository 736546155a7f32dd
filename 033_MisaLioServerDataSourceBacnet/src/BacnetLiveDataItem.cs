/*
 * Holds one subscribed BACnet property. Initialize keeps the path, marks the item NotInitialized
 * and has BacnetPathParser fill in the object type, instance, property and index.
 * SubscriptionItemMap keys these items by their path string.
 */
using System;
using MisaLio.Common;
using MisaLio.Server.DataSource;

namespace MisaLio.Server.DataSource.Bacnet
{
    /// <summary>
    /// A subscribed property of a BACnet object, kept in the map under its path.
    /// </summary>
    public class BacnetLiveDataItem : LiveDataItemBase
    {
        public string ItemPath;
        public ApduObjectTypes ObjectType;
        public uint Instance;
        public ApduProperties Property;
        public int Index;
        public DateTime LastRequested;

        public override void Initialize(string itemReadPath, TypeCode itemTypeCode)
        {
            base.Initialize(itemReadPath, itemTypeCode);
            ItemPath = itemReadPath;
            ItemStatusCode = ItemStatusCode.NotInitialized;
            BacnetPathParser.ParsePath(itemReadPath, out ObjectType, out Instance, out Property, out Index);
        }
    }

    internal class SubscriptionItemMap : SubscriptionItemStringMapBase<BacnetLiveDataItem>
    {
    }
}
