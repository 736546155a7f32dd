/*
 * Runs the demo page. Once the page has loaded, it calls InitializeStats and then starts a
 * one-second DispatcherTimer whose every tick calls UpdateStats.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MisaLio.Client.Controls.Hvac;

namespace MisaLio.Client.HvacDemo
{
    public partial class MainPage : UserControl
    {
        private const double MaxOutsideTemp = 120;
        private const double MinOutsideTemp = -50;
        private const double MaxSupplyTemp = 100;
        private const double MinSupplyTemp = 40;
        private const double MaxCoolingSetpoint = 100;
        private const double MinHeatingSetpoint = 40;

        private Random _rnd = new Random();
        private DateTime _startTime = DateTime.UtcNow;
        private System.Windows.Threading.DispatcherTimer _timer = new System.Windows.Threading.DispatcherTimer();

        public MainPage()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(OnLoaded);
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Stats are initialized before the timer starts, so the first UpdateStats, about one
            // second later, always follows InitializeStats.
            InitializeStats();
            _timer.Interval = new TimeSpan(0,0,1);
            // DispatcherTimer raises Tick on the UI thread, so UpdateStats runs where page
            // elements may be changed.
            _timer.Tick += new EventHandler(OnTimer);
            _timer.Start();
        }

        void OnTimer(object sender, EventArgs ea)
        {
            UpdateStats();
        }

        private double _heatingSetpoint;
        private double _coolingSetpoint;

        /// <summary>
        /// Picks the setpoints of this run: heating in the lower half of the range, cooling in the
        /// upper half.
        /// </summary>
        void InitializeStats()
        {
            double middle = (MinHeatingSetpoint + MaxCoolingSetpoint) / 2;
            _heatingSetpoint = MinHeatingSetpoint + _rnd.NextDouble() * (middle - MinHeatingSetpoint);
            _coolingSetpoint = middle + _rnd.NextDouble() * (MaxCoolingSetpoint - middle);
            HeatingSetpoint.Text = "Heat " + _heatingSetpoint.ToString("0");
            CoolingSetpoint.Text = "Cool " + _coolingSetpoint.ToString("0");
        }

        /// <summary>
        /// Takes new outside and supply temperatures within their ranges; the supply temperature
        /// against the setpoints tells whether the unit cools or heats.
        /// </summary>
        void UpdateStats()
        {
            double outsideTemp = MinOutsideTemp + _rnd.NextDouble() * (MaxOutsideTemp - MinOutsideTemp);
            double supplyTemp = MinSupplyTemp + _rnd.NextDouble() * (MaxSupplyTemp - MinSupplyTemp);
            OutsideTemp.Text = outsideTemp.ToString("0.0");
            SupplyTemp.Text = supplyTemp.ToString("0.0");
            CoolingIndicator.IsActive = supplyTemp > _coolingSetpoint;
            HeatingIndicator.IsActive = supplyTemp < _heatingSetpoint;
            RunTime.Text = ((int)(DateTime.UtcNow - _startTime).TotalSeconds).ToString() + " s";
        }
    }
}
