/*
 * Holds the display settings for one trend series: a value range, a scale, visibility and enabled
 * flags, and a line brush. The numeric and flag properties read and write their fields directly,
 * while the brush is created on demand and guarded by a lock.
 */
using System;
using System.Windows.Media;

namespace MisaLio.Client.Trend
{
    internal class TrendSeriesOptions
    {
        private Brush lineBrush;
        private Double minimum;
        private Double maximum;
        private Boolean isVisible;
        private Double scale;
        private Boolean isEnabled;

        public Double Minimum
        {
            get { return minimum; }
            set { minimum = value; }
        }

        public Double Maximum
        {
            get { return maximum; }
            set { maximum = value; }
        }
    
        public Boolean IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; }
        }

        public Double Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        public Boolean IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }
      
        public Brush LineBrush
        {
            get
            {
                // The lock on this instance makes concurrent first reads share one gray brush.
                lock (this)
                {
                    if (lineBrush == null)
                    {
                        lineBrush = new SolidColorBrush(Colors.Gray);
                    }
                    return lineBrush;
                }
            }
            set
            {
                lock (this)
                {
                    // Assigning null makes the next get create a fresh gray brush.
                    lineBrush = value;
                }
            }
        }
    }
}
