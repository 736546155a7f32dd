using System;

namespace MisaLio.Server.DataSource.Modbus
{
    public class ModbusException : Exception
    {
        public ModbusException(string message) : base(message) { }
    }

    /// <summary>
    /// Thrown when an item path cannot be converted to a register type and address.
    /// </summary>
    public class ModbusConversionException : ModbusException
    {
        public ModbusConversionException(string message) : base(message) { }
    }
}
