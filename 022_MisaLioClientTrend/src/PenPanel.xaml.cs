/*
 * Edits one pen at a time as a working copy and writes it back on Apply. SetDataContext hides the
 * colour picker and remembers the chosen pen in m_pen. It lets the historical or live sub panel
 * supply the object that becomes this panel's DataContext, and clears the other sub panel. Colour
 * picks, combo choices and sub panel fields change that DataContext object. The Apply button
 * copies the common settings onto m_pen, asks the matching sub panel to apply its own fields
 * against ExistingPens, and raises PenChanged only if that succeeds.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MisaLio.Client.Resources.Trends;
using MisaLio.Client.Navigation;

namespace MisaLio.Client.Trend
{
    [System.ComponentModel.DesignTimeVisibleAttribute(false)]
    public partial class PenPanel : UserControl
    {
        public event PenChangedEventHandler PenChanged = null;

        private Pen m_pen;
        /// <summary>
        /// The pens already on the chart, passed to the sub panels' Apply calls; it stays null
        /// until ExistingPens is set.
        /// </summary>
        private PenCollection m_existingPens;

        public PenCollection ExistingPens
        {
            set
            {
                m_existingPens = value;
            }
        }

        public PenPanel()
        {
            InitializeComponent();
            ComboScale.Items.Add(Strings.strLeftScaleShort);
            ComboScale.Items.Add(Strings.strRightScaleShort);
            ComboPenStyle.Items.Add(Strings.strPenStylePoint);
            ComboPenStyle.Items.Add(Strings.strPenStyleLine);
            ComboPenStyle.Items.Add(Strings.strPenStyleBar);
            ComboPenStyle.Items.Add(Strings.strPenStyleHlc);
            RgbPad.ColorPickerOk += RGBChanged;
        }

        /// <summary>
        /// Writes the confirmed picker colour as a #RRGGBB hex string onto the DataContext pen
        /// rather than m_pen, so it reaches the real pen only through Apply; for example R=255,
        /// G=128, B=0 gives #FF8000.
        /// </summary>
        private void RGBChanged()
        {
            object tag = RgbPad.DataContext;
            RgbHsvColor rgb = tag as RgbHsvColor;
            if (rgb != null && this.DataContext != null)
            {
                Pen pen = this.DataContext as Pen;
                if (pen != null)
                    pen.Color =
                        string.Format("#{0:X2}{1:X2}{2:X2}",
                            rgb.R,
                            rgb.G,
                            rgb.B);
            }
        }

        public void SetDataContext(Pen pen)
        {
            // hide the colorpicker if it is open
            RgbPad.Hide();

            if (pen == null)
            {
                this.Visibility = Visibility.Collapsed;
                this.DataContext = null;
                RgbPad.DataContext = null;

                // hide any open sub panels
                LivePenPanel.SetDataContext(null);
                HistoricalPenPanel.SetDataContext(null);
                m_pen = null;
            }
            else
            {
                this.Visibility = Visibility.Visible;
                m_pen = pen;
                // The picker opens on the pen's current colour.
                RgbPad.DataContext = new RgbHsvColor(pen.MediaColor);
                if (pen is HistoricalPen)
                {
                    this.DataContext = HistoricalPenPanel.SetDataContext(pen);
                    LivePenPanel.SetDataContext(null);
                }
                else if (pen is LivePen)
                {
                    this.DataContext = LivePenPanel.SetDataContext(pen);
                    HistoricalPenPanel.SetDataContext(null);
                }
            }
        }

        private void _applyButton_Click(object sender, RoutedEventArgs e)
        {
            Pen tmpPen = this.DataContext as Pen;
            if (m_pen != null && tmpPen != null)
            {
                // These common settings are copied before the type-specific Apply, so they stay on
                // m_pen even when that Apply returns false and no PenChanged is raised.
                m_pen.Color = tmpPen.Color;
                m_pen.Thickness = tmpPen.Thickness;
                m_pen.ChartIndex = tmpPen.ChartIndex;
                m_pen.Scale = tmpPen.Scale;
                m_pen.PenStyle = tmpPen.PenStyle;

                if (m_pen is HistoricalPen)
                {
                    if (!HistoricalPenPanel.Apply(m_pen, tmpPen, m_existingPens))
                        return;
                }
                else if (m_pen is LivePen)
                {
                    if (!LivePenPanel.Apply(m_pen, tmpPen, m_existingPens))
                        return;
                }

                if (PenChanged != null)
                    PenChanged();
            }
        }

        private void OnColorMouseLeftButtonDown(
            object sender,
            MouseButtonEventArgs e)
        {
            this.RgbPad.Show();
        }
    }
}
