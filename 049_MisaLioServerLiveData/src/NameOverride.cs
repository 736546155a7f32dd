using System;

using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.LiveData
{
    class NameOverride
    {
        public string Original;
        /// <summary>
        /// Host name that does not match the name of the host that appears in the LDS endpoint. 
        /// May be an empty string, which means "unchanged".
        /// </summary>
        public string Alternate;

        public NameOverride(string lds_name, string ep_host_name)
        {
            this.Original = lds_name;
            if (lds_name.Equals(ep_host_name, StringComparison.OrdinalIgnoreCase))
            {
                this.Alternate = string.Empty;
                TraceUtil.Warning(global::ResourceStrings.LookupResource(20752), lds_name);
            }
            else
            {
                this.Alternate = ep_host_name;
            }
        }
        
    }
}
