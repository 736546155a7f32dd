using System.Configuration;

namespace MisaLio.Server.DataSource {

    /// <summary>
    /// Represents the type property and collection property of the liveDataConfiguration module section.
    /// </summary>
    /// <remarks>
    /// The configuration section handler is a kind of parent to all liveDataSources.
    /// It represents an implementation of ILiveDataSource.  The type string will be
    /// used to create an instance of the implementation and is represented here as the
    /// type property. While there may be more than one liveDataSource defined in
    /// the collection, all will use the same implementation type.
    /// </remarks>
    /// <example>
    /// <code>
    /// &lt;?xml version="1.0" encoding="utf-8" ?>
    /// &lt;configuration>
    ///  &lt;configSections>
    ///    &lt;section name="liveDataConfiguration" type="MisaLio.LiveDataDeviceConfiguration, LiveDataDeviceModel"/>
    ///  &lt;/configSections>
    ///  &lt;liveDataConfiguration type="MisaLio.LiveDataDeviceCapableSource, LiveDataDeviceImplementation">
    ///   &lt;dataSources>
    ///	   &lt;add name=&quot;PLANT1&quot; ipAddress=&quot;127.0.0.1&quot; port=&quot;50010&quot;>
    ///	     &lt;templates>
    ///	       &lt;template name="OSS_NODE:D1" readPath=&quot;PLANT1.MASTER.1:D1&quot; writePath=&quot;PLANT1.MASTER.1:D1&quot; type=&quot;Int32&quot; canWrite=&quot;true&quot; />
    ///	       &lt;template name="OSS_NODE:D2" readPath=&quot;PLANT1.MASTER.1:D2&quot; writePath=&quot;PLANT1.MASTER.1:D2&quot; type=&quot;Int32&quot; canWrite=&quot;true&quot; />
    ///	       &lt;template name="OSS_NODE:D3" readPath=&quot;PLANT1.MASTER.1:D3&quot; writePath=&quot;PLANT1.MASTER.1:D3&quot; type=&quot;Int32&quot; canWrite=&quot;true&quot; />
    ///	       &lt;template name="OSS_NODE:D4" readPath=&quot;PLANT1.MASTER.1:D4&quot; writePath=&quot;PLANT1.MASTER.1:D4&quot; type=&quot;Int32&quot; canWrite=&quot;true&quot; />
    ///	     &lt;/templates>
    ///	   &lt;/add>
    ///	 &lt;/dataSources>
    ///  &lt;/liveDataConfiguration>
    /// &lt;/configuration>
    /// </code>
    /// </example>

    public interface IDataSourceConfigurationSection {
        string Type { get; }

        ConfigurationElementCollection DataSources { get; }
    }
}
