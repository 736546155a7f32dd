/*
 * Holds the section's provider entries. Each one is created as an
 * AuthorizationProviderConfigurationElement and keyed by its name.
 */
using System.Configuration;


namespace MisaLio.Server.WebSecurity 
{
    public class AuthorizationProviderConfigurationElementCollection : 
        ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                // BasicMap lets entries be written directly as authorizationProvider elements,
                // without add, remove or clear tags.
                return ConfigurationElementCollectionType.BasicMap;
            }
        }

        protected override string ElementName
        {
            get
            {
                return "authorizationProvider";
            }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new AuthorizationProviderConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // The key is the entry's Name, which Authorization matches against
            // activeAuthorizationProvider.
            return (element as AuthorizationProviderConfigurationElement).Name;
        }

    }

}
