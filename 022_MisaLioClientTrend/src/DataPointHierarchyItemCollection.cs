/*
 * An observable list of hierarchy items, so bound trees see changes.
 */
using System.Collections.ObjectModel;

namespace MisaLio.Client.Trend
{
    public class DataPointHierarchyItemCollection : ObservableCollection<DataPointHierarchyItem>
    {
    }
}
