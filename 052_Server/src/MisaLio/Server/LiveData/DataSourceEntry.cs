/*
 * Bundles a registered live data source with its config hash, its sample buffer length and its
 * TemplateConfigurationElement values keyed by string. The constructor sets all of these once, and
 * they are exposed as public fields.
 */
using System.Collections.Generic;
using MisaLio.Server.DataSource;

namespace MisaLio.Server.LiveData
{
    internal class DataSourceEntry
    {
        #region Public Fields

        public ILiveDataSource ProviderInstance;

        public Dictionary<string, TemplateConfigurationElement> Templates;

        public int SampleBufferLength;

        public string HashProperty;

        #endregion

        #region Ctor

        public DataSourceEntry(
            ILiveDataSource source,
            Dictionary<string, TemplateConfigurationElement> templates,
            int interval,
            string name)
        {
            ProviderInstance = source;
            Templates = templates;
            SampleBufferLength = interval;
            HashProperty = name;
        }

        #endregion
    }
}
