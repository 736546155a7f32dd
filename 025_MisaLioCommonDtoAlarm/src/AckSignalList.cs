/*
 * Typed list of AckSignal records; all list behaviour comes from the base class.
 */
namespace MisaLio.Common.Dto.Alarm
{
    public class AckSignalList : SerializableItemList<AckSignal>
    {
    }
}
