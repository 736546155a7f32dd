/*
 * Builds the body of a Modbus read request: the constructor picks the read function code from the
 * register type, and GetRequestBytes writes the function code, start address and register count.
 * ReadResponse later decodes the reply using this same object's ItemCount, TypeCode, RegisterType
 * and byte ordering.
 */
using System;
	
namespace MisaLio.Server.DataSource.Modbus {

	public class ReadRequest : RequestBase {
		public ReadRequest(ModbusRegisterTypes registerType, ushort address, TypeCode typeCode, ByteOrderingModes byteOrdering) {
			_registerType = registerType;
			_address = address;
			_typeCode = typeCode;
			_byteOrderingMode = byteOrdering;
			_itemCount = 1;
			// The 16- and 32-bit variants share their plain type's code. Any other register type
			// gets Unknown, for which GetRequestBytes writes nothing and returns 0.
			switch (registerType) {
				case ModbusRegisterTypes.DiscreteOutputCoil:
					_functionCode = ModbusFunctionCodes.ReadDiscreteOutputCoils;
					break;
				case ModbusRegisterTypes.DiscreteInputContact:
					_functionCode = ModbusFunctionCodes.ReadDiscreteInputContacts;
					break;
				case ModbusRegisterTypes.AnalogOutputHoldingRegister:
				case ModbusRegisterTypes.AnalogOutputHoldingRegister16:
				case ModbusRegisterTypes.AnalogOutputHoldingRegister32:
					_functionCode = ModbusFunctionCodes.ReadAnalogOutputHoldingRegisters;
					break;
				case ModbusRegisterTypes.AnalogInputRegister:
				case ModbusRegisterTypes.AnalogInputRegister16:
				case ModbusRegisterTypes.AnalogInputRegister32:
					_functionCode = ModbusFunctionCodes.ReadAnalogInputRegisters;
					break;
				default:
					_functionCode = ModbusFunctionCodes.Unknown;
					break;
			}
		}

		public int ItemCount {
			get { return _itemCount; }
			set { _itemCount = value; }
		}

		public override int GetRequestBytes(byte[] buffer, int bufferOffset, int bufferLength) {
			if (_functionCode == ModbusFunctionCodes.Unknown) {
				return 0;
			}

			const int ValueFieldOffset = 2 + 2 + 1; //address + register count + function code
			int l = ValueFieldOffset;
			// With fewer than five bytes free past bufferOffset nothing is written, yet 5 is still
			// returned.
			if (bufferOffset + l <= bufferLength) {
				//function code
				buffer[bufferOffset] = (byte)FunctionCode;
				
				//address
				UInt16ToBytes(Address, buffer, bufferOffset + 1, _byteOrderingMode);

				//value (count of registers to read in Modbus terms)
				int c = _itemCount;
				// Only the plain register types double the count for 32-bit values, so three
				// Single items request 6 registers. The 16 and 32 variants keep the item count
				// unchanged.
				if ((_typeCode == TypeCode.Int32 || _typeCode == TypeCode.UInt32 || _typeCode == TypeCode.Single)
					&& (_registerType == ModbusRegisterTypes.AnalogInputRegister || _registerType == ModbusRegisterTypes.AnalogOutputHoldingRegister)) {
						//two modbus registers = 4 bytes per value to read
						c *= 2; 
				}
				
				// The address and the count are both written in the configured byte ordering mode.
				UInt16ToBytes((ushort)c, buffer, bufferOffset + 3, _byteOrderingMode);
			}
			return l;
		}
		
		public override string ToString() {
			return base.ToString() + string.Format(", ItemCount: {0}", _itemCount);
		}
		
		int _itemCount;
	}
}
