/*
 * Holds the fields shared by Modbus requests and the static codecs that move values between .NET
 * types and Modbus register bytes. Subclasses set the protected fields and implement
 * GetRequestBytes, and ReadResponse reads those fields back through the properties when decoding.
 * BytesToValue and ValueToBytes first check that enough bytes remain for the register size or
 * value type. They then branch on TypeCode and delegate to the 16-bit, 32-bit or float converters,
 * each of which handles four byte ordering modes. An invalid ordering mode is logged: reads return
 * 0 and writes produce zero bytes, with no exception thrown.
 */
using System;
using MisaLio.Common;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.DataSource.Modbus {

	public abstract class RequestBase {
		public abstract int GetRequestBytes(byte[] buffer, int bufferOffset, int bufferLength);

		#region Request information properties
		public DateTime Sent {
			get { return _sent; }
			set { _sent = value; }
		}

		public ResponseBase Response {
			get { return _response; }
			set { _response = value; }
		}
			
		/// <summary>
		/// These are read-only views of the protected fields, so only subclasses can change them.
		/// </summary>
		public ByteOrderingModes ByteOrderingMode { get { return _byteOrderingMode; } }
		public ModbusFunctionCodes FunctionCode { get { return _functionCode; } }
		public ModbusRegisterTypes RegisterType { get { return _registerType; } }
		public ushort Address { get { return _address; } }
		public TypeCode TypeCode { get { return _typeCode; } }
		#endregion //Request information propertes

		public override string ToString() {
			return string.Format("FuncCode: 0x{0:X2} ValueType: {1}, RegisterType: 0x{2:X2}, Address: 0x{3:X4}", (byte)_functionCode, _typeCode, (byte)_registerType, _address);
		}
		
		#region Protected fields
		/// <summary>
		/// Subclass constructors set these fields, and ReadResponse reads them through the
		/// properties above.
		/// </summary>
		protected ModbusFunctionCodes _functionCode;
		protected ByteOrderingModes _byteOrderingMode;
		protected TypeCode _typeCode;
		protected ModbusRegisterTypes _registerType;
		protected ushort _address;
		#endregion //Protected fields

		DateTime _sent;
		ResponseBase _response;

		#region Class methods
		// Determines the raw value size from LiveData type
		public static int GetValueLength(TypeCode typeCode) {
			// Every type up to 16 bits, Boolean and bytes included, occupies one 2-byte register,
			// while 32-bit integers and Single occupy 4 bytes. An unsupported type is logged and
			// gives 0.
			switch (typeCode) {
				case TypeCode.Boolean:
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
					return 2;
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Single:
					return 4;
				default:
					TraceUtil.Error("RequestBase.GetValueLength. Unsupported LiveData type: {0}", typeCode.ToString());
					break;
			}
			return 0;
		}
		
		// Converts byte array to value depending on modbus register type
		public static TypedValue BytesToValue(byte[] buffer, int dataBytesOffset, int bufferLength, TypeCode typeCode, ModbusRegisterSize registerSize, ByteOrderingModes byteOrderingMode) {
			// bufferLength is an end index, not a count: the bytes available are bufferLength -
			// dataBytesOffset. Four bytes are needed for a Dword register or a 32-bit type, and
			// two otherwise. For example, offset 10 with end 13 leaves 3 bytes, enough for Int16
			// in a Word register but not for Single. Too few bytes gives null, and so does an
			// unsupported type.
			if (bufferLength - dataBytesOffset < 4 && (registerSize == ModbusRegisterSize.Dword || typeCode == TypeCode.Int32 || typeCode == TypeCode.UInt32 || typeCode == TypeCode.Single)) {
				TraceUtil.Error("RequestBase.BytesToValue. Insufficient byte data length ({0}) for {1}-bit register ({2})", TraceUtil.ByteArrayToString(buffer, dataBytesOffset, bufferLength - dataBytesOffset), typeCode, registerSize);
				return null;
			}
			else if (bufferLength - dataBytesOffset < 2) {
				TraceUtil.Error("RequestBase.BytesToValue. Insufficient byte data length ({0}) for {1}-bit register ({2})", TraceUtil.ByteArrayToString(buffer, dataBytesOffset, bufferLength - dataBytesOffset), typeCode, registerSize);
				return null;
			}
			// For 8- and 16-bit types, registerSize decides whether 2 or 4 bytes are read, and the
			// result is then cut to the type's width. Int32, UInt32 and Single always read 4
			// bytes, whatever registerSize is.
			switch (typeCode) {
				case	TypeCode.Boolean:
					if (registerSize == ModbusRegisterSize.Word) {
						// Any nonzero register value reads as true.
						return new TypedValue(BytesToUInt16(buffer, dataBytesOffset, byteOrderingMode) != 0 ? true : false);
					} else {
						return new TypedValue(BytesToUInt32(buffer, dataBytesOffset, byteOrderingMode) != 0 ? true : false);
					}
				case	TypeCode.SByte:
				case	TypeCode.Int16:
					if (registerSize == ModbusRegisterSize.Word) {
						// The 16-bit pattern is reinterpreted as signed, so 0xFFFE becomes -2. For
						// SByte only the low byte is kept.
						short value = (short)BytesToUInt16(buffer, dataBytesOffset, byteOrderingMode);
						if (typeCode == TypeCode.SByte) {
							return new TypedValue((sbyte)value);
						} else {
							return new TypedValue(value);
						}
					} else {
						// With a Dword register the full 32-bit value is read and only its low 16
						// or 8 bits are kept, so 0x00012345 yields Int16 0x2345.
						int value = (int)BytesToUInt32(buffer, dataBytesOffset, byteOrderingMode);
						if (typeCode == TypeCode.SByte) {
							return new TypedValue((sbyte)value);
						} else {
							return new TypedValue((short)value);
						}
					}
				case	TypeCode.Byte:
				case	TypeCode.UInt16:
					if (registerSize == ModbusRegisterSize.Word) {
						ushort value = BytesToUInt16(buffer, dataBytesOffset, byteOrderingMode);
						if (typeCode == TypeCode.Byte) {
							return new TypedValue((byte)value);
						} else {
							return new TypedValue(value);
						}
					} else {
						uint value = BytesToUInt32(buffer, dataBytesOffset, byteOrderingMode);
						if (typeCode == TypeCode.Byte) {
							return new TypedValue((byte)value);
						} else {
							return new TypedValue((ushort)value);
						}
					}
				case	TypeCode.Int32:
					// The uint bits are reinterpreted as signed, so 0xFFFFFFFF reads as Int32 -1.
					return new TypedValue((int)BytesToUInt32(buffer, dataBytesOffset, byteOrderingMode));
				case	TypeCode.UInt32:
					return new TypedValue(BytesToUInt32(buffer, dataBytesOffset, byteOrderingMode));
				case	TypeCode.Single:
					return new TypedValue(BytesToSingle(buffer, dataBytesOffset, byteOrderingMode));
				default:
					TraceUtil.Error("RequestBase.BytesToValue. Unsupported LiveData type: {0}", typeCode);
				break;
			}
			return null;
		}

		//Converts LiveData type to byte array depending on modbus register type
		public static void ValueToBytes(TypedValue value, byte[] buffer, int dataBytesOffset, int bufferLength, ModbusRegisterSize registerSize, ByteOrderingModes byteOrderingMode) {
			// The length rule matches BytesToValue. When too few bytes remain, the buffer is left
			// untouched and only a log entry records it.
			if (bufferLength - dataBytesOffset < 4 && (registerSize == ModbusRegisterSize.Dword || value.TypeCode == TypeCode.Int32 || value.TypeCode == TypeCode.UInt32 || value.TypeCode == TypeCode.Single)) {
				TraceUtil.Error("RequestBase.ValueToBytes. Insufficient data buffer length ({2}) for LiveData value type ({0}), register size: {1}.", value.TypeCode, registerSize, bufferLength - dataBytesOffset);
				return;
			} else if (bufferLength - dataBytesOffset < 2 ) {
				TraceUtil.Error("RequestBase.ValueToBytes. Insufficient data buffer length ({2}) for LiveData value type ({0}), register size: {1}.", value.TypeCode, registerSize, bufferLength - dataBytesOffset);
				return;
			}
			// Signed small types are written from Int32Value and unsigned ones from UInt32Value.
			// In a Word register only the low 16 bits go out, so Int16 -2 is written as 0xFFFE.
			switch (value.TypeCode) {
				case TypeCode.Boolean:
					if (registerSize == ModbusRegisterSize.Word) {
						UInt16ToBytes((ushort)(value.BoolValue ? 1 : 0), buffer, dataBytesOffset, byteOrderingMode);
					} else {
						UInt32ToBytes(value.BoolValue ? (uint)1 : 0, buffer, dataBytesOffset, byteOrderingMode);
					}
					break;
				case TypeCode.SByte:
				case TypeCode.Int16:
					if (registerSize == ModbusRegisterSize.Word) {
						UInt16ToBytes((ushort)(value.Int32Value & 0xFFFF), buffer, dataBytesOffset, byteOrderingMode);
					} else {
						UInt32ToBytes((uint)value.Int32Value, buffer, dataBytesOffset, byteOrderingMode);
					}
					break;
				case TypeCode.Byte:
				case TypeCode.UInt16:
					if (registerSize == ModbusRegisterSize.Word) {
						UInt16ToBytes((ushort)(value.UInt32Value & 0xFFFF), buffer, dataBytesOffset, byteOrderingMode);
					} else {
						UInt32ToBytes(value.UInt32Value, buffer, dataBytesOffset, byteOrderingMode);
					}
					break;
				case TypeCode.Int32:
					UInt32ToBytes((uint)value.Int32Value, buffer, dataBytesOffset, byteOrderingMode);
					break;
				case TypeCode.UInt32:
					UInt32ToBytes(value.UInt32Value, buffer, dataBytesOffset, byteOrderingMode);
					break;
				case TypeCode.Single:
					// Single is written from DoubleValue narrowed to float, which can lose
					// precision for values outside float's range or digits.
					SingleToBytes((float)value.DoubleValue, buffer, dataBytesOffset, byteOrderingMode);
				break;
				default:
					TraceUtil.Error("RequestBase.ValueToBytes. Unsupported LiveData type: {0}", value.TypeCode);
				break;
			}
		}

		// Translates a two-byte array with the specified byte order to an unsigned 16-bit value
		public static ushort BytesToUInt16(byte[] buffer, int dataBytesOffset, ByteOrderingModes byteOrderingMode) {
			// The Hbhw and Hblw modes read the high byte first, and Lbhw and Lblw read the low
			// byte first, so bytes 0x12 0x34 give 0x1234 or 0x3412. The word part of the mode has
			// no effect on a single register.
			switch (byteOrderingMode) {
				case ByteOrderingModes.Hbhw:
				case ByteOrderingModes.Hblw:
					return (ushort)((buffer[dataBytesOffset] << 8) + buffer[dataBytesOffset+1]);
				case ByteOrderingModes.Lbhw:
				case ByteOrderingModes.Lblw:
					return (ushort)((buffer[dataBytesOffset+1] << 8) + buffer[dataBytesOffset]);
				default:
					TraceUtil.Error("ModbusLiveDataRequestBase.BytesToUInt16. Invalid byte ordering mode: {0}.", byteOrderingMode);
					break;
			}
			return 0;
		}
		
		// Translates a 4-byte array to an unsigned 32-bit value.
		// The value is formed from high 16-bits and low 16-bits.
		// The order of the bytes depends on the specified byte order.
		static uint BytesToUInt32(byte[] buffer, int dataBytesOffset, ByteOrderingModes byteOrderingMode) {
			switch (byteOrderingMode) {
				case ByteOrderingModes.Hbhw:
					return (uint)((uint)(buffer[dataBytesOffset] << 24) + (uint)(buffer[dataBytesOffset + 1] << 16) + (uint)(buffer[dataBytesOffset + 2] << 8) + buffer[dataBytesOffset + 3]);
				case ByteOrderingModes.Lblw:
					return (uint)(buffer[dataBytesOffset + 0] + (uint)(buffer[dataBytesOffset + 1] << 8) + (uint)(buffer[dataBytesOffset + 2] << 16) + (uint)(buffer[dataBytesOffset + 3] << 24));
				case ByteOrderingModes.Hblw:
					return (uint)((uint)(buffer[dataBytesOffset] << 8) + buffer[dataBytesOffset + 1] + (uint)(buffer[dataBytesOffset + 2] << 24) + (uint)(buffer[dataBytesOffset + 3] << 16));
				case ByteOrderingModes.Lbhw:
					return (uint)((uint)(buffer[dataBytesOffset + 0] << 16) + (uint)(buffer[dataBytesOffset + 1] << 24) + buffer[dataBytesOffset + 2] + (uint)(buffer[dataBytesOffset + 3] << 8));
				default:
					TraceUtil.Error("ModbusLiveDataRequestBase.BytesToUInt32. Invalid byte ordering mode: {0}", byteOrderingMode);
					break;
			}
			return 0;
		}

		// Translates an unsigned 16-bit value to a two-byte array with the specified byte order
		public static void UInt16ToBytes(ushort value, byte[] buffer, int dataBytesOffset, ByteOrderingModes byteOrderingMode) {
			// This is the inverse of BytesToUInt16 for every valid mode. An invalid mode writes
			// two zero bytes.
			switch (byteOrderingMode) {
				case ByteOrderingModes.Hbhw:
				case ByteOrderingModes.Hblw:
					buffer[dataBytesOffset] = (byte)(value >> 8);
					buffer[dataBytesOffset+1] = (byte)(value & 0xFF);
				break;
				case ByteOrderingModes.Lbhw:
				case ByteOrderingModes.Lblw:
					buffer[dataBytesOffset] = (byte)(value & 0xFF);
					buffer[dataBytesOffset+1] = (byte)(value >> 8);
				break;
				default:
					TraceUtil.Error("ModbusLiveDataRequestBase.UInt16ToBytes. Invalid byte ordering mode: {0}.", byteOrderingMode);
					buffer[dataBytesOffset] = buffer[dataBytesOffset+1] = 0;
				break;
			}
		}

		// Translates unsigned 32-bit value to a 4-byte array.
		// The input value is formed from high 16-bit value and low 16-bit value.
		// The order of the bytes depends on the specified byte order.
		static void UInt32ToBytes(uint value, byte[] buffer, int dataBytesOffset, ByteOrderingModes byteOrderingMode) {
			// This is the inverse of BytesToUInt32: writing a value and reading it back with the
			// same mode returns the same value. For example, 0x01020304 in Hblw is written as 03
			// 04 01 02. An invalid mode writes four zero bytes.
			switch (byteOrderingMode) {
				case ByteOrderingModes.Hbhw:
					buffer[dataBytesOffset] = (byte)((value >> 24) & 0xFF);
					buffer[dataBytesOffset + 1] = (byte)((value >> 16) & 0xFF);
					buffer[dataBytesOffset + 2] = (byte)((value >> 8) & 0xFF);
					buffer[dataBytesOffset + 3] = (byte)(value & 0xFF);
					break;
				case ByteOrderingModes.Lblw:
					buffer[dataBytesOffset] = (byte)(value & 0xFF);
					buffer[dataBytesOffset + 1] = (byte)((value >> 8) & 0xFF);
					buffer[dataBytesOffset + 2] = (byte)((value >> 16) & 0xFF);
					buffer[dataBytesOffset + 3] = (byte)((value >> 24) & 0xFF);
					break;
				case ByteOrderingModes.Hblw:
					buffer[dataBytesOffset] = (byte)((value >> 8) & 0xFF);
					buffer[dataBytesOffset + 1] = (byte)(value & 0xFF);
					buffer[dataBytesOffset + 2] = (byte)((value >> 24) & 0xFF);
					buffer[dataBytesOffset + 3] = (byte)((value >> 16) & 0xFF);
					break;
				case ByteOrderingModes.Lbhw:
					buffer[dataBytesOffset] = (byte)((value >> 16) & 0xFF);
					buffer[dataBytesOffset + 1] = (byte)((value >> 24) & 0xFF);
					buffer[dataBytesOffset + 2] = (byte)(value & 0xFF);
					buffer[dataBytesOffset + 3] = (byte)((value >> 8) & 0xFF);
					break;
				default:
					TraceUtil.Error("ModbusLiveDataRequestBase.UInt32ToBytes. Invalid byte ordering mode in the request: {0}", byteOrderingMode);
					buffer[dataBytesOffset] = buffer[dataBytesOffset + 1] = buffer[dataBytesOffset + 2] = buffer[dataBytesOffset + 3] = 0;
					break;
			}
		}
		
		// Reverses byte order in the given 4-byte array
		static void ReverseBytes(byte[] buffer, int offset) {
			// Swaps positions 0 and 3, and 1 and 2, in place, turning a 4-byte little-endian
			// sequence into big-endian and back.
			byte temp = buffer[offset];
			buffer[offset] = buffer[offset + 3];
			buffer[offset + 3] = temp;
			temp = buffer[offset + 1];
			buffer[offset + 1] = buffer[offset + 2];
			buffer[offset + 2] = temp;
		}

		// Translates a 4-byte array with the value formed from high 16-bit value
		// and low 16-bit value to LiveData value
		static float BytesToSingle(byte[] buffer, int dataBytesOffset, ByteOrderingModes byteOrderingMode) {
			// Rearranges the four wire bytes into least-significant-first order in a scratch
			// array, using the same layout per mode as BytesToUInt32. A float and a uint read from
			// the same bytes therefore share one bit pattern. An invalid mode returns 0.
			byte[] bytes = new byte[4];
			switch (byteOrderingMode) {
				case ByteOrderingModes.Hbhw:
					bytes[3] = buffer[dataBytesOffset];
					bytes[2] = buffer[dataBytesOffset + 1];
					bytes[1] = buffer[dataBytesOffset + 2];
					bytes[0] = buffer[dataBytesOffset + 3];
				break;
				case ByteOrderingModes.Hblw:
					bytes[3] = buffer[dataBytesOffset + 2];
					bytes[2] = buffer[dataBytesOffset + 3];
					bytes[1] = buffer[dataBytesOffset];
					bytes[0] = buffer[dataBytesOffset + 1];
				break;
				case ByteOrderingModes.Lblw:
					bytes[3] = buffer[dataBytesOffset + 3];
					bytes[2] = buffer[dataBytesOffset + 2];
					bytes[1] = buffer[dataBytesOffset + 1];
					bytes[0] = buffer[dataBytesOffset];
				break;
				case ByteOrderingModes.Lbhw:
					bytes[3] = buffer[dataBytesOffset + 1];
					bytes[2] = buffer[dataBytesOffset];
					bytes[1] = buffer[dataBytesOffset + 3];
					bytes[0] = buffer[dataBytesOffset + 2];
				break;
				default:
					TraceUtil.Error("ModbusLiveDataRequestBase.BytesToSingle. Invalid byte ordering mode in the request: {0}", byteOrderingMode);
				return 0;
			}
			
			// BitConverter reads in host order, so on a big-endian host the little-endian scratch
			// array is flipped first.
			if (!BitConverter.IsLittleEndian) {
				ReverseBytes(bytes, 0);
			}
			
			float result;
			// Any conversion exception is logged and turns into 0.
			try {
				result = BitConverter.ToSingle(bytes, 0);
			} catch (Exception e) {
				TraceUtil.Error("RequestBase.BytesToSingle. Error converting {0} to float: {1}! Source: {2}", TraceUtil.ByteArrayToString(bytes, 0, bytes.Length), TraceUtil.ByteArrayToString(buffer, dataBytesOffset, bytes.Length), e.Message);
				result = 0;
			}
			return result;
		}
		
		// Translates a LiveData value to a 4-byte array with the value formed from
		// high 16-bit value and low 16-bit value depending on the byte ordering
		static void SingleToBytes(float value, byte[] buffer, int dataBytesOffset, ByteOrderingModes byteOrderingMode) {
			// BitConverter.GetBytes returns host order, and after the flip on big-endian hosts
			// bytes[0] is least significant. The switch then places the bytes exactly as
			// UInt32ToBytes does for the same mode.
			byte[] bytes = BitConverter.GetBytes(value);

			if (!BitConverter.IsLittleEndian) {
				ReverseBytes(bytes, 0);
			}

			switch (byteOrderingMode) {
				case ByteOrderingModes.Hbhw:
					buffer[dataBytesOffset] = bytes[3];
					buffer[dataBytesOffset + 1] = bytes[2];
					buffer[dataBytesOffset + 2] = bytes[1];
					buffer[dataBytesOffset + 3] = bytes[0];
				break;
				case ByteOrderingModes.Hblw:
					buffer[dataBytesOffset] = bytes[1];
					buffer[dataBytesOffset + 1] = bytes[0];
					buffer[dataBytesOffset + 2] = bytes[3];
					buffer[dataBytesOffset + 3] = bytes[2];
				break;
				case ByteOrderingModes.Lblw:
					buffer[dataBytesOffset] = bytes[0];
					buffer[dataBytesOffset + 1] = bytes[1];
					buffer[dataBytesOffset + 2] = bytes[2];
					buffer[dataBytesOffset + 3] = bytes[3];
				break;
				case ByteOrderingModes.Lbhw:
					buffer[dataBytesOffset] = bytes[2];
					buffer[dataBytesOffset + 1] = bytes[3];
					buffer[dataBytesOffset + 2] = bytes[0];
					buffer[dataBytesOffset + 3] = bytes[1];
				break;
				default:
					TraceUtil.Error("ModbusLiveDataRequestBase.SingleToBytes. Invalid byte ordering mode in the request: {0}", byteOrderingMode);
					buffer[dataBytesOffset] = buffer[dataBytesOffset + 1] = buffer[dataBytesOffset + 2] = buffer[dataBytesOffset + 3] = 0;
				break;
			}
		}
		#endregion // Class methods
	}
}
