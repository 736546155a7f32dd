using System.Globalization;

namespace MisaLio.Server.LiveData
{
    /// <summary>
    /// Lookup of the live data service's hidden texts. The texts themselves are not part of this
    /// source: each lookup answers with its id as the text.
    /// </summary>
    internal static class StringResolver
    {
        public static string LookupString(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
