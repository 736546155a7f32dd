/*
 * A byte-sized enum with two values: Left is 0 and Right is 1.
 */
namespace MisaLio.Client.Trend
{
    public enum PenScale : byte
    {
        Left,
        Right
    }
}
