/*
 * Names the Modbus function codes the data source reads and writes with, each paired with the code
 * of the exception reply to it.
 */
namespace MisaLio.Server.DataSource.Modbus
{
    /// <summary>
    /// Modbus function codes used by the data source; an exception reply carries the code + 0x80.
    /// </summary>
    public enum ModbusFunctionCodes : byte
    {
        /// <summary>
        /// Zero is no Modbus function and is the enum's default value.
        /// </summary>
        Unknown = 0,
        ReadDiscreteOutputCoils = 0x01,
        ReadDiscreteInputContacts = 0x02,
        ReadAnalogOutputHoldingRegisters = 0x03,
        ReadAnalogInputRegisters = 0x04,
        WriteSingleDiscreteOutputCoil = 0x05,
        WriteSingleAnalogOutputHoldingRegister = 0x06,
        WriteMultipleAnalogOutputHoldingRegisters = 0x10,
        /// <summary>
        /// Each exception code is its function code with the top bit set: 0x10 | 0x80 = 0x90.
        /// </summary>
        ReadDiscreteOutputCoilsException = 0x81,
        ReadDiscreteInputContactsException = 0x82,
        ReadAnalogOutputHoldingRegistersException = 0x83,
        ReadAnalogInputRegistersException = 0x84,
        WriteSingleDiscreteOutputCoilException = 0x85,
        WriteSingleAnalogOutputHoldingRegisterException = 0x86,
        WriteMultipleAnalogOutputHoldingRegistersException = 0x90
    }
}
