using System.Globalization;

/// <summary>
/// Lookup of the recorder's hidden texts. The texts themselves are not part of this source:
/// each lookup answers with its id as the text.
/// </summary>
internal static class EmbeddedStringDecoder
{
    public static string LookupString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
