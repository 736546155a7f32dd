/*
 * Declares two pen members: one returns a Pen, and Apply returns a bool.
 */
namespace MisaLio.Client.Trend
{
    internal interface IPenEditor
    {
        Pen SetDataContext(Pen pen);

        bool Apply(Pen oldPen, Pen modifiedPen, PenCollection existingPens);
    }
}
