using System;

namespace MisaLio.Server.DataSource.Opc
{
    /// <summary>
    /// A subscribed OPC item: its path, its handle in the server and the group it was added to.
    /// </summary>
    internal class DataTopic : LiveDataItemBase
    {
        public string ItemPath;
        internal string m_normalized;
        public int ServerHandle;
        public OpcGroup Group;
        public short OpcItemQuality;

        public override void Initialize(string itemReadPath, TypeCode itemTypeCode)
        {
            base.Initialize(itemReadPath, itemTypeCode);
            ItemPath = itemReadPath;
            m_normalized = itemReadPath;
        }
    }
}
