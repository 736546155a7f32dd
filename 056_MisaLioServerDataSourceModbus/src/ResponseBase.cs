/*
 * Holds what every Modbus response records: the function code echoed in the first byte, an
 * exception code, and a one-way processed flag. ReadResponse calls CheckFunctionAndExceptionCode
 * first in its constructor, and that method fills both codes. It returns true only for a normal
 * reply whose code equals the request's, so data is parsed only after that check passes.
 */
using MisaLio.Server.Diagnostics;
using System;

namespace MisaLio.Server.DataSource.Modbus {

	public abstract class ResponseBase {

		public bool IsProcessed { get { return _isProcessed; } }
		/// <summary>
		/// Nothing here clears the flag once it is set.
		/// </summary>
		public void SetProcessedFlag() { _isProcessed = true; }
		public ModbusFunctionCodes FunctionCode { get { return _functionCode; } }
		public byte ExceptionCode { get { return _exceptionCode; } }

		protected bool CheckFunctionAndExceptionCode(byte[] buffer, int packetOffset, int packetLength, ModbusFunctionCodes requestFunctionCode) {
			if (packetLength < 1) {
				TraceUtil.Error("ResponseBase.CheckFunctionAndExceptionCode. Packet length is zero!");
				_functionCode = ModbusFunctionCodes.Unknown;
				_exceptionCode = 0xA0;
				return false;
			}

			_functionCode = ModbusLiveDataSourceBase.ByteToModbusFunctionCode(buffer[packetOffset]);

			// An exception reply must carry the request code plus 0x80, so a request code byte of
			// 0x03 expects 0x83. Its second byte is the device's exception code. This branch
			// returns false even when the exception reply is well formed, so no data is parsed.
			if (ModbusLiveDataSourceBase.IsExceptionModbusFunctionCode(_functionCode)) {
				if (_functionCode != ModbusLiveDataSourceBase.ByteToModbusFunctionCode((byte)(((byte)requestFunctionCode) + 0x80))) {
					TraceUtil.Error("ResponseBase.CheckFunctionAndExceptionCode. Response function code (0x{1:X2}) does not match to request function code (0x{0:X2})!", (byte)requestFunctionCode, (byte)_functionCode);
					_exceptionCode = 0xA2;
					return false;
				}

				if (packetLength < 2) {
					TraceUtil.Error("ResponseBase.CheckFunctionAndExceptionCode. Buffer length is less than required for Modbus Exception Response");
					_exceptionCode = 0xA0;
					return false;
				}
				_exceptionCode = buffer[packetOffset + 1];
				return false;
			} else {
				if (_functionCode != requestFunctionCode) {
					TraceUtil.Error("ResponseBase.CheckFunctionAndExceptionCode. Response function code (0x{1:X2}) does not match to request function code (0x{0:X2})!", (byte)requestFunctionCode, (byte)_functionCode);
					_exceptionCode = 0xA1;
					return false;
				}
			}
			return true;
		}

		public override string ToString() {
			return string.Format("FunctionCode: 0x{0:X2}, ExceptionCode: 0x{1:X2}", (byte)_functionCode, _exceptionCode);
		}

		// 1-byte field, the first byte of the response.
		protected ModbusFunctionCodes _functionCode;

		// 1-byte field, immediately follows function code echo. Present only in the Exception Response.
		protected byte _exceptionCode;

		bool _isProcessed;
	}
}
