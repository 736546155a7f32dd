using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Threading;
using MisaLio.Common;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Client.LiveDataSoapWebServiceDemo.LiveDataSoapWebService;

namespace MisaLio.Client.LiveDataSoapWebServiceDemo
{
    public partial class MainPage : UserControl
    {
        private ServiceSoapClient _ldSoapClient;
        private DispatcherTimer _timer = new DispatcherTimer();

        private Guid _batchId = new Guid("{8C308234-B0C2-4e3a-A73E-AFE936445A8C}");
        // The clientId is created for the client just to show that they should be unique to your application
        private Guid _clientId = Guid.NewGuid();

        // These bytes are serialized from a LiveDataRequestItemList with one entry that has the datasource, template
        // and tag parameters set.
        private byte[] _requestItemBytes;
        // This will be the content from the OPC server.
        private LiveDataResponseItemList _responseItems;
        // The serialized instance is received from the mux after the first
        // call to GetLiveData and should be returned to the server on subsequent calls. 
        private byte[] _checkPointsBytes;

        // True if we are waiting for the service to return a result
        private bool _isBusy;
        // True if we need to send the requestItemBytes.
        private bool _isSendRequestItems = true;

        public MainPage()
        {
            InitializeComponent();
            _ldSoapClient = new ServiceSoapClient();
            Loaded += MainPage_Loaded;
            _ldSoapClient.GetLiveDataCompleted += _ldSoapClient_GetLiveDataCompleted;
            _ldSoapClient.WriteCompleted += _ldSoapClient_WriteCompleted;

            LiveDataRequestItem requestItem = new LiveDataRequestItem();
            requestItem.Id = Guid.NewGuid();
            requestItem.DataSourceName = "OpcDemo";
            requestItem.TemplateName = "regularDoubleTag";
            requestItem.TemplateParameters =
                new List<KeyValuePair<string, string>>();
            requestItem.TemplateParameters.Add(new KeyValuePair<string, string>("tagIndex", "01"));
            LiveDataRequestItemList requestItems = new LiveDataRequestItemList();
            requestItems.Add(requestItem);
            _requestItemBytes = requestItems.Serialize();
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            _timer.Tick += _timer_Tick;
            _timer.Start();
        }

        private void _timer_Tick(object sender, EventArgs e)
        {

            _timer.Stop();
            if (!_isBusy)
            {
                _isBusy = true;
                _responseItems = null;

                _ldSoapClient.GetLiveDataAsync(_batchId, _clientId, 60, _isSendRequestItems ? _requestItemBytes : null, false,
                    _checkPointsBytes);
            }
            else
            {
                if (_responseItems != null)
                {
                    ProcessResponse();
                    _isBusy = false;
                }
            }
            _timer.Start();
        }

        /// <summary>
        /// This is called by the timer.
        /// </summary>
        private void ProcessResponse()
        {
            foreach (var item in _responseItems)
            {
                if (item.ItemStatus == ItemStatusCode.Good)
                {
                    TankFill.Text = item.Value.ToDouble().ToString("0.00");
                }
                else
                {
                    TankFill.Text = item.ItemStatus.ToString();
                }
            }
        }

        /// <summary>
        /// The UI interaction - pushing the button causes one item to be written to.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _ldSoapClient.WriteAsync("OpcDemo", "regularDoubleTag", "tagIndex=01", 0.00);
        }

        /// <summary>
        /// This is called on the Write completion.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _ldSoapClient_WriteCompleted(object sender, WriteCompletedEventArgs e)
        {
            SyncWriteResponseItem resp = new SyncWriteResponseItem();
            if (e.Error == null)
            {
                resp.Deserialize(e.Result);
            }
            if (e.Error == null && String.IsNullOrEmpty(resp.ErrorDescription))
            {
                WriteErrorMessage.Text = string.Empty;
            }
            else
            {
                if (e.Error != null)
                {
                    WriteErrorMessage.Text = e.Error.Message;
                }
                else
                {
                    WriteErrorMessage.Text = "Write error: " + resp.ErrorDescription;
                }

            }
        }

        /// <summary>
        /// Callback for the GetLiveData call, keeps the CheckPoints bytes to return.
        /// </summary>
        private void _ldSoapClient_GetLiveDataCompleted(object sender, GetLiveDataCompletedEventArgs e)
        {
            _responseItems = new LiveDataResponseItemList();
            if (e.Error == null && e.Result == 0)
            {
                // Saves the CheckPoints so that they can get sent back with the next request
                _checkPointsBytes = e.checkPointsBytes;
                _responseItems.Deserialize(e.responseItemBytes);
                ErrorMessage.Text = String.Empty;
                _isSendRequestItems = false;
            }
            else
            {
                if (e.Error != null)
                {
                    ErrorMessage.Text = e.Error.Message;
                }
                else
                {
                    // On LiveDataMuxResponseStatus.ItemsListMismatch the requestItems are sent again with the next request
                    if ((LiveDataMuxResponseStatus)e.Result == LiveDataMuxResponseStatus.ItemsListMismatch)
                    {
                        _isSendRequestItems = true;
                    }
                    // All other states just display the error description from the enum
                    else
                    {
                        ErrorMessage.Text = "GetLiveData returned LiveDataMuxResponseStatus " + (LiveDataMuxResponseStatus)e.Result;
                    }
                }
            }
        }
    }
}
