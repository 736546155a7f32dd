using System.Globalization;

namespace MisaLio.Server.Alarm
{
    /// <summary>
    /// Lookup of the alarm service's hidden texts. The texts themselves are not part of this source:
    /// each lookup answers with its id as the text.
    /// </summary>
    internal static class StringDecoder
    {
        public static string LookupString(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
