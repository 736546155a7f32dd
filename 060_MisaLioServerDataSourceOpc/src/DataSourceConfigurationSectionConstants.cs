namespace MisaLio.Server.DataSourceModel
{
    /// <summary>
    /// Attribute names of a data source provider's configuration section.
    /// </summary>
    public static class DataSourceConfigurationSectionConstants
    {
        public const string PropertyType = "type";
    }
}
