using System;
using System.ComponentModel;
using System.Threading;

namespace MisaLio.Client.Data.HistoryReaderSoapWebService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ServiceSoapClient : System.ServiceModel.ClientBase<ServiceSoap>, ServiceSoap
    {
        #region fields

        private BeginOperationDelegate onBeginGetUpdatesDelegate;
        private EndOperationDelegate onEndGetUpdatesDelegate;
        private SendOrPostCallback onGetUpdatesCompletedDelegate;

        private BeginOperationDelegate onBeginGetDataDelegate;
        private EndOperationDelegate onEndGetDataDelegate;
        private SendOrPostCallback onGetDataCompletedDelegate;

        private BeginOperationDelegate onBeginGetDataPointTopologyDelegate;
        private EndOperationDelegate onEndGetDataPointTopologyDelegate;
        private SendOrPostCallback onGetDataPointTopologyCompletedDelegate;

        private BeginOperationDelegate onBeginOpenDelegate;
        private EndOperationDelegate onEndOpenDelegate;
        private SendOrPostCallback onOpenCompletedDelegate;

        private BeginOperationDelegate onBeginCloseDelegate;
        private EndOperationDelegate onEndCloseDelegate;
        private SendOrPostCallback onCloseCompletedDelegate;

        #endregion fields

        public ServiceSoapClient()
        {
        }

        public ServiceSoapClient(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        public ServiceSoapClient(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public ServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public ServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        public System.Net.CookieContainer CookieContainer
        {
            get
            {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null))
                {
                    return httpCookieContainerManager.CookieContainer;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null))
                {
                    httpCookieContainerManager.CookieContainer = value;
                }
                else
                {
                    throw new InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains an HttpCookieContainerBindingElement.");
                }
            }
        }

        public event EventHandler<GetUpdatesCompletedEventArgs> GetUpdatesCompleted;

        public event EventHandler<GetDataCompletedEventArgs> GetDataCompleted;

        public event EventHandler<GetDataPointTopologyCompletedEventArgs> GetDataPointTopologyCompleted;

        public event EventHandler<AsyncCompletedEventArgs> OpenCompleted;

        public event EventHandler<AsyncCompletedEventArgs> CloseCompleted;

        #region GetUpdates

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        IAsyncResult ServiceSoap.BeginGetUpdates(GetUpdatesRequest request, AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetUpdates(request, callback, asyncState);
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        private IAsyncResult BeginGetUpdates(string dataPointIdsString, DateTime fromUtc, DateTime toUtc, int samplingRate, AsyncCallback callback, object asyncState)
        {
            GetUpdatesRequest inValue = new GetUpdatesRequest();
            inValue.Body = new GetUpdatesRequestBody();
            inValue.Body.dataPointIdsString = dataPointIdsString;
            inValue.Body.fromUtc = fromUtc;
            inValue.Body.toUtc = toUtc;
            inValue.Body.samplingRate = samplingRate;
            return ((ServiceSoap)(this)).BeginGetUpdates(inValue, callback, asyncState);
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        GetUpdatesResponse ServiceSoap.EndGetUpdates(IAsyncResult result)
        {
            return base.Channel.EndGetUpdates(result);
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        private int EndGetUpdates(IAsyncResult result, out byte[] responseObservationBytes)
        {
            GetUpdatesResponse retVal = ((ServiceSoap)(this)).EndGetUpdates(result);
            responseObservationBytes = retVal.Body.responseObservationBytes;
            return retVal.Body.GetUpdatesResult;
        }

        private IAsyncResult OnBeginGetUpdates(object[] inValues, AsyncCallback callback, object asyncState)
        {
            string dataPointIdsString = ((string)(inValues[0]));
            DateTime fromUtc = ((DateTime)(inValues[1]));
            DateTime toUtc = ((DateTime)(inValues[2]));
            int samplingRate = ((int)(inValues[3]));
            return this.BeginGetUpdates(dataPointIdsString, fromUtc, toUtc, samplingRate, callback, asyncState);
        }

        private object[] OnEndGetUpdates(IAsyncResult result)
        {
            byte[] responseObservationBytes = this.GetDefaultValueForInitialization<byte[]>();
            int retVal = this.EndGetUpdates(result, out responseObservationBytes);
            return new object[] {
                responseObservationBytes,
                retVal};
        }

        private void OnGetUpdatesCompleted(object state)
        {
            if ((this.GetUpdatesCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetUpdatesCompleted(this, new GetUpdatesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void GetUpdatesAsync(string dataPointIdsString, DateTime fromUtc, DateTime toUtc, int samplingRate)
        {
            this.GetUpdatesAsync(dataPointIdsString, fromUtc, toUtc, samplingRate, null);
        }

        public void GetUpdatesAsync(string dataPointIdsString, DateTime fromUtc, DateTime toUtc, int samplingRate, object userState)
        {
            if ((this.onBeginGetUpdatesDelegate == null))
            {
                this.onBeginGetUpdatesDelegate = new BeginOperationDelegate(this.OnBeginGetUpdates);
            }
            if ((this.onEndGetUpdatesDelegate == null))
            {
                this.onEndGetUpdatesDelegate = new EndOperationDelegate(this.OnEndGetUpdates);
            }
            if ((this.onGetUpdatesCompletedDelegate == null))
            {
                this.onGetUpdatesCompletedDelegate = new SendOrPostCallback(this.OnGetUpdatesCompleted);
            }
            base.InvokeAsync(this.onBeginGetUpdatesDelegate, new object[] {
                        dataPointIdsString,
                        fromUtc,
                        toUtc,
                        samplingRate}, this.onEndGetUpdatesDelegate, this.onGetUpdatesCompletedDelegate, userState);
        }

        #endregion GetUpdates

        #region GetData

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        IAsyncResult ServiceSoap.BeginGetData(GetDataRequest request, AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetData(request, callback, asyncState);
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        private IAsyncResult BeginGetData(string dataPointIdsString, DateTime fromUtc, DateTime toUtc, short maxPoints, AsyncCallback callback, object asyncState)
        {
            GetDataRequest inValue = new GetDataRequest();
            inValue.Body = new GetDataRequestBody();
            inValue.Body.dataPointIdsString = dataPointIdsString;
            inValue.Body.fromUtc = fromUtc;
            inValue.Body.toUtc = toUtc;
            inValue.Body.maxPoints = maxPoints;
            return ((ServiceSoap)(this)).BeginGetData(inValue, callback, asyncState);
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        GetDataResponse ServiceSoap.EndGetData(IAsyncResult result)
        {
            return base.Channel.EndGetData(result);
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        private int EndGetData(IAsyncResult result, out byte[] responseObservationBytes)
        {
            GetDataResponse retVal = ((ServiceSoap)(this)).EndGetData(result);
            responseObservationBytes = retVal.Body.responseObservationBytes;
            return retVal.Body.GetDataResult;
        }

        private IAsyncResult OnBeginGetData(object[] inValues, AsyncCallback callback, object asyncState)
        {
            string dataPointIdsString = ((string)(inValues[0]));
            DateTime fromUtc = ((DateTime)(inValues[1]));
            DateTime toUtc = ((DateTime)(inValues[2]));
            short maxPoints = ((short)(inValues[3]));
            return this.BeginGetData(dataPointIdsString, fromUtc, toUtc, maxPoints, callback, asyncState);
        }

        private object[] OnEndGetData(IAsyncResult result)
        {
            byte[] responseObservationBytes = this.GetDefaultValueForInitialization<byte[]>();
            int retVal = this.EndGetData(result, out responseObservationBytes);
            return new object[] {
                responseObservationBytes,
                retVal};
        }

        private void OnGetDataCompleted(object state)
        {
            if ((this.GetDataCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetDataCompleted(this, new GetDataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void GetDataAsync(string dataPointIdsString, DateTime fromUtc, DateTime toUtc, short maxPoints)
        {
            this.GetDataAsync(dataPointIdsString, fromUtc, toUtc, maxPoints, null);
        }

        public void GetDataAsync(string dataPointIdsString, DateTime fromUtc, DateTime toUtc, short maxPoints, object userState)
        {
            if ((this.onBeginGetDataDelegate == null))
            {
                this.onBeginGetDataDelegate = new BeginOperationDelegate(this.OnBeginGetData);
            }
            if ((this.onEndGetDataDelegate == null))
            {
                this.onEndGetDataDelegate = new EndOperationDelegate(this.OnEndGetData);
            }
            if ((this.onGetDataCompletedDelegate == null))
            {
                this.onGetDataCompletedDelegate = new SendOrPostCallback(this.OnGetDataCompleted);
            }
            base.InvokeAsync(this.onBeginGetDataDelegate, new object[] {
                        dataPointIdsString,
                        fromUtc,
                        toUtc,
                        maxPoints}, this.onEndGetDataDelegate, this.onGetDataCompletedDelegate, userState);
        }

        #endregion GetData

        #region GetDataPointTopology

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        IAsyncResult ServiceSoap.BeginGetDataPointTopology(GetDataPointTopologyRequest request, AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetDataPointTopology(request, callback, asyncState);
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        private IAsyncResult BeginGetDataPointTopology(AsyncCallback callback, object asyncState)
        {
            GetDataPointTopologyRequest inValue = new GetDataPointTopologyRequest();
            inValue.Body = new GetDataPointTopologyRequestBody();
            return ((ServiceSoap)(this)).BeginGetDataPointTopology(inValue, callback, asyncState);
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        GetDataPointTopologyResponse ServiceSoap.EndGetDataPointTopology(IAsyncResult result)
        {
            return base.Channel.EndGetDataPointTopology(result);
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        private int EndGetDataPointTopology(IAsyncResult result, out byte[] definitionBytes)
        {
            GetDataPointTopologyResponse retVal = ((ServiceSoap)(this)).EndGetDataPointTopology(result);
            definitionBytes = retVal.Body.definitionBytes;
            return retVal.Body.GetDataPointTopologyResult;
        }

        private IAsyncResult OnBeginGetDataPointTopology(object[] inValues, AsyncCallback callback, object asyncState)
        {
            return this.BeginGetDataPointTopology(callback, asyncState);
        }

        private object[] OnEndGetDataPointTopology(IAsyncResult result)
        {
            byte[] definitionBytes = this.GetDefaultValueForInitialization<byte[]>();
            int retVal = this.EndGetDataPointTopology(result, out definitionBytes);
            return new object[] {
                definitionBytes,
                retVal};
        }

        private void OnGetDataPointTopologyCompleted(object state)
        {
            if ((this.GetDataPointTopologyCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetDataPointTopologyCompleted(this, new GetDataPointTopologyCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void GetDataPointTopologyAsync()
        {
            this.GetDataPointTopologyAsync(null);
        }

        public void GetDataPointTopologyAsync(object userState)
        {
            if ((this.onBeginGetDataPointTopologyDelegate == null))
            {
                this.onBeginGetDataPointTopologyDelegate = new BeginOperationDelegate(this.OnBeginGetDataPointTopology);
            }
            if ((this.onEndGetDataPointTopologyDelegate == null))
            {
                this.onEndGetDataPointTopologyDelegate = new EndOperationDelegate(this.OnEndGetDataPointTopology);
            }
            if ((this.onGetDataPointTopologyCompletedDelegate == null))
            {
                this.onGetDataPointTopologyCompletedDelegate = new SendOrPostCallback(this.OnGetDataPointTopologyCompleted);
            }
            base.InvokeAsync(this.onBeginGetDataPointTopologyDelegate, null, this.onEndGetDataPointTopologyDelegate, this.onGetDataPointTopologyCompletedDelegate, userState);
        }

        #endregion GetDataPointTopology

        #region Open / Close

        private IAsyncResult OnBeginOpen(object[] inValues, AsyncCallback callback, object asyncState)
        {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(callback, asyncState);
        }

        private object[] OnEndOpen(IAsyncResult result)
        {
            ((System.ServiceModel.ICommunicationObject)(this)).EndOpen(result);
            return null;
        }

        private void OnOpenCompleted(object state)
        {
            if ((this.OpenCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.OpenCompleted(this, new AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }

        public void OpenAsync()
        {
            this.OpenAsync(null);
        }

        public void OpenAsync(object userState)
        {
            if ((this.onBeginOpenDelegate == null))
            {
                this.onBeginOpenDelegate = new BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null))
            {
                this.onEndOpenDelegate = new EndOperationDelegate(this.OnEndOpen);
            }
            if ((this.onOpenCompletedDelegate == null))
            {
                this.onOpenCompletedDelegate = new SendOrPostCallback(this.OnOpenCompleted);
            }
            base.InvokeAsync(this.onBeginOpenDelegate, null, this.onEndOpenDelegate, this.onOpenCompletedDelegate, userState);
        }

        private IAsyncResult OnBeginClose(object[] inValues, AsyncCallback callback, object asyncState)
        {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginClose(callback, asyncState);
        }

        private object[] OnEndClose(IAsyncResult result)
        {
            ((System.ServiceModel.ICommunicationObject)(this)).EndClose(result);
            return null;
        }

        private void OnCloseCompleted(object state)
        {
            if ((this.CloseCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.CloseCompleted(this, new AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }

        public void CloseAsync()
        {
            this.CloseAsync(null);
        }

        public void CloseAsync(object userState)
        {
            if ((this.onBeginCloseDelegate == null))
            {
                this.onBeginCloseDelegate = new BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null))
            {
                this.onEndCloseDelegate = new EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null))
            {
                this.onCloseCompletedDelegate = new SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }

        #endregion Open / Close

        protected override ServiceSoap CreateChannel()
        {
            return new ServiceSoapClientChannel(this);
        }

        private class ServiceSoapClientChannel : ChannelBase<ServiceSoap>, ServiceSoap
        {
            public ServiceSoapClientChannel(System.ServiceModel.ClientBase<ServiceSoap> client) :
                base(client)
            {
            }

            public IAsyncResult BeginGetUpdates(GetUpdatesRequest request, AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                IAsyncResult _result = base.BeginInvoke("GetUpdates", _args, callback, asyncState);
                return _result;
            }

            public GetUpdatesResponse EndGetUpdates(IAsyncResult result)
            {
                object[] _args = new object[0];
                GetUpdatesResponse _result = ((GetUpdatesResponse)(base.EndInvoke("GetUpdates", _args, result)));
                return _result;
            }

            public IAsyncResult BeginGetData(GetDataRequest request, AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                IAsyncResult _result = base.BeginInvoke("GetData", _args, callback, asyncState);
                return _result;
            }

            public GetDataResponse EndGetData(IAsyncResult result)
            {
                object[] _args = new object[0];
                GetDataResponse _result = ((GetDataResponse)(base.EndInvoke("GetData", _args, result)));
                return _result;
            }

            public IAsyncResult BeginGetDataPointTopology(GetDataPointTopologyRequest request, AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                IAsyncResult _result = base.BeginInvoke("GetDataPointTopology", _args, callback, asyncState);
                return _result;
            }

            public GetDataPointTopologyResponse EndGetDataPointTopology(IAsyncResult result)
            {
                object[] _args = new object[0];
                GetDataPointTopologyResponse _result = ((GetDataPointTopologyResponse)(base.EndInvoke("GetDataPointTopology", _args, result)));
                return _result;
            }
        }
    }
}
