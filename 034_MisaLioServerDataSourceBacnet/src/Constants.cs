/*
 * Defines one public string constant, "present-value", for code in this namespace.
 */
namespace MisaLio.Server.DataSource.Bacnet
{
    public static class Constants
    {
        public const string SOURCE_PRESENTVALUE = "present-value";
    }
}
