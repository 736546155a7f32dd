namespace MisaLio.Server
{
    /// <summary>
    /// Settings of the history reader REST service that are no configuration.
    /// </summary>
    static class StaticSettings
    {
        /// <summary>
        /// The service's folder under CommonApplicationData: its working directory and the place of its licence.
        /// </summary>
        public const string AppDataFolderName = MisaLio.Common.CommonFolders.ProgramDataMisaLio;
    }
}
