/*
 * Decodes the data part of a Modbus read reply against the ReadRequest that produced it. The base
 * check validates the function code first. Then the byteCount field is compared with the packet
 * length and with what ItemCount and TypeCode require. The payload is unpacked either as packed
 * coil bits or as register values through RequestBase.BytesToValue. A failure leaves
 * ResponseValues null, or holding null entries, and records an ExceptionCode.
 */
using System;
using MisaLio.Common;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.DataSource.Modbus {
	public class ReadResponse : ResponseBase {
		public ReadResponse(byte[] buffer, int packetOffset, int packetLength, ReadRequest readRequest) {
			if (!CheckFunctionAndExceptionCode(buffer, packetOffset, packetLength, readRequest.FunctionCode)) {
				// exception code or internal library error code has been set in CheckFunctionAndExceptionCode
				return;
			}
			// From packetOffset the packet holds a function code byte, a byteCount byte, and then
			// byteCount data bytes starting at offset.
			int byteCount = buffer[packetOffset + 1];
			int offset = packetOffset + 2;
			if (byteCount > packetLength - 2) {
				TraceUtil.Error("ModbusLiveDataRead.CreateResponse. Response packet is too short, byteCount field value: {0}, packet data length: {1}", byteCount, packetLength - 2);
				_exceptionCode = 0xA0;
				return;
			}
			
			switch (_functionCode) {
				case ModbusFunctionCodes.ReadDiscreteOutputCoils:
				case ModbusFunctionCodes.ReadDiscreteInputContacts: {
					if (readRequest.TypeCode != System.TypeCode.Boolean) {
						TraceUtil.Error("ModbusLiveDataRead.CreateResponse. Modbus function code ({0}) cannot be interpreted as data type other than {1}", _functionCode, readRequest.TypeCode);
						_exceptionCode = 0xA4; //Internal library error.
						return;
					}
					
					// Coils are packed eight per byte, so 10 items need ceiling(10/8) = 2 bytes.
					if (byteCount < Math.Ceiling((double)readRequest.ItemCount / 8)) {
						TraceUtil.Error("ModbusLiveDataRead.CreateResponse. Response packet is too short, byteCount field value: {0}, bytes expected: {1}", byteCount, readRequest.ItemCount);
						_exceptionCode = 0xA0;
						return;
					}
					
					_responseValues = new TypedValue[readRequest.ItemCount];
					
					for (int i = 0; i < readRequest.ItemCount; ++i) {
						// Item i sits in byte i>>3 at bit i%8, least significant bit first, so
						// item 10 is bit 2 of the second data byte.
						byte b = buffer[offset + (i >> 3)]; // 8 coils per byte
						_responseValues[i] = TypedValue.FromBool(readRequest.TypeCode, (b & (1 << (i % 8))) != 0);
					}
				}
				break;
				case ModbusFunctionCodes.ReadAnalogOutputHoldingRegisters:
				case ModbusFunctionCodes.ReadAnalogInputRegisters: {
					int requiredByteCount;
					// Each 32-bit value takes two registers (4 bytes), and every other type takes
					// one register (2 bytes).
					if (readRequest.TypeCode == TypeCode.Int32 || readRequest.TypeCode == TypeCode.UInt32 || readRequest.TypeCode == TypeCode.Single) {
						requiredByteCount = 4;
					} else {
						requiredByteCount = 2;
					}
					
					if (byteCount < readRequest.ItemCount * requiredByteCount) {
						TraceUtil.Error("ModbusLiveDataRead.CreateResponse. Response packet is too short, byteCount field value: {0}, bytes expected: {1}. Request Type: {2}", byteCount, readRequest.ItemCount, readRequest.TypeCode);
						_exceptionCode = 0xA0;
						return;
					}
					
					_responseValues = new TypedValue[readRequest.ItemCount];
					for (int i = 0; i < readRequest.ItemCount; ++i) {
						// The limit passed is the packet end, not the end of the byteCount data.
						// Only AnalogOutputHoldingRegister32 is passed as Dword; every other
						// register type, AnalogInputRegister32 included, goes as Word.
						_responseValues[i] = RequestBase.BytesToValue(
							buffer, offset + i * requiredByteCount,
							packetOffset + packetLength,
							readRequest.TypeCode,
							readRequest.RegisterType == ModbusRegisterTypes.AnalogOutputHoldingRegister32 ? ModbusRegisterSize.Dword : ModbusRegisterSize.Word,
							readRequest.ByteOrderingMode);
						// A null item sets 0xA4, but the loop goes on, so later items are still
						// decoded.
						if (_responseValues[i] == null) {
							//wrong value type (unsupported data type, requested a single bit of the 16- or 32-bit modbus register)
							_exceptionCode = 0xA4;
						}
					}
				}
				break;
				default:
					TraceUtil.Error("ModbusLiveDataRead.CreateResponse. Unsupported function code for this class. Response function code (0x{0:X2})", (byte)_functionCode);
					_exceptionCode = 0xA5;
				break;
			}
		}
		
		public TypedValue[] ResponseValues { get { return _responseValues; }}
		
		TypedValue[] _responseValues;
	}

}
