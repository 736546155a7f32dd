/*
 * Bundles a registered live data source with its name, an integer Interval and its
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

        public ILiveDataSource Source;

        public Dictionary<string, TemplateConfigurationElement> Templates;

        public int Interval;

        public string Name;

        #endregion

        #region Ctor

        public DataSourceEntry(
            ILiveDataSource source,
            Dictionary<string, TemplateConfigurationElement> templates,
            int interval,
            string name)
        {
            Source = source;
            Templates = templates;
            Interval = interval;
            Name = name;
        }

        #endregion
    }
}
