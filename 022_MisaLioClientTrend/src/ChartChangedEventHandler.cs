/*
 * Declares a delegate type that takes no arguments and returns nothing.
 */
namespace MisaLio.Client.Trend
{
    public delegate void ChartChangedEventHandler();
}
