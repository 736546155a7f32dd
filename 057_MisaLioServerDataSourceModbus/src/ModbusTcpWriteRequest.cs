/*
 * Write-side counterpart of the TCP read request. The base class keeps the register type, address,
 * value to write and byte order. This class stores only the settable transaction and unit
 * identifiers.
 */
using MisaLio.Common;
using System;

namespace MisaLio.Server.DataSource.Modbus
{
    class ModbusTcpWriteRequest : WriteRequest, IModbusRequest
    {

        #region Private Data

        private ushort _txnId;

        private byte _unitId;

        #endregion // Private Data

        #region Constructors

        /// <summary>
        /// Unlike the read request it takes a TypedValue rather than a TypeCode, and both
        /// identifiers remain zero until assigned.
        /// </summary>
        public ModbusTcpWriteRequest(ModbusRegisterTypes registerType,
                                     UInt16 address,
                                     TypedValue value,
                                     ByteOrderingModes byteOrderingMode)
            : base(registerType, address, value, byteOrderingMode)
        {
        }

        #endregion // Constructors 

        #region IModbusRequest Implementation

        public ushort TxnId
        {
            get { return _txnId; }
            set { _txnId = value; }
        }

        public byte UnitId
        {
            get { return _unitId; }
            set { _unitId = value; }
        }

        #endregion
    }
}
