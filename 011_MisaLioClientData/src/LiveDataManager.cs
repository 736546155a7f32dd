/*
 * Keeps a set of data items in sync with a live data SOAP service by polling it on a
 * DispatcherTimer. Start creates the client, turns the current data items into a request list and
 * starts the timer. Each tick sends at most one GetLiveDataAsync call, and its completion handler
 * turns the reply into response items that ProcessResponseItems applies to the matching data
 * items. A local write on an item goes out through WriteAsync, and a successful write is followed
 * by a ReadAsync of that one item. The _dataItems monitor, the _responseItems lock, the _readBusy
 * flag and the stored checkpoint bytes are shared by the timer, the completion handlers and the
 * public methods, and Updated and ErrorOccurred are raised only through the dispatcher saved by
 * Start.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace MisaLio.Client.Data {
	/// <summary>
	/// Keeps track of a subscription to live data
	/// </summary>
	public class LiveDataManager : FrameworkElement {
		/// <summary>The request/response/checkpoint exchange provided by the web service</summary>
		private const string LiveDataSoapWebServiceConfig = @"liveDataWebService";
		/// <summary>Seconds to wait before canceling web service operations</summary>
		private const int WebServiceTimeout = 30;
		/// <summary>Error handler</summary>
		public delegate void LiveDataManagerErrorHandler(LiveDataManager sender, LiveDataManagerErrorEventArgs ea);
		/// <summary>Update handler</summary>
		public delegate void LiveDataManagerUpdatedHandler(LiveDataManager sender, LiveDataManagerUpdatedEventArgs ea);

		/// <summary>Backing store for the error event</summary>
		private LiveDataManagerErrorHandler _onErrorOccurred;
		/// <summary>Backing store for the update event</summary>
		private LiveDataManagerUpdatedHandler _onUpdated;
		/// <summary>The dipatcher to use for invoking events in the UI thread</summary>
		private System.Windows.Threading.Dispatcher _dispatcher;
		/// <summary>The next request we will forward to the server</summary>
		private MisaLio.Common.Dto.LiveData.LiveDataRequestItemList _requestItems;
		/// <summary>For preventing reentrancy in the response handler</summary>
		private bool _readBusy = false;
		/// <summary>Web service wrapper</summary>
		private MisaLio.Client.Data.LiveDataSoapWebService.ServiceSoapClient _liveDataSoapClient;
		/// <summary>Most recent response checkpoint</summary>
		private byte[] _checkPointBytes = null;
		/// <summary>Handler for events anounceing that one of our data items had its value changed locally</summary>
		private ValueWrittenEventHandler _valueWrittenEventHandler;
		/// <summary>Timer that determines the polling rate</summary>
		private System.Windows.Threading.DispatcherTimer _timer = new System.Windows.Threading.DispatcherTimer();
		/// <summary>Id for this client instance</summary>
		private Guid _sessionId = Guid.NewGuid();
		/// <summary>Holder for read response items</summary>
		private MisaLio.Common.Dto.LiveData.LiveDataResponseItemList _responseItems = new MisaLio.Common.Dto.LiveData.LiveDataResponseItemList();
		/// <summary>Id provided via the Id property</summary>
		private Guid _id = Guid.Empty;
		/// <summary>Our data items</summary>
		private DataItemCollection _dataItems;
		/// <summary>
		/// Raised when an error is encountered
		/// </summary>
		public event LiveDataManagerErrorHandler ErrorOccurred {
			// Subscribers are kept in a private delegate field so the whole delegate can be handed
			// to Dispatcher.BeginInvoke. Every raise site checks both that field and _dispatcher,
			// so no event can be raised before Start has saved a dispatcher.
			add { _onErrorOccurred += value; }
			remove { _onErrorOccurred -= value; }
		}

		/// <summary>
		/// Raised when data items are updated
		/// </summary>
		public event LiveDataManagerUpdatedHandler Updated {
			add { _onUpdated += value; }
			remove { _onUpdated -= value; }
		}

		/// <summary>
		/// If set then the class will poll for new values
		/// </summary>
		public Boolean ReadEnabled { get; set; }

		/// <summary>
		/// If set then the class will allow data items to write values
		/// </summary>
		public Boolean WriteEnabled { get; set; }

		/// <summary>
		/// Ms between polls, default 250
		/// </summary>
		public int LiveDataPollInterval { get; set; }

		/// <summary>
		/// Proposed lifespan for our subscription, default 60
		/// </summary>
		public int SubscriptionLifeSpan { get; set; }

		/// <summary>
		/// Creates a new LiveDataManager instance
		/// </summary>
		public LiveDataManager() {
			// LiveDataPollInterval is read only on the first tick after Start, while the timer
			// interval is still zero. Changing it later has no effect until Start runs again.
			ReadEnabled = true;
			WriteEnabled = true;
			LiveDataPollInterval = 250;
			SubscriptionLifeSpan = 60;
			// The same handler instance is given to the collection. DataItem_ValueWritten is where
			// local value changes become WriteAsync calls.
			_valueWrittenEventHandler = new ValueWrittenEventHandler(DataItem_ValueWritten);
			this._dataItems = new DataItemCollection(this._valueWrittenEventHandler);
		}

		/// <summary>
		/// Adds a data item to this manager
		/// </summary>
		public void AddDataItem(DataItem dataItem) {
			// Adding and clearing lock the collection itself, which is the same monitor used by
			// the timer, Start, Stop and ProcessFailedPartitions. The request list is built only
			// in Start, so an item added later is not requested until Start runs again.
			System.Threading.Monitor.Enter(_dataItems);
			try {
				_dataItems.Add(dataItem);
			} finally {
				System.Threading.Monitor.Exit(_dataItems);
			}
		}

		/// <summary>
		/// Removes all data items from this manager
		/// </summary>
		public void ClearDataItems() {
			// _requestItems is left as it is, so responses can still name removed items. Any
			// response whose id TryGetValue cannot find is skipped in ProcessResponseItems.
			System.Threading.Monitor.Enter(_dataItems);
			try {
				_dataItems.Clear();
			} finally {
				System.Threading.Monitor.Exit(_dataItems);
			}
		}

		/// <summary>
		/// Unique identifier for this instance
		/// </summary>
		public string Id {
			// The setter needs a string the Guid constructor can parse and throws on a null or
			// malformed value. Start refuses to run while the id is still Guid.Empty.
			get { return _id.ToString(); }
			set { _id = new System.Guid(value); }
		}

		/// <summary>
		/// Callback for the _liveDataSoapClient WriteCompleted event
		/// </summary>
		private void _liveDataSoapClient_WriteCompleted(object sender, MisaLio.Client.Data.LiveDataSoapWebService.WriteCompletedEventArgs e) {
			// UserState carries the DataItem that was passed to WriteAsync. A transport error, or
			// a non-empty ErrorDescription in the deserialized reply, only raises ErrorOccurred.
			// On success the item is read back with ReadAsync, so its value is refreshed from the
			// server.
			DataItem dataItem = e.UserState as DataItem;
			MisaLio.Common.Dto.LiveData.SyncWriteResponseItem w = new MisaLio.Common.Dto.LiveData.SyncWriteResponseItem();
			if (e.Error != null) {
				if (_onErrorOccurred != null && _dispatcher != null)
					this._dispatcher.BeginInvoke(this._onErrorOccurred, this, new LiveDataManagerErrorEventArgs(String.Format(@"Data item write operation failed. Data item: {0}. Error: {1}", dataItem != null ? dataItem.Id : "unknown", e.Error.Message)));
				return;
			}
			// e.Result is read only after Error has been checked, because generated completion
			// arguments throw when Result is read for a failed call.
			w.Deserialize(e.Result);
			if (!String.IsNullOrEmpty(w.ErrorDescription)) {
				if (_onErrorOccurred != null && _dispatcher != null)
					this._dispatcher.BeginInvoke(this._onErrorOccurred, this, new LiveDataManagerErrorEventArgs(String.Format(@"Data item write operation failed. Data item: {0}. Error: {1}", dataItem != null ? dataItem.Id : "unknown", w.ErrorDescription)));
			} else if (dataItem != null) {
				try {
					// The item is passed again as user state, so _liveDataSoapClient_ReadCompleted
					// can update that single item outside the polling cycle.
					_liveDataSoapClient.ReadAsync(dataItem.DataSource, dataItem.TemplateName, dataItem.Parameters, dataItem);
				} catch (Exception ex) {
					if (_onErrorOccurred != null && _dispatcher != null)
						this._dispatcher.BeginInvoke(this._onErrorOccurred, this, new LiveDataManagerErrorEventArgs("LiveData Web Service is not available. " + ex.Message));
				}
			}
		}

		/// <summary>
		/// Callback for the _liveDataSoapClient ReadCompleted event
		/// </summary>
		private void _liveDataSoapClient_ReadCompleted(object sender, MisaLio.Client.Data.LiveDataSoapWebService.ReadCompletedEventArgs e) {
			// Every failure path first resets the item to its type's default value, then stores a
			// description and a status, and then raises ErrorOccurred. A transport error or an
			// error reported by the server gives Invalid, a value that cannot be converted gives
			// InvalidValue, and a null value gives Invalid with "Empty value returned".
			DataItem dataItem = e.UserState as DataItem;
			MisaLio.Common.Dto.LiveData.SyncReadResponseItem w = new MisaLio.Common.Dto.LiveData.SyncReadResponseItem();
			if (e.Error != null) {
				SetItemDefaultValue(dataItem);
				dataItem.SetDataSourceErrorDescription(e.Error.Message);
				dataItem.SetStatusCode(MisaLio.Common.ItemStatusCode.Invalid);
				if (_onErrorOccurred != null && _dispatcher != null)
					this._dispatcher.BeginInvoke(this._onErrorOccurred, this, new LiveDataManagerErrorEventArgs(String.Format(@"Data item read operation failed. Data item: {0}. Error: {1}", dataItem != null ? dataItem.Id : "unknown", e.Error.Message)));
				return;
			}
			w.Deserialize(e.Result);
			if (!String.IsNullOrEmpty(w.ErrorDescription)) {
				SetItemDefaultValue(dataItem);
				dataItem.SetDataSourceErrorDescription(w.ErrorDescription);
				dataItem.SetStatusCode(MisaLio.Common.ItemStatusCode.Invalid);
				if (_onErrorOccurred != null && _dispatcher != null)
					this._dispatcher.BeginInvoke(this._onErrorOccurred, this, new LiveDataManagerErrorEventArgs(String.Format(@"Data item read operation failed. Data item: {0}. Error: {1}", dataItem != null ? dataItem.Id : "unknown", w.ErrorDescription)));
			} else if (w.Value != null) {
				try {
					// UpdateItemValue turns every conversion failure into an InvalidCastException,
					// which is caught here.
					UpdateItemValue(dataItem, w.Value);
				} catch (Exception ex) {
					SetItemDefaultValue(dataItem);
					dataItem.SetDataSourceErrorDescription(ex.Message);
					dataItem.SetStatusCode(MisaLio.Common.ItemStatusCode.InvalidValue);
					if (_onErrorOccurred != null && _dispatcher != null)
						this._dispatcher.BeginInvoke(this._onErrorOccurred, this, new LiveDataManagerErrorEventArgs(String.Format(@"Data item read operation succeeded, but item update failed. Data item: {0}. Error: {1}", dataItem != null ? dataItem.Id : "unknown", ex.Message)));
				}
			} else {
				SetItemDefaultValue(dataItem);
				dataItem.SetDataSourceErrorDescription("Empty value returned");
				dataItem.SetStatusCode(MisaLio.Common.ItemStatusCode.Invalid);
				if (_onErrorOccurred != null && _dispatcher != null)
					this._dispatcher.BeginInvoke(this._onErrorOccurred, this, new LiveDataManagerErrorEventArgs(String.Format(@"Data item read operation succeeeded, but empty value reurned. Data item: {0}.", dataItem != null ? dataItem.Id : "unknown")));
			}
		}

		/// <summary>
		/// Callback for the _liveDataSoapClient GetLiveDataCompleted event
		/// </summary>
		private void _liveDataSoapClient_GetLiveDataCompleted(object sender, MisaLio.Client.Data.LiveDataSoapWebService.GetLiveDataCompletedEventArgs e) {
			// Ends one poll. What is left in _checkPointBytes decides the next request: null makes
			// SendReadRequest send the full request list, and a non-null value continues the
			// existing server job.
			if (e != null) {
				if (e.Error != null) {
					if (_onErrorOccurred != null && _dispatcher != null) {
						string s = (e.Error != null) ? e.Error.Message : "No error description available";
						this._dispatcher.BeginInvoke(this._onErrorOccurred, this, new LiveDataManagerErrorEventArgs("LiveData Web Service is not available. " + s));
					}
					// A transport error discards the checkpoints, so the next poll starts a fresh
					// subscription with the full request list.
					_checkPointBytes = null;
				} else {
					// The lock is needed because ProcessFailedPartitions appends to this list and
					// ProcessResponseItems reads and clears it under the same lock.
					lock (_responseItems) {
						try {
							// Any exception thrown while the result is handled is reported as
							// "Cannot process live data" with the full exception text.
							// ProcessResponseItems still runs afterwards.
							_responseItems.Deserialize(e.responseItemBytes);
							// On Ok the returned checkpoints are used only to mark items of failed
							// partitions. The finally then clears them even if that marking
							// throws.
							if (e.Result == MisaLio.Common.Dto.LiveData.LiveDataWebServiceResultCode.Ok) {
								_checkPointBytes = e.checkPointsBytes;
								try {
									ProcessFailedPartitions();
								} finally {
									_checkPointBytes = null;	// forces a new subscription to be created
								}
							}
							else if (e.Result == MisaLio.Common.Dto.LiveData.LiveDataWebServiceResultCode.Processing) {
								// Processing means the job goes on, so its checkpoints are kept
								// for the next poll and subscribers are told about the new values.
								_checkPointBytes = e.checkPointsBytes;
								if (_onUpdated != null && _dispatcher != null) {
									// assemble an array of copies of each response item
									MisaLio.Common.Dto.LiveData.LiveDataResponseItem[] responses = new MisaLio.Common.Dto.LiveData.LiveDataResponseItem[_responseItems.Count];
									int i = 0;
									foreach (MisaLio.Common.Dto.LiveData.LiveDataResponseItem responseItem in _responseItems) {
										responses[i] = new MisaLio.Common.Dto.LiveData.LiveDataResponseItem(responseItem);
										i++;
									}
									this._dispatcher.BeginInvoke(this._onUpdated, this, new LiveDataManagerUpdatedEventArgs(responses));
								}
							} else {
								// For any other result code, the new checkpoints are installed
								// only long enough for ProcessFailedPartitions to read them. The
								// previous ones are then restored, so the next poll resumes from
								// the earlier state; if the previous value was null, it stays null
								// and the full request list is sent again.
								byte[] previousCheckPointBytes = _checkPointBytes;
								_checkPointBytes = e.checkPointsBytes;
								try {
									ProcessFailedPartitions();
								} finally {
									_checkPointBytes = previousCheckPointBytes;
								}
								if (_onErrorOccurred != null && _dispatcher != null) {
									LiveDataManagerErrorEventArgs ea;
									// Each known result code maps to a fixed message, and any code
									// not listed gets the generic one.
									if (e.Result == MisaLio.Common.Dto.LiveData.LiveDataWebServiceResultCode.LiveDataServerError)
										ea = new LiveDataManagerErrorEventArgs("LiveData Server not available. Please make sure that it is running and LiveData Web Service can access it.");
									else if (e.Result == MisaLio.Common.Dto.LiveData.LiveDataWebServiceResultCode.ConfigurationError)
										ea = new LiveDataManagerErrorEventArgs("LiveData Web Service is not configured properly.");
									else if (e.Result == MisaLio.Common.Dto.LiveData.LiveDataWebServiceResultCode.GetLiveDataJobError)
										ea = new LiveDataManagerErrorEventArgs("LiveData Web Service could not get data from LiveData Server. Check your web server event log for details.");
									else if (e.Result == MisaLio.Common.Dto.LiveData.LiveDataWebServiceResultCode.AuthorizationError)
										ea = new LiveDataManagerErrorEventArgs("Access to LiveData Web Service is denied.");
									else if (e.Result == MisaLio.Common.Dto.LiveData.LiveDataWebServiceResultCode.LicenseError)
										ea = new LiveDataManagerErrorEventArgs("LiveData Web Service has a license problem.");
									else
										ea = new LiveDataManagerErrorEventArgs("Unknown LiveData Web Service error.");

									this._dispatcher.BeginInvoke(this._onErrorOccurred, this, ea);
								}
							}
						} catch (Exception exception) {
							if (_onErrorOccurred != null && _dispatcher != null) {
								LiveDataManagerErrorEventArgs ea = new LiveDataManagerErrorEventArgs("Cannot process live data. " + exception.ToString());
								this._dispatcher.BeginInvoke(this._onErrorOccurred, this, ea);
							}
						}
					}
					// This call sits outside the lock block but takes the same lock itself. It
					// applies whatever was deserialized or added for failed partitions, even after
					// an exception above.
					ProcessResponseItems();
				}
			}
			// The busy flag is cleared on every path, including a null argument. Until this
			// handler runs, ticks send nothing.
			_readBusy = false;
		}

		/// <summary>
		/// Marks the data our for any partitions that failed
		/// </summary>
		void ProcessFailedPartitions() {
			// Callers must set _checkPointBytes before calling. A partition counts as failed when
			// its status is neither PartitionOk nor None and it lists data source names. Each data
			// item whose DataSource is in that partition gets an Invalid response with a null
			// value; for example, a failing partition P1 with source S marks every item on S as
			// "P1/S not available".
			MisaLio.Common.Dto.LiveData.LiveDataCheckPointList failedPartitions = new MisaLio.Common.Dto.LiveData.LiveDataCheckPointList();
			failedPartitions.Deserialize(_checkPointBytes);
			foreach (MisaLio.Common.Dto.LiveData.LiveDataCheckPoint partition in failedPartitions) {
				if (partition.PartitionResponseStatus != MisaLio.Common.Dto.LiveData.LiveDataResultCode.PartitionOk &&
				partition.PartitionResponseStatus != MisaLio.Common.Dto.LiveData.LiveDataResultCode.None &&
				partition.DataSourceNames != null) {
					// One timestamp is taken per partition, so all items marked together share it.
					DateTime now = DateTime.UtcNow;
					// The data-item monitor is taken here while the caller already holds the
					// _responseItems lock. No code in this class takes the two in the reverse
					// order.
					System.Threading.Monitor.Enter(_dataItems);
					try {
						foreach (DataItem dataItem in _dataItems.Values) {
							if (partition.DataSourceNames.ContainsKey(dataItem.DataSource)) {
								_responseItems.Add(new MisaLio.Common.Dto.LiveData.LiveDataResponseItem() {
									ItemStatus = MisaLio.Common.ItemStatusCode.Invalid,
									DataSourceErrorDescription = String.Format(@"{0}/{1} not available", partition.PartitionName, dataItem.DataSource),
									Id = new Guid(dataItem.Id),
									Timestamp = now,
									Value = null
								});
							}
						}
					} finally {
						System.Threading.Monitor.Exit(_dataItems);
					}
				}
			}
		}

		/// <summary>
		/// Handles the periodic update timer event
		/// </summary>
		void TimerCallbackHandler(object sender, EventArgs ea) {
			// Get rid of duplicate events if we're running behind
			TimeSpan currentInterval = _timer.Interval;
			// Start sets the interval to zero so the first tick fires at once. That tick switches
			// the interval to LiveDataPollInterval, so with the default of 250 every later tick
			// comes 250 ms apart.
			if (currentInterval.TotalMilliseconds == 0)
				_timer.Interval = TimeSpan.FromMilliseconds(LiveDataPollInterval);
			// Stopping sets the collection's IsBusy to false, and restarting sets it back to true.
			// Because the timer restarts after the send, the next tick is a full interval after
			// the request went out.
			System.Threading.Monitor.Enter(_dataItems);
			try {
				TimerStopInternal();
			} finally {
				System.Threading.Monitor.Exit(_dataItems);
			}
			// With ReadEnabled false the timer keeps ticking, but no request goes out.
			if (this.ReadEnabled) {
				SendReadRequest();
			}
			System.Threading.Monitor.Enter(_dataItems);
			try {
				TimerStartInternal();
			} finally {
				System.Threading.Monitor.Exit(_dataItems);
			}
		}

		/// <summary>
		/// Updates data items with data from the server
		/// </summary>
		void ProcessResponseItems() {
			// Applies all pending responses and then clears them. A data item can appear more than
			// once, for example from the server and again from ProcessFailedPartitions, so only
			// the last response for each item is kept.
			lock (_responseItems) {
				if (_responseItems.Count > 0) {
					Dictionary<DataItem, MisaLio.Common.Dto.LiveData.LiveDataResponseItem> d = new Dictionary<DataItem, MisaLio.Common.Dto.LiveData.LiveDataResponseItem>();
					foreach (MisaLio.Common.Dto.LiveData.LiveDataResponseItem responseItem in _responseItems) {
						DataItem dataItem;
						if (this._dataItems.TryGetValue(responseItem.Id, out dataItem)) {
							// Removing and then re-adding makes the later response replace the
							// earlier one for the same item.
							if (d.ContainsKey(dataItem))
								d.Remove(dataItem);
							d.Add(dataItem, responseItem);
						}
					}
					foreach (DataItem dataItem in d.Keys) {
						MisaLio.Common.Dto.LiveData.LiveDataResponseItem responseItem = d[dataItem];
						// The description is copied for error responses or for items that are not
						// Dirty, so a Dirty item given a non-error response keeps its current
						// description. The status is always taken from the response.
						if (responseItem.IsError == true || dataItem.Status != MisaLio.Common.ItemStatusCode.Dirty) {
							dataItem.SetDataSourceErrorDescription(responseItem.DataSourceErrorDescription);
						}
						dataItem.SetStatusCode(responseItem.ItemStatus);
						// Good responses set the value through UpdateItemValue. Any other response
						// resets the value to the type default of 0, an empty string or false.
						if (responseItem.IsGood) {
							try {
								UpdateItemValue(dataItem, responseItem.Value);
							} catch (Exception ex) {
								SetItemDefaultValue(dataItem);
								dataItem.SetDataSourceErrorDescription(ex.Message);
								dataItem.SetStatusCode(MisaLio.Common.ItemStatusCode.InvalidValue);
								if (_onErrorOccurred != null && _dispatcher != null)
									this._dispatcher.BeginInvoke(this._onErrorOccurred, this, new LiveDataManagerErrorEventArgs(String.Format(@"Data item update failed. Data item: {0}. Error: {1}", dataItem.Id, ex.Message)));
							}
						} else {
							SetItemDefaultValue(dataItem);
						}
					}
				}
				// The list is cleared under the lock whether or not any item matched, so each
				// batch of responses is applied only once.
				_responseItems.Clear();
			}
		}

		/// <summary>
		/// Sets a data item to the default value for its type
		/// </summary>
		void SetItemDefaultValue(DataItem dataItem) {
			// Null items are ignored. Matching uses the exact runtime type, so a type not listed
			// keeps its current value.
			if (dataItem == null) {
				return;
			}
			Type type = dataItem.GetType();
			if (type.Equals(typeof(IntDataItem))) {
				(dataItem as IntDataItem).SetValue(0);
			} else if (type.Equals(typeof(UIntDataItem))) {
				(dataItem as UIntDataItem).SetValue(0);
			} else if (type.Equals(typeof(UIntDataItem))) {
				(dataItem as UIntDataItem).SetValue(0);
			} else if (type.Equals(typeof(Int64DataItem))) {
				(dataItem as Int64DataItem).SetValue(0);
			} else if (type.Equals(typeof(UInt64DataItem))) {
				(dataItem as UInt64DataItem).SetValue(0);
			} else if (type.Equals(typeof(DoubleDataItem))) {
				(dataItem as DoubleDataItem).SetValue(0);
			} else if (type.Equals(typeof(StringDataItem))) {
				(dataItem as StringDataItem).SetValue(String.Empty);
			} else if (type.Equals(typeof(BoolDataItem))) {
				(dataItem as BoolDataItem).SetValue(false);
			} else {
				// skip anything unknown
			}
		}

		/// <summary>
		/// Updates a data item with a value received from the server, applying its scale factor
		/// </summary>
		void UpdateItemValue(DataItem dataItem, MisaLio.Common.TypedValue value) {
			// An item counts as scaled when it is one of the five numeric types and its
			// ScaleFactor is not 1.0. Scaled values are multiplied and then converted with
			// Convert, which rounds half to even and throws OverflowException when out of range.
			// For example, a raw int 7 with ScaleFactor 0.5f gives 3.5, which becomes 4. String
			// and bool items always take the unscaled path.
			if (dataItem == null) {
				return;
			}
			if (value != null) {
				try {
					if ((dataItem is IntDataItem && (dataItem as IntDataItem).ScaleFactor != 1.0f ||
					(dataItem is UIntDataItem && (dataItem as UIntDataItem).ScaleFactor != 1.0f ||
					(dataItem is Int64DataItem && (dataItem as Int64DataItem).ScaleFactor != 1.0f ||
					(dataItem is UInt64DataItem && (dataItem as UInt64DataItem).ScaleFactor != 1.0f ||
					(dataItem is DoubleDataItem && (dataItem as DoubleDataItem).ScaleFactor != 1.0f)
					))))) {
						// If data item is scaled...
						if (dataItem.GetType().Equals(typeof(IntDataItem))) {
							(dataItem as IntDataItem).SetValue(Convert.ToInt32(value.ToInt() * (dataItem as IntDataItem).ScaleFactor));
						} else if (dataItem.GetType().Equals(typeof(UIntDataItem))) {
							(dataItem as UIntDataItem).SetValue(Convert.ToUInt32(value.ToUInt() * (dataItem as UIntDataItem).ScaleFactor));
						} else if (dataItem.GetType().Equals(typeof(Int64DataItem))) {
							(dataItem as Int64DataItem).SetValue(Convert.ToInt64(value.ToInt64() * (dataItem as Int64DataItem).ScaleFactor));
						} else if (dataItem.GetType().Equals(typeof(UInt64DataItem))) {
							(dataItem as UInt64DataItem).SetValue(Convert.ToUInt64(value.ToUInt64() * (dataItem as UInt64DataItem).ScaleFactor));
						} else if (dataItem.GetType().Equals(typeof(DoubleDataItem))) {
							(dataItem as DoubleDataItem).SetValue(value.ToDouble() * (dataItem as DoubleDataItem).ScaleFactor);
						} else {
							// This branch is reached only by a type that passes the scaled test
							// but matches none of the exact type checks.
							throw new System.InvalidCastException(String.Format("Internal error converting {0} to {1}.",
								value.TypeCode.ToString(), dataItem.GetType().ToString()));
						}
					} else {
						// If data item is NOT scaled...
						if (dataItem.GetType().Equals(typeof(IntDataItem))) {
							(dataItem as IntDataItem).SetValue(value.ToInt());
						} else if (dataItem.GetType().Equals(typeof(UIntDataItem))) {
							(dataItem as UIntDataItem).SetValue(value.ToUInt());
						} else if (dataItem.GetType().Equals(typeof(Int64DataItem))) {
							(dataItem as Int64DataItem).SetValue(value.ToInt64());
						} else if (dataItem.GetType().Equals(typeof(UInt64DataItem))) {
							(dataItem as UInt64DataItem).SetValue(value.ToUInt64());
						} else if (dataItem.GetType().Equals(typeof(DoubleDataItem))) {
							(dataItem as DoubleDataItem).SetValue(value.ToDouble());
						} else if (dataItem.GetType().Equals(typeof(StringDataItem))) {
							(dataItem as StringDataItem).SetValue(value.ToString());
						} else if (dataItem.GetType().Equals(typeof(BoolDataItem))) {
							(dataItem as BoolDataItem).SetValue(value.ToBool());
						} else {
							throw new System.InvalidCastException(String.Format("Internal error converting {0} to {1}.",
								value.TypeCode.ToString(), dataItem.GetType().ToString()));
						}
					}
				} catch (OverflowException ex) {
					// Overflow gets a range message. Any other failure, including the
					// internal-error throws above, gets a message naming the data source, template
					// and parameters. Callers catch the result and mark the item InvalidValue.
					throw new System.InvalidCastException(String.Format("Received value of type {0} is out of range for {1}, data item {2}",
						value.TypeCode.ToString(), dataItem.GetType().ToString(), dataItem.Id), ex);
				} catch (Exception ex) {
					throw new System.InvalidCastException(String.Format("Cannot convert receved value of type {0} to {1}, data item {2} (dataSource={3}, template={4}, parameters={5}",
						value.TypeCode.ToString(), dataItem.GetType().ToString(), dataItem.Id, dataItem.DataSource, dataItem.TemplateName, dataItem.Parameters), ex);
				}
			}
		}

		/// <summary>
		/// Prepares and sends a polling request to the web service
		/// </summary>
		void SendReadRequest() {
			// At most one GetLiveData call is in flight. The flag is set only after the async call
			// has started and is cleared by the completion handler. If starting the call throws,
			// the flag stays false and the next tick tries again.
			if (_readBusy == false) {
				try {
					// Start must already have created the client and built _requestItems. A new
					// job sends the serialized list with null checkpoints, while a continuation
					// sends no items and only the stored checkpoints.
					if (_checkPointBytes == null)
						// a new set of checkpoints = a new LiveDataJob on the server
						_liveDataSoapClient.GetLiveDataAsync(_id, _sessionId, SubscriptionLifeSpan,
							_requestItems.Serialize(),
							false, _checkPointBytes);
					else
						// an existing set of checkpoints = continuation of an existing LiveDataJob
						_liveDataSoapClient.GetLiveDataAsync(_id, _sessionId, SubscriptionLifeSpan,
							null,
							false, _checkPointBytes);
					_readBusy = true;
				} catch (Exception exception) {
					if (_onErrorOccurred != null && _dispatcher != null)
						this._dispatcher.BeginInvoke(this._onErrorOccurred, this, new LiveDataManagerErrorEventArgs("Error calling GetLiveDataAsync. " + exception.Message));
				}
			}
		}

		/// <summary>
		/// Starts the communication process
		/// </summary>
		public void Start(System.Windows.Threading.Dispatcher dispatcher) {
			// Without an address, the client uses only the endpoint from the named configuration.
			Start(dispatcher, null);
		}
		/// <summary>
		/// Saves the dispatcher used for every event, requires a non-empty Id, creates the client,
		/// wires its completion events, snapshots the current items into the request list and
		/// starts the timer.
		/// </summary>
		public void Start(System.Windows.Threading.Dispatcher dispatcher, string remoteAddress) {
			_dispatcher = dispatcher;		// save this for later
			// A missing Id throws to the caller instead of raising ErrorOccurred.
			if (_id.Equals(Guid.Empty))
				throw new ArgumentException("Please specify DataManager Id");
			try {
				// Initialize SLWS connection
				if (remoteAddress != null)
					_liveDataSoapClient = new MisaLio.Client.Data.LiveDataSoapWebService.ServiceSoapClient(LiveDataSoapWebServiceConfig, remoteAddress);
				else
					_liveDataSoapClient = new MisaLio.Client.Data.LiveDataSoapWebService.ServiceSoapClient(LiveDataSoapWebServiceConfig);
				// new TimeSpan(0, 0, 30) gives every service call a 30-second operation timeout.
				_liveDataSoapClient.InnerChannel.OperationTimeout = new System.TimeSpan(0, 0, WebServiceTimeout);
				_readBusy = false;
			} catch (Exception exception) {
				if (_onErrorOccurred != null && _dispatcher != null)
					this._dispatcher.BeginInvoke(this._onErrorOccurred, this, new LiveDataManagerErrorEventArgs(exception.Message));
				// If the client cannot be created, the error is reported and no handlers, request
				// list or timer are set up.
				return;
			}
			// Stop detaches these handlers using new delegate instances. That works because
			// delegate removal compares the target and the method.
			_liveDataSoapClient.WriteCompleted += new EventHandler<MisaLio.Client.Data.LiveDataSoapWebService.WriteCompletedEventArgs>(_liveDataSoapClient_WriteCompleted);
			_liveDataSoapClient.ReadCompleted += new EventHandler<MisaLio.Client.Data.LiveDataSoapWebService.ReadCompletedEventArgs>(_liveDataSoapClient_ReadCompleted);
			_liveDataSoapClient.GetLiveDataCompleted += new EventHandler<MisaLio.Client.Data.LiveDataSoapWebService.GetLiveDataCompletedEventArgs>(_liveDataSoapClient_GetLiveDataCompleted);

			// Store list of data items that web service will read in a server-friendly format
			_requestItems = new MisaLio.Common.Dto.LiveData.LiveDataRequestItemList();
			// Each item's Parameters string is parsed into a pair list for the request. Each item
			// then shows Unknown with "Initializing..." until its first response arrives.
			System.Threading.Monitor.Enter(_dataItems);
			try {
				foreach (DataItem dataItem in _dataItems.Values) {
					Common.SerializablePairList p = new MisaLio.Common.SerializablePairList();
					p.Deserialize(dataItem.Parameters);
					_requestItems.Add(new MisaLio.Common.Dto.LiveData.LiveDataRequestItem() {
						DataSourceName = dataItem.DataSource,
						Id = new Guid(dataItem.Id),
						TemplateName = dataItem.TemplateName,
						TemplateParameters = p
					});
					dataItem.SetDataSourceErrorDescription("Initializing...");
					dataItem.SetStatusCode(MisaLio.Common.ItemStatusCode.Unknown);
				}

				// Each Start call adds one more Tick subscription and each Stop removes one.
				// Neither Start nor Stop resets _checkPointBytes, so after a restart a stored
				// checkpoint makes the first poll continue the earlier job.
				TimerStopInternal();
				_timer.Interval = new System.TimeSpan(0, 0, 0);
				_timer.Tick += new EventHandler(TimerCallbackHandler);
				_timer.Start();
			} finally {
				System.Threading.Monitor.Exit(_dataItems);
			}
		}

		/// <summary>
		/// Callers hold the _dataItems monitor. The collection's IsBusy is true while the timer
		/// runs.
		/// </summary>
		void TimerStartInternal() {
			_dataItems.IsBusy = true;
			if (!_timer.IsEnabled)
				_timer.Start();
		}

		/// <summary>
		/// Callers hold the _dataItems monitor. The collection's IsBusy is false while the timer is
		/// stopped.
		/// </summary>
		void TimerStopInternal() {
			if (_timer.IsEnabled)
				_timer.Stop();
			_dataItems.IsBusy = false;
		}

		/// <summary>
		/// Stops the communication process
		/// </summary>
		public void Stop() {
			// The completion handlers are detached before the client is closed, so completions of
			// calls still in flight do not reach this manager.
			if (_liveDataSoapClient != null) {
				_liveDataSoapClient.WriteCompleted -= new EventHandler<MisaLio.Client.Data.LiveDataSoapWebService.WriteCompletedEventArgs>(_liveDataSoapClient_WriteCompleted);
				_liveDataSoapClient.ReadCompleted -= new EventHandler<MisaLio.Client.Data.LiveDataSoapWebService.ReadCompletedEventArgs>(_liveDataSoapClient_ReadCompleted);
				_liveDataSoapClient.GetLiveDataCompleted -= new EventHandler<MisaLio.Client.Data.LiveDataSoapWebService.GetLiveDataCompletedEventArgs>(_liveDataSoapClient_GetLiveDataCompleted);
				_liveDataSoapClient.CloseAsync();
			}
			// The timer is stopped and its Tick handler removed under the same monitor that the
			// tick handler uses.
			System.Threading.Monitor.Enter(_dataItems);
			try {
				TimerStopInternal();
				_timer.Tick -= new EventHandler(TimerCallbackHandler);
			} finally {
				System.Threading.Monitor.Exit(_dataItems);
			}
		}

		/// <summary>
		/// Called when this FrameworkElement instance has been loaded into the UI
		/// </summary>
		private void DataManager_Loaded(object sender, RoutedEventArgs e) {
		}

		/// <summary>
		/// Callback for when a data item had its value locally changed in code
		/// </summary>
		private void DataItem_ValueWritten(DataItem sender, ValueWrittenEventArgs ea) {
			// The item's monitor is held while IsDirty is tested and cleared, so one written value
			// leads to at most one WriteAsync. With WriteEnabled false the flag is still cleared
			// but nothing is sent.
			System.Threading.Monitor.Enter(sender);
			try {
				if (sender.IsDirty == true) {
					sender.IsDirty = false;
					if (this.WriteEnabled == true) {
						DataItem dataItem = sender;
						try {
							object value;
							// Scaled numeric values are divided by ScaleFactor, the inverse of
							// UpdateItemValue; for example, a shown value of 4 with ScaleFactor
							// 0.5f is sent as 8.
							if (dataItem is IntDataItem && (dataItem as IntDataItem).ScaleFactor != 1.0f) {
								value = (int)dataItem.GetValueAsObject() / (dataItem as IntDataItem).ScaleFactor;
							}
							else if (dataItem is UIntDataItem && (dataItem as UIntDataItem).ScaleFactor != 1.0f) {
								value = (uint)dataItem.GetValueAsObject() / (dataItem as UIntDataItem).ScaleFactor;
							}
							else if (dataItem is Int64DataItem && (dataItem as Int64DataItem).ScaleFactor != 1.0f) {
								value = (long)dataItem.GetValueAsObject() / (dataItem as Int64DataItem).ScaleFactor;
							}
							else if (dataItem is UInt64DataItem && (dataItem as UInt64DataItem).ScaleFactor != 1.0f) {
								value = (ulong)dataItem.GetValueAsObject() / (dataItem as UInt64DataItem).ScaleFactor;
							}
							else if (dataItem is DoubleDataItem && (dataItem as DoubleDataItem).ScaleFactor != 1.0f) {
								value = (double)dataItem.GetValueAsObject() / (dataItem as DoubleDataItem).ScaleFactor;
							} else {
								value = dataItem.GetValueAsObject();
							}
							// The item is passed as user state so WriteCompleted can name it in
							// errors and read it back after a successful write.
							this._liveDataSoapClient.WriteAsync(dataItem.DataSource, dataItem.TemplateName, dataItem.Parameters,
								value, dataItem);
						} catch (Exception exception) {
							// Exceptions from the value casts or from starting WriteAsync are
							// raised through the dispatcher only once Start has saved one.
							if (this._onErrorOccurred != null && _dispatcher != null)
								this._dispatcher.BeginInvoke(this._onErrorOccurred, this, new LiveDataManagerErrorEventArgs("Error calling WriteAsync. " + exception.Message));
						}
					}
				}
			} finally {
				System.Threading.Monitor.Exit(sender);
			}
		}
	}
}
