/*
 * BVLC function codes 0 to 11 in order. The implicit values run 0 to 9, so OriginalUnicastNpdu and
 * OriginalBroadcastNpdu continue the sequence.
 */
namespace MisaLio.Server.DataSource.Bacnet
{
    public enum BvlcFunctions : byte
    {
        BvlcResult = 0x00, WriteBroadcastDistributionTable, ReadBroadcastDistributionTable, ReadBroadcastDistributionTableAck, ForwardedNpdu, RegisterForeignDevice, ReadForeignDeviceTable, ReadForeignDeviceTableAck, DeleteForeignDeviceTableEntry, DistributeBroadcastToNetwork
        , OriginalUnicastNpdu = 0x0A, OriginalBroadcastNpdu = 0x0B, Unknown=0xFF
        , Unicast = OriginalUnicastNpdu, BroadcastNpdu = OriginalBroadcastNpdu, BvlcForwardedNpdu = ForwardedNpdu, BvlcOriginalUnicastNpdu = OriginalUnicastNpdu, BvlcOriginalBroadcastNpdu = OriginalBroadcastNpdu
    }
}
