/*
 * A byte-sized enum with four values, numbered 0 through 3.
 */
namespace MisaLio.Client.Trend
{
    public enum PenStyle : byte
    {
        Point,
        Line,
        Bar,
        Hlc
    }
}
