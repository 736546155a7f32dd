/*
 * Scroller is 0 and Chart is 1; ITrendDataProvider's requests take one of these.
 */
namespace MisaLio.Client.Trend
{
    public enum TrendingDataTarget
    {
        Scroller,
        Chart
    }
}
