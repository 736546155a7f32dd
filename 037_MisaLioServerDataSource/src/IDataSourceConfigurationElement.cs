namespace MisaLio.Server.DataSource {

    /// <summary>
    /// Represents the properties available in any custom configuration element.
    /// </summary>
    /// <remarks>
    /// Extracts and configures Sampling and deadband values available
    /// to a datasource plugin.  Also contains the templates available to
    /// that datasource.
    /// </remarks>
    public interface IDataSourceConfigurationElement
    {
        /// <summary>
        /// Gets the name property value.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the sample buffer length;
        /// </summary>
        int SampleBufferLength { get; }

        /// <summary>
        /// Gets the analog deadband value.
        /// </summary>
        double AnalogDeadband { get; }

        /// <summary>
        /// Get the template configuration element collection.
        /// </summary>
        TemplateConfigurationElementCollection Templates { get; }

    }
}
