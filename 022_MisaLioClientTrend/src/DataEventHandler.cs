/*
 * Declares a delegate that passes one TrendDataEventArgs and returns nothing.
 */
namespace MisaLio.Client.Trend
{
    public delegate void DataEventHandler(TrendDataEventArgs ea);
}
