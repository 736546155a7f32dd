using System.Globalization;

/// <summary>
/// Lookup of the live-data library's hidden texts. The texts themselves are not part of this
/// source: each lookup answers with its id as the text.
/// </summary>
internal static class ResourceStrings
{
    public static string LookupResource(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
