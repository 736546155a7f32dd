/*
 * Builds the byte payload of a Modbus write request for one coil or holding-register value. The
 * constructor picks a function code from the register type and the value's type code. If the type
 * is not allowed or has no known length, the request is marked ModbusFunctionCodes.Unknown, and
 * GetRequestBytes then refuses to encode it. The chosen function code sets the frame layout: a
 * function byte and an address, followed by either a single value or a register count, a byte
 * count and the value. The response parser later reads the stored value, type code and byte
 * ordering back to check the echo.
 */
using System;
using System.Linq;
using MisaLio.Server.Diagnostics;
using MisaLio.Common;

namespace MisaLio.Server.DataSource.Modbus
{
    public class WriteRequest : RequestBase
    {
        /// <summary>
        /// Kept so GetRequestBytes can encode it and the response parser can compare it with the
        /// echoed value.
        /// </summary>
        TypedValue _writeValue;

        public TypedValue Value
        {
            get { return _writeValue; }
        }

        public WriteRequest(
            ModbusRegisterTypes registerType,
            UInt16 address,
            TypedValue value,
            ByteOrderingModes byteOrdering)
        {
            // Coils take only a Boolean; any other type leaves the request Unknown, and no other
            // field is set.
            if (registerType == ModbusRegisterTypes.DiscreteOutputCoil && value.TypeCode != TypeCode.Boolean)
            {
                TraceUtil.Error("Invalid value type {0} for ModbusRegisterTypes.DiscreteOutputCoil", value.TypeCode);
                _functionCode = ModbusFunctionCodes.Unknown;
                return;
            }

            // A zero length from GetValueLength means the type code cannot be encoded, so the
            // request is left Unknown.
            int valueLength = GetValueLength(value.TypeCode);
            if (valueLength == 0)
            {
                _functionCode = ModbusFunctionCodes.Unknown;
                return;
            }

            _typeCode = value.TypeCode;
            _registerType = registerType;
            _address = address;
            _byteOrderingMode = byteOrdering;
            _writeValue = value;
               
            switch (registerType)
            {
                case ModbusRegisterTypes.DiscreteOutputCoil:
                    _functionCode = ModbusFunctionCodes.WriteSingleDiscreteOutputCoil;
                    break;
                case ModbusRegisterTypes.AnalogOutputHoldingRegister:
                    // On a 16-bit register a 32-bit type spans two registers, so it needs the
                    // multiple-register write; shorter types fit in one register.
                    if (_typeCode == TypeCode.Int32 ||
                         _typeCode == TypeCode.UInt32 ||
                         _typeCode == TypeCode.Single)
                    {
                        _functionCode = ModbusFunctionCodes.WriteMultipleAnalogOutputHoldingRegisters;
                    }
                    else
                    {
                        _functionCode = ModbusFunctionCodes.WriteSingleAnalogOutputHoldingRegister;
                    }
                    break;
                // Here one register holds 32 bits, so even a 4-byte value goes out as a single
                // write, encoded as a Dword below.
                case ModbusRegisterTypes.AnalogOutputHoldingRegister32:
                    _functionCode = ModbusFunctionCodes.WriteSingleAnalogOutputHoldingRegister;
                    break;
                default:
                    _functionCode = ModbusFunctionCodes.Unknown;
                    TraceUtil.Error("Unknown register type {0}", registerType);
                    break;
            }
        }

        /// <summary>
        /// Returns the number of bytes written, or 0 when the request cannot be encoded. When the
        /// buffer is too short, it returns the required length without writing anything.
        /// </summary>
        public override int GetRequestBytes(byte[] buffer, int bufferOffset, int bufferLength)
        {
            if (_functionCode == ModbusFunctionCodes.Unknown)
            {
                return 0;
            }

            int valueLength = GetValueLength(_typeCode);
            if (valueLength == 0)
            {
                return 0;
            }

            int requestTotalLength;
            if (_functionCode == ModbusFunctionCodes.WriteSingleDiscreteOutputCoil)
            {
                requestTotalLength = 3 + valueLength;
                // Example: with offset 10, buffer length 12 and a 2-byte value, 5 bytes are
                // needed; 15 > 12, so 5 is returned and the buffer is untouched.
                if (bufferOffset + requestTotalLength > bufferLength)
                {
                    return requestTotalLength;
                }

                try
                {
                    bool value = _writeValue.ToBool();
                    // The coil state goes after the function and address bytes as 0xFF 0x00 for on
                    // and 0x00 0x00 for off.
                    buffer[bufferOffset + 3] = (byte)(value ? 0xFF : 0x00);
                    buffer[bufferOffset + 4] = (byte)0x00;
                }
                catch (ArgumentException)
                {
                    TraceUtil.Error("Could not convert value of type {0} to bool", _typeCode);
                    return 0;
                }                
            }
            else if (_functionCode == ModbusFunctionCodes.WriteSingleAnalogOutputHoldingRegister)
            {
                requestTotalLength = 3 + valueLength;
                if (bufferOffset + requestTotalLength > bufferLength)
                {
                    return requestTotalLength;
                }

                ValueToBytes(_writeValue, buffer, bufferOffset + 3, bufferLength, _registerType == ModbusRegisterTypes.AnalogOutputHoldingRegister32 ? ModbusRegisterSize.Dword : ModbusRegisterSize.Word, _byteOrderingMode);
            }
            else if (_functionCode == ModbusFunctionCodes.WriteMultipleAnalogOutputHoldingRegisters)
            {
                // Layout: byte 0 is the function, bytes 1-2 the address, bytes 3-4 the register
                // count, byte 5 the byte count, then the value; a 4-byte value gives 10 bytes in
                // all.
                requestTotalLength = 6 + valueLength;    
                if (bufferOffset + requestTotalLength > bufferLength)
                {
                    return requestTotalLength;
                }

                // Fixed at two registers and four bytes, since only 32-bit types reach this
                // branch.
                UInt16 numRegisters = 2;
                UInt16ToBytes(numRegisters, buffer, bufferOffset + 3, _byteOrderingMode);
                byte valueBytes = 4;
                buffer[bufferOffset + 5] = valueBytes;
                ValueToBytes(_writeValue, buffer, bufferOffset + 6, bufferLength, ModbusRegisterSize.Word, _byteOrderingMode);
            }
            else
            {
                TraceUtil.Error("Function {0} not supported by WriteRequest", _functionCode);
                return 0;
            }

            // The header is written only after a payload branch succeeded, so short-buffer and
            // failed cases return before touching these bytes.
            buffer[bufferOffset] = (byte)FunctionCode;
            UInt16ToBytes(Address, buffer, bufferOffset + 1, _byteOrderingMode);
            return requestTotalLength;
        }
    }
}
