/*
 * Groups series lists by Guid and tears them all down together: DetachAll unhooks every series
 * from its pen, empties each list and then clears the map.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.Generic;

namespace MisaLio.Client.Trend
{
    internal class PenTraceMap : Dictionary<Guid,List<PenSeries>>
    {
        public void DetachAll()
        {
            foreach (List<PenSeries> penCanvasCollection in this.Values)
            {
                foreach (PenSeries canvas in penCanvasCollection)
                {
                    canvas.Detach();
                }
                penCanvasCollection.Clear();
            }
            base.Clear();
        }
    }

}
