/*
 * History is an alias for Historical, so both equal 0; Live is 1.
 */
namespace MisaLio.Client.Trend
{
    public enum TrendingDataSource
    {
        Historical,
        Live,
        History = Historical
    }
}
