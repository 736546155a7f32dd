using System;

namespace MisaLio.Server.DataSource.Modbus
{
 /// <summary>
 /// Stores items by their ModbusRegisterType and their address in that register.
 /// </summary>
 public class SubscriptionItemMap:SubscriptionItemTwoLevelMapBase<ModbusRegisterTypes, System.UInt16, ModbusLiveDataItem>
 {
  #region Constructors
  public SubscriptionItemMap() { }
  public SubscriptionItemMap(SubscriptionItemMap copyFrom):base(copyFrom) { }
  #endregion
 }
}
