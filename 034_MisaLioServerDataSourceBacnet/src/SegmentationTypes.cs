/*
 * Segmentation support codes 0 to 3, with Unknown at 0xFF.
 */
namespace MisaLio.Server.DataSource.Bacnet
{
    public enum SegmentationTypes : byte
    {
        SegmentedBoth = 0x00, SegmentedTransmit = 0x01, SegmentedReceive = 0x02, NoSegmentation = 0x03, Unknown = 0xFF
    }
}
