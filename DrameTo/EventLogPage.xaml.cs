/*
 * Shows a sensor's event log read over Bluetooth and lets the user delete it. The read button asks
 * only for the number of entries. Replies come back through UpdateLogsDevice, which Init
 * subscribes, and they drive a paged read: each batch is labelled and appended to logList, and the
 * next batch is requested from where it ended until fullCount is reached. A loading overlay covers
 * each request and any loss of connection, and it is hidden on completion or error. Tapping an
 * entry opens one detail popup at a time, and Dispose removes the event subscriptions.
 */
using XamarinLibraryTkls;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using System.Runtime.CompilerServices;
using DrameTo.PopupPages;
using XamarinLibraryTkls.ClassesSender;
using XamarinLibrary;
using XamarinLibraryTkls.Events;
using XamarinLibraryTkls.Devices;

namespace DrameTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventLogPage : BaseContentPage
    {
        /// <summary>
        /// Total entry count from the last count reply; the paged read stops once the next start
        /// offset is no longer below it.
        /// </summary>
        private uint fullCount;

        /// <summary>
        /// The detail popup currently shown, or null; while set, further taps open nothing.
        /// </summary>
        private DetailLogInfoPage _detailLogInfoPage;

        /// <summary>
        /// Bound to listView through BindingContext = this; entries are appended batch by batch, so
        /// the list fills as replies arrive.
        /// </summary>
        public ObservableCollection<LogsDeviceItem> logList { get; set; }

        public EventLogPage()
        {
            InitializeComponent();

            // Requests only the entry count; the entries themselves are fetched from
            // UpdateLogsDevice once the count reply arrives, and that reply also decides when the
            // overlay is hidden.
            buttonReadLog.callback = () =>
            {
                BluetoothService.ReadCountLogsDevice(_deviceBle);
                vwLoading.SetActivityIndicator(Resource.AGResources.StringUpdate);
                vwLoading.IsVisible = true;
            };

            buttonClearLog.callback = () =>
            {
                // The delete request is sent only after the user confirms, and it carries the
                // password and serial number. The overlay stays up until a reply with a non-read
                // mode arrives.
                ManagerUserDialogs.GetConfirmConfig(Resource.AGResources.StringAreYouSure, Resource.AGResources.StringYes, Resource.AGResources.StringNo, (IsClear) => {
                    if (IsClear)
                    {
                        BluetoothService.ClearLogsDevice(_deviceBle, _individualSensorSettings.password, (uint)_deviceBle.SerialNumberLLS);
                        vwLoading.SetActivityIndicator(Resource.AGResources.StringUpdate);
                        vwLoading.IsVisible = true;
                    }
                });
            };

            logList = new ObservableCollection<LogsDeviceItem>();
            listView.BindingContext = this;

            buttonReadLog.TextButton = Resource.AGResources.StringReadLogFromSensor.ToUpper();
            buttonClearLog.TextButton = Resource.AGResources.StringDeleteLogFromSensor.ToUpper();
        }

        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again.
            listView.SelectedItem = null;

            LogsDeviceItem item = e.Item as LogsDeviceItem;

			if (_detailLogInfoPage == null && item != null)
			{
				try
				{
					_detailLogInfoPage = new DetailLogInfoPage(logList, item, _deviceBle);

					// Releasing the guard when the popup closes allows the next tap to open a new
					// one.
					_detailLogInfoPage.ClosePopup += (_sender, _e) =>
					{
						_detailLogInfoPage = null;
					};

					// The push is not awaited; the continuation runs on the UI context and resets
					// the guard if the push faulted, so later taps still work.
					Navigation.PushPopupAsync(_detailLogInfoPage).ContinueWith(resPush =>
					{
						if (resPush?.Exception != null)
						{
							_detailLogInfoPage = null;

                            App.LoggingService.Error($"DetailLogInfoPage: {resPush.Exception.Message}");
                        }
					}, TaskScheduler.FromCurrentSynchronizationContext());
				}
				catch (Exception ex)
				{
					// A failure while building or pushing the popup also resets the guard.
					_detailLogInfoPage = null;
                    App.LoggingService.Error($"DetailLogInfoPage: {ex.Message}");
                }
			}
		}

        internal override void Init(BaseDeviceBle deviceBle, IndividualSensorSettings individualSensorSettings)
        {
            base.Init(deviceBle, individualSensorSettings);

            ManagerConnectEvent managerEvent = BluetoothService.GetManagerConnectEvent(deviceBle);

            // If no manager exists for the device, no replies ever reach this page.
            if (managerEvent != null)
            {
                managerEvent.UpdateFormConfig += UpdateConfigForm;
                managerEvent.UpdateLogsDevice += UpdateLogsDevice;
            }
        }

        void UpdateConfigForm(object sender, UpdateConnectEventArgs e)
        {
            // Stored so that UpdateLogsDevice can drop replies that arrive while the connection is
            // down.
            _isConnect = e.IsConnect;

            if (_isConnect)
            {
                vwLoading.IsVisible = false;
            }
            else
            {
                vwLoading.SetActivityIndicator(Resource.AGResources.StringConnectToTKLS);
                vwLoading.IsVisible = true;
            }
        }

        void UpdateLogsDevice(object sender, UpdateLogsDeviceEventArgs e)
        {
            if (_isConnect)
            {
                LogsDeviceResult logsDevice = e.LogsDevice;

                switch (logsDevice.eLoaderCmd)
                {
                    case eLoaderCmds.OK:

                        // Mode 250 takes the read path; any other mode is handled as a finished
                        // deletion.
                        if (logsDevice.modeReadWrite == 250)
                        {
                            if (logsDevice.readCountLogs)
                            {
                                if (logsDevice.countPoint > 0)
                                {
                                    // Fetches the first batch from offset 0 and empties the old
                                    // list before its entries arrive.
                                    BluetoothService.ReadLogsDevice(_deviceBle, 0);

                                    fullCount = logsDevice.countPoint;

                                    logList.Clear();
                                }
                                else
                                {
                                    // A zero count ends the read at once: empty list, alert,
                                    // overlay hidden.
                                    fullCount = 0;
                                    logList.Clear();
                                    ManagerUserDialogs.UserDialogsInstanceAlert(Resource.AGResources.StringNoLogs);
                                    vwLoading.IsVisible = false;
                                }
                            }
                            else
                            {
                                // Offset where the next batch starts. For example, with fullCount
                                // 50 and batches of 20, replies starting at 0 and 20 give 20 and
                                // 40, so reading continues; the reply at 40 holding 10 items gives
                                // 50, and reading stops.
                                uint addPoint = (uint)(logsDevice.startPoint + logsDevice.arrayLogsDeviceItem.Length);

                                foreach (LogsDeviceItem item in logsDevice.arrayLogsDeviceItem)
                                {
                                    // Known command codes get a localized description; other codes
                                    // keep whatever strCommand already holds.
                                    switch (item.command)
                                    {
                                        case 2:
                                        case 3:
                                        case 22:
                                            item.strCommand = Resource.AGResources.StringUpdatingFirmware;
                                            break;

                                        case 242:
                                            item.strCommand = Resource.AGResources.StringRemovingLogs;
                                            break;

                                        case 244:
                                            item.strCommand = Resource.AGResources.StringChangingSettings;
                                            break;

                                        case 243:
                                            item.strCommand = Resource.AGResources.StringChangingCalibrationTable;
                                            break;
                                    }

                                    logList.Add(item);
                                }

                                if (addPoint < fullCount)
                                {
                                    BluetoothService.ReadLogsDevice(_deviceBle, addPoint);
                                }
                                else
                                {
                                    ManagerUserDialogs.UserDialogsInstanceAlert(Resource.AGResources.StringLogsReadSuccessfully);
                                    vwLoading.IsVisible = false;
                                }
                            }
                        }
                        else
                        {
                            ManagerUserDialogs.UserDialogsInstanceAlert(Resource.AGResources.StringLogsRemovedSuccessfully);
                            logList.Clear();
                            vwLoading.IsVisible = false;
                        }

                        break;

                    default:

                        // Any non-OK result ends the operation, shows the result name as the
                        // error, and logs it with the mode in hex.
                        vwLoading.IsVisible = false;
                        ManagerUserDialogs.UserDialogsInstanceAlert(logsDevice.eLoaderCmd.ToString(), Resource.AGResources.StringError);
                        App.LoggingService.Error($"logsDevice.eLoaderCmd [{logsDevice.modeReadWrite:X}]: {logsDevice.eLoaderCmd.ToString()}");
                        break;
                }
            }
        }

        public override void Dispose()
        {
            // The flag makes repeated calls harmless; removing the handlers stops later replies
            // from updating this page.
            if (!_disposable)
            {
                _disposable = true;

                ManagerConnectEvent managerEvent = BluetoothService.GetManagerConnectEvent(_deviceBle);

                if (managerEvent != null)
                {
                    managerEvent.UpdateFormConfig -= UpdateConfigForm;
                    managerEvent.UpdateLogsDevice -= UpdateLogsDevice;
                }
            }
        }
    }
}
