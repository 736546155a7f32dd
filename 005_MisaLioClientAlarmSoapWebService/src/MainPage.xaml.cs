/*
 * Polls an alarm SOAP service every 250 ms for updates to one alarm group, shows the state of one
 * alarm's threshold 0 in StateMessage, and sends an acknowledgement for that alarm when the button
 * is clicked. When idle, a timer tick starts GetUpdatesAsync and sets _isBusy. The completion
 * handler fills _alarmEvents, and a later tick that finds it non-null processes the events and
 * clears _isBusy. Checkpoint bytes from each successful update are sent back with the next
 * request, and the event ids seen in Active events are reused in the acknowledgement.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using MisaLio.Client.AlarmSoapWebServiceDemo.AlarmSoapWebService;
using MisaLio.Common.Dto.Alarm;


namespace MisaLio.Client.AlarmSoapWebServiceDemo
{
    public partial class MainPage : UserControl
    {
        private ServiceSoapClient _alarmSoapClient;

        /// <summary>
        /// Null on the first request. Replaced only after a successful update, so a failed call
        /// resends the previous checkpoints.
        /// </summary>
        private byte[] _checkPointsBytes;
        /// <summary>
        /// Null while a request is in flight. A non-null value tells the tick that a response has
        /// arrived and can be processed.
        /// </summary>
        private AlarmEventList _alarmEvents;
        private readonly DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// Both ids start at 0 and are sent as they stand in every acknowledgement, even before any
        /// Active event has been seen.
        /// </summary>
        private long _primaryAlarmEventId;
        private long _secondaryAlarmEventId;
        /// <summary>
        /// True from sending a request until a tick has processed its response, so requests never
        /// overlap.
        /// </summary>
        private bool _isBusy;

        public MainPage()
        {
            InitializeComponent();

            _alarmSoapClient = new ServiceSoapClient();

            Loaded += MainPage_Loaded;

            _alarmSoapClient.GetUpdatesCompleted += _alarmSoapClient_GetUpdatesCompleted;
            _alarmSoapClient.AckCompleted += _alarmSoapClient_AckCompleted;
        }

        void _alarmSoapClient_GetUpdatesCompleted(object sender, AlarmSoapWebService.GetUpdatesCompletedEventArgs e)
        {
            // A new list is created even on failure, so the next tick still sees a non-null list,
            // processes nothing and clears _isBusy, which lets the following tick retry.
            _alarmEvents = new AlarmEventList();
            if (e.Error == null && e.Result == 0)
            {
                _alarmEvents.Deserialize(e.responseEventBytes);
                _checkPointsBytes = e.checkPointsBytes;
                ErrorMessage.Text = string.Empty;
            }
            else
            {
                if (e.Error != null)
                {
                    ErrorMessage.Text = e.Error.Message;
                }
                else
                {
                    // A nonzero result without an exception is a service status code, shown by its
                    // AlarmMuxResponseStatus name.
                    ErrorMessage.Text = "GetUpdates returned AlarmMuxResponseStatus " +
                        ((AlarmMuxResponseStatus)e.Result).ToString();
                }
            }
        }

        void ProcessEvents()
        {
            var targetAlarmId = new Guid("7E68F3B8-5977-4c54-983A-2872975035CA");

            // Matching events are applied in order, so the last one in the batch decides the
            // displayed text and colour.
            foreach (AlarmEvent evt in _alarmEvents)
            {
                if (evt.AlarmId == targetAlarmId &&
                    evt.ThresholdIndex == 0)
                {
                    switch (evt.EventType)
                    {
                        case AlarmEventType.Active:
                            StateMessage.Text = evt.Message;
                            StateMessage.Foreground = new SolidColorBrush(Colors.Red);
                            // Example: event id 15 goes to the primary field and -3 goes to the
                            // secondary field, while the other field keeps its earlier value.
                            if (evt.AlarmEventId >= 0)
                            {
                                _primaryAlarmEventId = evt.AlarmEventId;
                            }
                            else
                            {
                                _secondaryAlarmEventId = evt.AlarmEventId;
                            }
                            break;
                        case AlarmEventType.Up:
                            StateMessage.Text = "Normal";
                            StateMessage.Foreground = new SolidColorBrush(Colors.Green);
                            break;
                        case AlarmEventType.Faulted:
                            StateMessage.Text = "Faulted";
                            StateMessage.Foreground = new SolidColorBrush(Colors.Gray);
                            break;
                        case AlarmEventType.Deleted:
                            StateMessage.Text = "Deleted";
                            StateMessage.Foreground = new SolidColorBrush(Colors.Gray);
                            break;
                    }
                }
            }
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            _timer.Tick += _timer_Tick;
            _timer.Start();
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped while the tick runs and restarted at the end, so the next tick
            // counts from the end of this one.
            _timer.Stop();
            if( !_isBusy )
            {
                _isBusy = true;

                _alarmEvents = null;
                // The reply is handled in _alarmSoapClient_GetUpdatesCompleted, not here.
                _alarmSoapClient.GetUpdatesAsync(
                    "2410463A-00DF-4fa6-B18C-64B6E9AB6FBA",
                    _checkPointsBytes);
            }
            else if (_alarmEvents != null)
            {
                ProcessEvents();
                _isBusy = false;
            }

            _timer.Start();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Targets the same alarm, group and threshold 0 that ProcessEvents watches, using the
            // last event ids stored from Active events.
            var ack = new AckSignal();
            ack.AlarmId = new Guid("7E68F3B8-5977-4c54-983A-2872975035CA");
            ack.GroupId = new Guid("2410463A-00DF-4fa6-B18C-64B6E9AB6FBA");
            ack.PrimaryAckedAlarmEventId = _primaryAlarmEventId;
            ack.SecondaryAckedAlarmEventId = _secondaryAlarmEventId;
            ack.ThresholdIndex = 0;

            var query = new AckSignalList();
            query.Add(ack);
            // Runs without waiting; the outcome appears in AckErrorMessage through
            // _alarmSoapClient_AckCompleted.
            _alarmSoapClient.AckAsync(
                query.Serialize(),
                "Acknowledged by AlarmSoapWebServiceDemo",
                "AlarmSoapWebServiceDemo user");
        }

        private void _alarmSoapClient_AckCompleted(object sender, AckCompletedEventArgs e)
        {
            // Uses the same scheme as the update handler: an exception message, a named status
            // code, or empty text on success.
            if (e.Error == null && e.Result == 0)
            {
                AckErrorMessage.Text = string.Empty;
            }
            else
            {
                if (e.Error != null)
                {
                    AckErrorMessage.Text = e.Error.Message;
                }
                else
                {
                    AckErrorMessage.Text = "Ack returned AlarmMuxResponseStatus " +
                        ((AlarmMuxResponseStatus)e.Result).ToString();
                }
            }
        }
    }
}
