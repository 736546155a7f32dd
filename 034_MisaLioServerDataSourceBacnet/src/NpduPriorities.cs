/*
 * Network priority values 0 to 3, from Normal up to LifeSafety, with Unknown at 0xFF.
 */
namespace MisaLio.Server.DataSource.Bacnet
{
    public enum NpduPriorities : byte
    {
        LifeSafety = 0x03, CriticalEquip = 0x02, Urgent = 0x01, Normal = 0x00, Unknown = 0xFF
    }
}
