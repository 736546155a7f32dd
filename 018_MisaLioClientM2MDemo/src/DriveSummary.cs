/*
 * Shows one drive as a template-based control with its letter, type, format, volume label, total
 * and free space, status, and a nested DrivePieChart. Each dependency property has an Apply
 * method. The CLR setter and the change callback both call it, and each Apply writes only into
 * template parts that OnApplyTemplate has already found. Format, TotalSpace and AvailableSpace all
 * feed UpdatePie. UpdatePie turns them into a whole-number free-space percentage and a pie state,
 * so a change to any one of them redraws the pie. Status chooses between the normal panel and the
 * error panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using MisaLio.Common;

namespace MisaLio.Client.M2MDemo
{
    public class DriveSummary : Control
    {
        #region [Override]
        public DriveSummary()
        {
            this.DefaultStyleKey = typeof(DriveSummary);
            // Status is set in the constructor so the control starts with the error panel showing
            // the Empty status until real data arrives.
            this.Status = ItemStatusCode.Empty;
        }
        #endregion

        #region Properties
        public static readonly DependencyProperty LetterProperty =
            DependencyProperty.Register("Letter", typeof(string), typeof(DriveSummary), new PropertyMetadata(OnLetterPropertyChanged));

        public string Letter
        {
            get { return (string)GetValue(LetterProperty); }
            set
            {
                // Unlike DrivePieChart, the value is stored before it is applied. The Apply method
                // is called again by the change callback whenever the value actually changed.
                SetValue(LetterProperty, value);
                ApplyLetter(value);
            }
        }

        public static readonly DependencyProperty TypeProperty =
            DependencyProperty.Register("Type", typeof(string), typeof(DriveSummary), new PropertyMetadata(OnTypePropertyChanged));

        public string Type
        {
            get { return (string)GetValue(TypeProperty); }
            set
            {
                SetValue(TypeProperty, value);
                ApplyType(value);
            }
        }

        public static readonly DependencyProperty FormatProperty =
            DependencyProperty.Register("Format", typeof(string), typeof(DriveSummary), new PropertyMetadata(OnFormatPropertyChanged));

        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set
            {
                SetValue(FormatProperty, value);
                ApplyFormat(value);
            }
        }

        public static readonly DependencyProperty VolumeLabelProperty =
            DependencyProperty.Register("VolumeLabel", typeof(string), typeof(DriveSummary), new PropertyMetadata(OnVolumeLabelPropertyChanged));

        public string VolumeLabel
        {
            get { return (string)GetValue(VolumeLabelProperty); }
            set
            {
                SetValue(VolumeLabelProperty, value);
                ApplyVolumeLabel(value);
            }
        }

        public static readonly DependencyProperty TotalSpaceProperty =
            DependencyProperty.Register("TotalSpace", typeof(long), typeof(DriveSummary), new PropertyMetadata(OnTotalSpacePropertyChanged));

        public long TotalSpace
        {
            get { return (long)GetValue(TotalSpaceProperty); }
            set
            {
                SetValue(TotalSpaceProperty, value);
                ApplyTotalSpace(value);
            }
        }

        public static readonly DependencyProperty AvailableSpaceProperty =
            DependencyProperty.Register("AvailableSpace", typeof(long), typeof(DriveSummary), new PropertyMetadata(OnAvailableSpacePropertyChanged));

        public long AvailableSpace
        {
            get { return (long)GetValue(AvailableSpaceProperty); }
            set
            {
                SetValue(AvailableSpaceProperty, value);
                ApplyAvailableSpace(value);
            }
        }

        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status", typeof(ItemStatusCode), typeof(DriveSummary), new PropertyMetadata(OnStatusPropertyChanged));

        public ItemStatusCode Status
        {
            get { return (ItemStatusCode)GetValue(StatusProperty); }
            set
            {
                SetValue(StatusProperty, value);
                ApplyStatus(value);
            }
        }
        #endregion

        #region Event Handlers
        private static void OnLetterPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Each callback reads the current property value back rather than e.NewValue. The same
            // pattern is used for every property below.
            DriveSummary control = d as DriveSummary;
            if (control != null)
            {
                control.ApplyLetter(control.Letter);
            }
        }

        private static void OnTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DriveSummary control = d as DriveSummary;
            if (control != null)
            {
                control.ApplyType(control.Type);
            }
        }

        private static void OnFormatPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DriveSummary control = d as DriveSummary;
            if (control != null)
            {
                control.ApplyFormat(control.Format);
            }
        }

        private static void OnVolumeLabelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DriveSummary control = d as DriveSummary;
            if (control != null)
            {
                control.ApplyVolumeLabel(control.VolumeLabel);
            }
        }

        private static void OnTotalSpacePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DriveSummary control = d as DriveSummary;
            if (control != null)
            {
                control.ApplyTotalSpace(control.TotalSpace);
            }
        }

        private static void OnAvailableSpacePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DriveSummary control = d as DriveSummary;
            if (control != null)
            {
                control.ApplyAvailableSpace(control.AvailableSpace);
            }
        }

        private static void OnStatusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DriveSummary control = d as DriveSummary;
            if (control != null)
            {
                control.ApplyStatus(control.Status);
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// An empty or null letter collapses the whole control, not just the text, so unused drive
        /// slots take no space.
        /// </summary>
        protected void ApplyLetter(string value)
        {
            this.Visibility = String.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            if (_textLetter != null)
            {
                _textLetter.Text = value;
            }
        }

        protected void ApplyType(string value)
        {
            if (_textType != null)
            {
                _textType.Text = value;
            }
        }

        protected void ApplyFormat(string value)
        {
            if (_textFormat != null)
            {
                _textFormat.Text = value;
            }

            // The pie reads the other two inputs from the properties, so the order in which the
            // three are set does not matter.
            UpdatePie(this.TotalSpace, this.AvailableSpace, value);
        }

        protected void ApplyVolumeLabel(string value)
        {
            if (_textVolumeLabel != null)
            {
                if (String.IsNullOrEmpty(value))
                {
                    _textVolumeLabel.Text = String.Empty;
                }
                else
                {
                    // A label such as "Data" is shown as " (Data)", with a leading space so it can
                    // follow other text.
                    _textVolumeLabel.Text = " (" + value + ")";
                }
            }
        }

        protected void ApplyTotalSpace(long value)
        {
            if (_textTotalSpace != null)
            {
                // With the "#,##0" pattern, 1234567 is shown as "1,234,567" using the current
                // culture's group separator, and 0 is shown as "0".
                _textTotalSpace.Text = value.ToString("#,##0");
            }

            UpdatePie(value, this.AvailableSpace, this.Format);
        }

        protected void ApplyAvailableSpace(long value)
        {
            if (_textAvailableSpace != null)
            {
                _textAvailableSpace.Text = value.ToString("#,##0");
            }

            UpdatePie(this.TotalSpace, value, this.Format);
        }

        protected void ApplyStatus(ItemStatusCode value)
        {
            if (_panelNormal != null)
            {
                // WillFail still counts as a working drive, so it shares the normal panel with
                // Good. Every other status shows the error panel.
                _panelNormal.Visibility = (value == ItemStatusCode.Good || value == ItemStatusCode.WillFail) ? Visibility.Visible : Visibility.Collapsed;
            }
            if (_panelBad != null)
            {
                _panelBad.Visibility = (value != ItemStatusCode.Good && value != ItemStatusCode.WillFail) ? Visibility.Visible : Visibility.Collapsed;
            }
            if (_textError != null)
            {
                // The error text is the enum member's name.
                _textError.Text = value.ToString();
            }
        }

        /// <summary>
        /// Chooses the pie state from the format and the total. An empty format means
        /// NoDiskInDrive. A format with a total of 0 or less means NoDiskInfo. A format with a
        /// positive total means Good, and only in that case is the percentage passed on. In the
        /// other states the pie keeps its previous percentage under the grey cover.
        /// </summary>
        private void UpdatePie(long total, long available, string format)
        {
            // The fraction is truncated. For example, 123 free out of 500 gives 24.6, which
            // becomes 24. Free space that is zero, negative, or larger than the total gives 0.
            int available_format = (total > 0 && available > 0 && total >= available) ? ((int)(available * 100.0 / total)) : 0;
            if (_pieChart != null)
            {
                if (!string.IsNullOrEmpty(format))
                {
                    if (total > 0)
                    {
                        _pieChart.DriveState = DriveStates.Good;
                        _pieChart.Available = available_format;
                    }
                    else
                    {
                        _pieChart.DriveState = DriveStates.NoDiskInfo;
                    }
                }
                else
                {
                    _pieChart.DriveState = DriveStates.NoDiskInDrive;
                }
            }
        }
        #endregion

        #region Template

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _panelNormal = GetTemplateChild("PanelNormal") as StackPanel;
            _panelBad = GetTemplateChild("PanelBad") as StackPanel;

            _pieChart = GetTemplateChild("ChartPercentAvailable") as DrivePieChart;

            _textLetter = GetTemplateChild("TextLetter") as TextBlock;
            _textType = GetTemplateChild("TextType") as TextBlock;
            _textFormat = GetTemplateChild("TextFormat") as TextBlock;
            _textVolumeLabel = GetTemplateChild("TextVolumeLabel") as TextBlock;
            _textTotalSpace = GetTemplateChild("TextTotalSpace") as TextBlock;
            _textAvailableSpace = GetTemplateChild("TextAvailableSpace") as TextBlock;
            _textError = GetTemplateChild("TextError") as TextBlock;

            // Properties may have been set before the template existed, so every value is pushed
            // into the newly found parts here. The three pie inputs each call UpdatePie with the
            // same values, and the last call decides the result.
            ApplyStatus(Status);
            ApplyLetter(Letter);
            ApplyType(Type);
            ApplyFormat(Format);
            ApplyVolumeLabel(VolumeLabel);
            ApplyTotalSpace(TotalSpace);
            ApplyAvailableSpace(AvailableSpace);
        }

        private StackPanel _panelNormal;
        private StackPanel _panelBad;

        /// <summary>
        /// Found under the part name "ChartPercentAvailable". When it is missing, UpdatePie changes
        /// nothing.
        /// </summary>
        private DrivePieChart _pieChart;

        private TextBlock _textLetter;
        private TextBlock _textType;
        private TextBlock _textFormat;
        private TextBlock _textVolumeLabel;
        private TextBlock _textTotalSpace;
        private TextBlock _textAvailableSpace;
        private TextBlock _textError;
        #endregion
    }
}
