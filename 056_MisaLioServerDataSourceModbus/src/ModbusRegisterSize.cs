/*
 * Size of a Modbus value: a Word of 16 bits or a Dword of 32.
 */
namespace MisaLio.Server.DataSource.Modbus
{
    public enum ModbusRegisterSize
    {
        Word, Dword
    }
}
