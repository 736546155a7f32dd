/*
 * Adds Modbus TCP addressing to a read request. The base class keeps the register type, address,
 * type code and byte order. This class only stores the transaction and unit identifiers, through
 * plain get/set properties.
 */
using System;

namespace MisaLio.Server.DataSource.Modbus
{
    class ModbusTcpReadRequest : ReadRequest, IModbusRequest
    {

        #region Private Data

        private ushort _txnId;

        private byte _unitId;

        #endregion // Private Data

        #region Constructors

        /// <summary>
        /// The constructor leaves both identifiers at zero until the caller assigns them.
        /// </summary>
        public ModbusTcpReadRequest(ModbusRegisterTypes registerType,
                                    UInt16 address,
                                    TypeCode typeCode,
                                    ByteOrderingModes byteOrderingMode)
            : base(registerType, address, typeCode, byteOrderingMode)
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

        #endregion // IModbusRequest Implementation
    }
}
