/*
 * Validates a Modbus write reply against the WriteRequest that produced it and records any
 * mismatch in _exceptionCode. After the base function and exception check, it reads the echoed
 * address at offset+1 using the request's byte ordering and compares it with the request's
 * address. For multiple-register writes, it then checks only that the register count is at least
 * two. Single writes must echo the written value, which is decoded with the request's type code
 * and register size and must compare equal to it.
 */
using System;
using System.Linq;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.DataSource.Modbus
{
    public class WriteResponse : ResponseBase
    {
        public WriteResponse(byte[] responseBytes, int responseBytesOffset, int responseBytesLength, WriteRequest request)
        {
            // If the base check fails, the constructor stops without running the later checks.
            if (!CheckFunctionAndExceptionCode(responseBytes, responseBytesOffset, responseBytesLength, request.FunctionCode))
            {
                return;
            }

            // Three bytes cover the function code and the 16-bit address read next.
            if (responseBytesLength < 3)
            {
                TraceUtil.Error("Response minimum length {0} was less than {1}", 3, responseBytesLength);
                _exceptionCode = 0xA0;
                return;
            }
            
            UInt16 responseAddress = RequestBase.BytesToUInt16(responseBytes, responseBytesOffset + 1, request.ByteOrderingMode);
            if (responseAddress != request.Address)
            {
                TraceUtil.Error("Response address {0} did not match request address {1}", responseAddress, request.Address);
                _exceptionCode = 0xA3;
                return;
            }

            if (request.FunctionCode == ModbusFunctionCodes.WriteMultipleAnalogOutputHoldingRegisters)
            {
                if (responseBytesLength < 5)
                {
                    TraceUtil.Error("Response minimum length {0} was less than {1} in response to request {2}", 5, responseBytesLength, request.FunctionCode);
                    _exceptionCode = 0xA0;
                    return;
                }

                // The count sits after the address at offset+3; the reply carries no value to
                // compare, so the method returns after this check.
                UInt16 responseNumRegisters = RequestBase.BytesToUInt16(responseBytes, responseBytesOffset + 3, request.ByteOrderingMode);
                if (responseNumRegisters < 2)
                {
                    TraceUtil.Error("Response registers count {0} was less than {1}.", responseNumRegisters, 2);
                    _exceptionCode = 0xA6;
                }

                return;
            }

            // 32-bit types echo 4 value bytes and others echo 2; for example, an Int32 write needs
            // at least 7 reply bytes.
            int responseValueBytes = (request.TypeCode == TypeCode.Int32 || request.TypeCode == TypeCode.UInt32 || request.TypeCode == TypeCode.Single) ? 4 : 2;
            if (responseBytesLength < 3 + responseValueBytes)
            {
                TraceUtil.Error("Response value length {0} was less than {1} in response to {2}.", 3 + responseValueBytes, responseBytesLength, request.FunctionCode);
                _exceptionCode = 0xA0;
                return;
            }

            ModbusRegisterSize registerSize = (request.TypeCode == TypeCode.Int32 || request.TypeCode == TypeCode.UInt32 || request.TypeCode == TypeCode.Single) ? ModbusRegisterSize.Dword : ModbusRegisterSize.Word;
            var responseValue = RequestBase.BytesToValue(responseBytes, responseBytesOffset + 3, responseBytes.Length, request.TypeCode, registerSize, request.ByteOrderingMode);
            // Any difference between the decoded echo and the stored request value is recorded as
            // a mismatch.
            if (!request.Value.Equals((object)responseValue))
            {
                TraceUtil.Error("Response value {0} type {1} did not match request value {2} type {3}.", responseValue, responseValue.TypeCode, request.Value, request.Value.TypeCode);
                _exceptionCode = 0xA7;
                return;
            }                       
        }
    }
}
