namespace MisaLio.Server.DataSource.Modbus
{
    /// <summary>
    /// Modbus register (data table) types; an item path names one of them, e.g. AnalogOutputHoldingRegister[12].
    /// </summary>
    public enum ModbusRegisterTypes : byte
    {
        DiscreteOutputCoil = 0,
        DiscreteInputContact = 1,
        AnalogInputRegister = 3,
        AnalogOutputHoldingRegister = 4,
        AnalogInputRegister16,
        AnalogInputRegister32,
        AnalogOutputHoldingRegister16,
        AnalogOutputHoldingRegister32,
        Unknown = 255
    }
}
