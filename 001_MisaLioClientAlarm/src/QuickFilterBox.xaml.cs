/*
 * Debounces typing in a search box and raises QuickFilterChanged with the settled filter text.
 * Every TextChanged restarts a 500 ms DispatcherTimer, so timer_Tick only runs after a pause of
 * that length. The tick reads the box and maps the placeholder to an empty filter. It raises the
 * event only when that result differs, ignoring case, from the last one sent. The focus handlers
 * take the placeholder out on entry and put it back when the box is left empty.
 */
namespace MisaLio.Client.Alarm
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;

    [System.ComponentModel.DesignTimeVisibleAttribute(false)]
    public partial class QuickFilterBox : UserControl
    {
        /// <summary>
        /// Listeners receive the box text, or an empty string when the box is empty or shows the
        /// placeholder.
        /// </summary>
        public delegate void OnQuickFilterChanged(string quickFilter);
        public event OnQuickFilterChanged QuickFilterChanged;

        /// <summary>
        /// Each keystroke pushes the tick this far out, so typing "pump" quickly raises one event
        /// about 500 ms after the last key.
        /// </summary>
        private const int QUIK_FILTER_TIMEOUT_INTERVAL = 500;

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title
        {
            get
            {
                return this._title.Text;
            }
            set
            {
                this._title.Text = value;
            }
        }

        /// <summary>
        /// timer_Tick and GotFocus compare against this text, so a user who types exactly this
        /// string gets an empty filter.
        /// </summary>
        private string _defaultText = Strings.strEnterSearchText;
        /// <summary>
        /// Starts empty, so the first tick after Reset, which sees only the placeholder, raises
        /// nothing.
        /// </summary>
        private string _currentFilter = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="QuickFilterBox"/> class.
        /// </summary>
        public QuickFilterBox()
        {
            this.InitializeComponent();
            this.Loaded += this.QuickFilterBox_Loaded;
            // _timer already exists here because field initializers run before the constructor
            // body, even though its declaration comes below.
            this._timer.Interval = TimeSpan.FromMilliseconds(QUIK_FILTER_TIMEOUT_INTERVAL);
            this._timer.Tick += this.timer_Tick;
        }

        private readonly DispatcherTimer _timer = new DispatcherTimer();

        /// <summary>
        /// Handles the Loaded event of the QuickFilterBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        void QuickFilterBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Clear out any text so we can load a new one.
            this.Reset();
        }

        public void Reset()
        {
            // Setting the text fires TextChanged, so Reset also restarts the timer; the tick then
            // raises an empty filter only if a non-empty one was active.
            this._quickFilterText.Text = this._defaultText;
        }

        /// <summary>
        /// Handles the Tick event of the timer control.  This is used as debouncer logic to
        /// wait until after a small amount of time has passed before sending the filter out to
        /// the UI to do it's filtering stuff.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void timer_Tick(object sender, EventArgs e)
        {
            lock (this._timer)
            {
                // Stopping here makes the timer one-shot until the next TextChanged starts it
                // again.
                this._timer.Stop();
            }

            string filter = string.Empty;

            if (this._quickFilterText.Text.Length > 0 && !this._quickFilterText.Text.Equals(this._defaultText))
            {
                filter = this._quickFilterText.Text;
            }

            // Changing "Pump" to "pump" counts as no change, so listeners are not called again.
            if (filter.Equals(this._currentFilter, StringComparison.InvariantCultureIgnoreCase))
            {
                // already filtered the results.
                return;
            }

            this._currentFilter = filter;

            // Fire off and update the UI from the main thread
            if (this.QuickFilterChanged != null)
            {
                this.QuickFilterChanged(filter);
            }
        }

        /// <summary>
        /// Handles the TextChanged event of the m_quickFilterText control.  
        /// Debounces the typing to give a maximum response time once they finish
        /// typing.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.TextChangedEventArgs"/> instance containing the event data.</param>
        private void m_quickFilterText_TextChanged(object sender, TextChangedEventArgs e)
        {
            lock (this._timer)
            {
                if (this._timer.IsEnabled)
                {
                    this._timer.Stop();
                }

                // Stop followed by Start restarts the full interval, so the tick waits for typing
                // to pause.
                this._timer.Start();
            }
        }

        /// <summary>
        /// Handles the GotFocus event of the m_quickFilterText control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void m_quickFilterText_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtBox = sender as TextBox;

            // Only the placeholder is cleared; real text left in the box stays when focus returns.
            if (txtBox.Text.Equals(this._defaultText))
            {
                txtBox.Text = string.Empty;
            }

            this._quickFilterText.Foreground = new SolidColorBrush(Colors.Black);
        }

        /// <summary>
        /// Handles the LostFocus event of the m_quickFilterText control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void m_quickFilterText_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only an empty box gets the placeholder and grey colour back; that text change also
            // restarts the timer, and the tick resolves to an empty filter.
            if (this._quickFilterText.Text.Length == 0)
            {
                this._quickFilterText.Text = this._defaultText;
                this._quickFilterText.Foreground = new SolidColorBrush(Colors.LightGray);
            }
        }
    }
}
