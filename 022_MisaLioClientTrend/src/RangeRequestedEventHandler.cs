/*
 * Declares a delegate that passes one RangeRequestedEventArgs and returns nothing.
 */
namespace MisaLio.Client.Trend
{
    public delegate void RangeRequestedEventHandler(RangeRequestedEventArgs ea);
}
