/*
 * Panel kinds; Load shares the value 1 with Open, so the two compare equal.
 */
namespace MisaLio.Client.FileIO
{
    public enum FilePanelType
    {
        Open = 1,
        Save = 2,
        Load = Open
    }
}
