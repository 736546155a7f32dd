/*
 * Specializes SubscriptionItemStringMapBase for SqlLiveDataItem; the second constructor hands an
 * existing map to the base.
 */
namespace MisaLio.Server.DataSource.Sql
{
    internal class SubscriptionItemMap : SubscriptionItemStringMapBase<SqlLiveDataItem>
    {
        public SubscriptionItemMap()
        {
        }

        public SubscriptionItemMap(SubscriptionItemMap map)
          : base(map)
        {
        }
    }
}
