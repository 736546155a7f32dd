/*
 * Has the same signature as DataEventHandler: it takes one TrendDataEventArgs and returns nothing.
 */
namespace MisaLio.Client.Trend
{
    public delegate void UpdatesEventHandler(TrendDataEventArgs ea);
}
