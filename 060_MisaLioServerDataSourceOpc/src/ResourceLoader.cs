using System.Globalization;

namespace MisaLio.Server.DataSource.Opc
{
    /// <summary>
    /// Lookup of the data source's hidden texts. The texts themselves are not part of this source:
    /// each lookup answers with its id as the text.
    /// </summary>
    internal static class ResourceLoader
    {
        public static string LookupCachedString(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
