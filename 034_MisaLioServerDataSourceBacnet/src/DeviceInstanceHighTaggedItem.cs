namespace MisaLio.Server.DataSource.Bacnet
{
    /// <summary>
    /// The high limit of the device instance range of a Who-Is (context tag 1), read and written as the low limit.
    /// </summary>
    public class DeviceInstanceHighTaggedItem : DeviceInstanceLowTaggedItem
    {
        public DeviceInstanceHighTaggedItem(Tag tag)
            : base(tag, 0)
        {
        }

        public DeviceInstanceHighTaggedItem(uint deviceId)
            : base(new Tag(0x1B), deviceId)
        {
        }
    }
}
