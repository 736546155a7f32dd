/*
 * Provides a search box that reports its filter text only after typing pauses. Each text change
 * restarts a 500 ms timer. When the timer ticks, the text is compared case-insensitively with the
 * last reported filter, with the grey placeholder counted as empty, and QuickFilterChanged fires
 * only on a difference. Focus handlers swap the placeholder out and back in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace MisaLio.Client.Trend
{
    [System.ComponentModel.DesignTimeVisibleAttribute(false)]
    public partial class QuickFilterBox : UserControl
    {
        public delegate void OnQuickFilterChanged(string quickFilter);

        private const int c_delayMilliSeconds = 500;

        public event OnQuickFilterChanged QuickFilterChanged = null;
        
        private string m_searchTerm = 
            Strings.strEnterSearchText;
        /// <summary>
        /// The last filter sent to subscribers, empty until one is raised.
        /// </summary>
        private string m_quickFilterString = string.Empty;
        private DispatcherTimer m_keyWatcher = new DispatcherTimer();

        public string Title
        {
            get
            {
                return _title.Text;
            }
            set
            {
                _title.Text = value;
            }
        }

        public QuickFilterBox()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(OnLoaded);
            m_keyWatcher.Interval = TimeSpan.FromMilliseconds(c_delayMilliSeconds);
            m_keyWatcher.Tick += new EventHandler(OnTimerTick);
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        /// <summary>
        /// Setting the placeholder also triggers TextChanged, so a later tick reports an empty
        /// filter if a filter was active; the foreground colour is left as it is.
        /// </summary>
        public void Reset()
        {
            _quickFilterText.Text = m_searchTerm;
        }

        void OnTimerTick(object sender, EventArgs e)
        {
            // Stopping makes the timer fire once per typing pause.
            lock(m_keyWatcher)
            {
                m_keyWatcher.Stop();
            }

            string qFilter = string.Empty;

            if (_quickFilterText.Text.Length > 0 &&
                !_quickFilterText.Text.Equals(m_searchTerm))
            {
                qFilter = _quickFilterText.Text;
            }

            // For example, after pump was reported, changing the text to PUMP raises nothing,
            // while clearing the box reports an empty string.
            if (qFilter.Equals(m_quickFilterString,
                StringComparison.InvariantCultureIgnoreCase) == false)
            {
                m_quickFilterString = qFilter;
                if(QuickFilterChanged != null)
                    QuickFilterChanged(qFilter);
            }
        }

        private void m_quickFilterText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Stopping before starting restarts the interval, so the 500 ms are counted from the
            // latest keystroke.
            lock (m_keyWatcher)
            {
                if (m_keyWatcher.IsEnabled)
                    m_keyWatcher.Stop();
                m_keyWatcher.Start();
            }
        }

        private void m_quickFilterText_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                if (tb.Text.Equals(m_searchTerm))
                    tb.Text = string.Empty;
            }
            _quickFilterText.Foreground = new SolidColorBrush(Colors.Black);
        }

        private void m_quickFilterText_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_quickFilterText.Text.Length == 0)
            {
                _quickFilterText.Text = m_searchTerm;
                _quickFilterText.Foreground = new SolidColorBrush(Colors.LightGray);
            }
        }
    }
}
