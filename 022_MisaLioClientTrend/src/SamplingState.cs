/*
 * Unset is 0, so it is the value an uninitialized field holds.
 */
namespace MisaLio.Client.Trend
{
    internal enum SamplingState
    {
        Unset,
        Enabled,
        Disabled
    }
}
