/*
 * A clickable frame around other controls. Pages read its Tag when it is clicked (for example a
 * list of pen keys separated by ';').
 */
namespace MisaLio.Client.Controls.Common
{
    public class InteractiveControlFrame : InteractiveControlBase
    {
    }
}
