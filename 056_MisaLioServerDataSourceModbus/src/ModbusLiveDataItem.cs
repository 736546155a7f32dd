using System;

namespace MisaLio.Server.DataSource.Modbus
{
    /// <summary>
    /// A subscribed Modbus register, kept in the map under its register type and address.
    /// </summary>
    public class ModbusLiveDataItem : TwoLevelLiveDataItemBase<ModbusRegisterTypes, UInt16>
    {
        public UInt16 Address;
        public DateTime LastUpdated;
        public string ItemPath;

        public override void Initialize(ModbusRegisterTypes registerType, UInt16 address, string itemReadPath, TypeCode itemTypeCode)
        {
            Initialize(itemReadPath, itemTypeCode);
            Address = address;
            ItemPath = itemReadPath;
        }
    }
}
