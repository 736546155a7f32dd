using System.Globalization;

namespace MisaLio.Client.Trend
{
    /// <summary>
    /// Lookup of the trend control's hidden texts (element names, formats, labels). The texts themselves are
    /// not part of this source: each lookup answers with its id as the text.
    /// </summary>
    internal static class ResourceStrings
    {
        public static string GetInternedString(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The same lookup under the name that TrendChart calls.
    /// </summary>
    internal static class StringResolver
    {
        public static string GetInternedString(int id)
        {
            return ResourceStrings.GetInternedString(id);
        }
    }
}
