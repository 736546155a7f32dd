/*
 * Declares the transaction and unit identifiers a Modbus request carries, both settable.
 */
namespace MisaLio.Server.DataSource.Modbus
{
    interface IModbusRequest
    {

        #region Interface Definition

        ushort TxnId { get; set; }

        byte UnitId { get; set; }

        #endregion // Interface Definition
    }
}
