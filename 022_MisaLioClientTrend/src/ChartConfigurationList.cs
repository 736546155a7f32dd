/*
 * Declares a list type for ChartConfiguration items, adding nothing to its base
 * SerializableItemList.
 */
using MisaLio.Common;

namespace MisaLio.Client.Trend
{
    public class ChartConfigurationList : SerializableItemList<ChartConfiguration>
    {
    }
}
