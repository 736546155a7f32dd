/*
 * Holds one plotted point, pairing its DataObservation with a Location and an Offset, both as
 * Points.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using MisaLio.Common.Dto.History;

namespace MisaLio.Client.Trend
{
    internal class ObservationRecord
    {
        public DataObservation Observation { get; set; }

        public Point Location { get; set; }

        public Point Offset { get; set; }
    }

}
