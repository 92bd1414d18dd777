/*
 * Builds a settings menu page whose six buttons each open a different child page for the same
 * Bluetooth device and sensor settings. Init passes the device on to the base page and subscribes
 * to the device's connection events, so losing the connection shows a loading overlay and
 * reconnecting hides it. Dispose runs once, clears the child page and removes that subscription.
 */
using DrameTo.Resource;
using System;
using XamarinLibrary;
using XamarinLibraryTkls;
using XamarinLibraryTkls.Events;
using XamarinLibraryTkls.Devices;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace DrameTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuSettingsLswlPage : BaseContentPage
    {
        /// <summary>
        /// The button lambdas read _deviceBle and _individualSensorSettings when tapped, not when
        /// built, so values set later by Init still reach the child pages.
        /// </summary>
        public MenuSettingsLswlPage()
        {
            InitializeComponent();
            this.bConfiguration.TextButton = AGResources.StringConfiguration.ToUpper();
            this.bManualCalibration.TextButton = AGResources.StringOnlyCalibration.ToUpper();
            this.bEventLog.TextButton = AGResources.StringEventLog.ToUpper();
            this.bObjectCard.TextButton = AGResources.StringAssetCard.ToUpper();
            this.bSetWorkMode.TextButton = AGResources.StringOperationModeSet.ToUpper();
            this.bUpdateFw.TextButton = AGResources.StringUpdatingFirmware.ToUpper();

            this.bConfiguration.callback = () =>
            {
                // A page is created and pushed only while no child page is held, so a second tap
                // does nothing until _childPage is set back to null.
                if (_childPage == null)
                {
                    _childPage = new ConfigurationPage();
                    _childPage.Init(_deviceBle, _individualSensorSettings);
                    NavigationPushAsync(_childPage);
                }
            };
            this.bEventLog.callback = () =>
            {
                if (_childPage == null)
                {
                    _childPage = new EventLogPage();
                    _childPage.Init(_deviceBle, _individualSensorSettings);
                    NavigationPushAsync(_childPage);
                }
            };

            this.bManualCalibration.callback = () =>
            {
                if (_childPage == null)
                {
                    _childPage = new ManualCalibrationPage();
                    _childPage.Init(_deviceBle, _individualSensorSettings);
                    NavigationPushAsync(_childPage);
                }
            };

            this.bUpdateFw.callback = () =>
            {
                if (_childPage == null)
                {
                    _childPage = new UpdateFwPage();
                    _childPage.Init(_deviceBle, _individualSensorSettings);
                    NavigationPushAsync(_childPage);
                }
            };

            this.bObjectCard.callback = () =>
            {
                if (_childPage == null)
                {
                    _childPage = new ObjectCardPage();
                    _childPage.Init(_deviceBle, _individualSensorSettings);
                    NavigationPushAsync(_childPage);
                }
            };
            this.bSetWorkMode.callback = () =>
            {
                if (_childPage == null)
                {
                    _childPage = new OperationModeSetPage();
                    _childPage.Init(_deviceBle, _individualSensorSettings);
                    NavigationPushAsync(_childPage);
                }
            };
        }
        internal override void Init(BaseDeviceBle deviceBle, IndividualSensorSettings individualSensorSettings)
        {
            base.Init(deviceBle, individualSensorSettings);
            // The handler is attached only when a connection manager exists for this device; with
            // null the page never reacts to connection changes.
            var managerConnectEvent = BluetoothService.GetManagerConnectEvent(deviceBle);
            if(managerConnectEvent != null)
                managerConnectEvent.UpdateFormConfig += UpdateConfigForm;
        }
        void UpdateConfigForm(object sender, UpdateConnectEventArgs e)
        {
            _isConnect = e.IsConnect;

            // On connect the overlay is hidden and the early return leaves its indicator text as
            // it was.
            if (_isConnect)
            {
                this.vwLoading.IsVisible = false;
                return;
            }
            // On disconnect the indicator text is set before the overlay is shown.
            this.vwLoading.SetActivityIndicator(AGResources.StringConnectToTKLS);
            this.vwLoading.IsVisible = true;
        }
        public override void Dispose()
        {
            // The _disposable flag makes repeated Dispose calls do nothing after the first.
            if (!_disposable)
            { 
                _disposable = true;
                ClearChildPage();
                // The manager is looked up again from _deviceBle, so the handler comes off only if
                // this returns the manager Init subscribed to.
                var managerConnectEvent = BluetoothService.GetManagerConnectEvent(_deviceBle);
                if (managerConnectEvent != null)
                    managerConnectEvent.UpdateFormConfig -= UpdateConfigForm;
            }
        }
    }
}
