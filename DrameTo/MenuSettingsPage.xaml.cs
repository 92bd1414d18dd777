/*
 * Runs a settings menu for a connected sensor: the constructor labels five buttons and wires each
 * one to open a child page, which gets the page's device and sensor settings through Init. Init
 * subscribes to the device's connection events so a loading overlay covers the page while the link
 * is down. Dispose clears the child page and removes that subscription, and does so only once.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinLibrary;
using TklsConsts;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls.Events;
using XamarinLibraryTkls;
using DrameTo.Resource;

namespace DrameTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuSettingsPage : BaseContentPage
    {
        public MenuSettingsPage()
        {
            InitializeComponent();

            // Each label comes from the localized resources and is upper-cased with the current
            // culture.
            this.bConfiguration.TextButton = AGResources.StringConfiguration.ToUpper();
            this.bAutoCalibration.TextButton = AGResources.StringAutoCalibration.ToUpper();
            this.bManualCalibration.TextButton = AGResources.StringManualCalibration.ToUpper();


            this.bEventLog.TextButton = AGResources.StringEventLog.ToUpper();
            this.bObjectCard.TextButton = AGResources.StringAssetCard.ToUpper();

            // Configuration, event log, manual calibration and object card all share the
            // _childPage slot, so while any of them is held, taps on these four buttons push
            // nothing new.
            this.bConfiguration.callback = () =>
            {
                if (_childPage == null)
                {
                    _childPage = new ConfigurationPage();
                    _childPage.Init(_deviceBle, _individualSensorSettings);
                    NavigationPushAsync(_childPage);
                }
            };

            // Auto calibration keeps its own slot, _childCarouselPage, so a page held in
            // _childPage does not block it.
            this.bAutoCalibration.callback = () =>
            {
                // The page opens only when outFreqMode equals 3; any other mode gets an alert
                // asking the user to switch the frequency output.
                if(_individualSensorSettings.outFreqMode == 3)
                {
                    if (_childCarouselPage == null)
                    {
                        _childCarouselPage = new AutoCalibrationPage();
                        _childCarouselPage.Init(_deviceBle, _individualSensorSettings);
                        NavigationPushAsync(_childCarouselPage);
                    }
                }
                else
                {
                    ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringSwitchFrequencyOutputToAutoCalibrationMode);
                }
            };

            this.bEventLog.callback = () =>
            {
                // The event log opens for TKLS firmware 1.52 and later, or for any
                // AGLS firmware; other firmware gets an error alert.
                if (_individualSensorSettings.CheckFW(TypePrefixFw.TKLS, 152) || _individualSensorSettings.CheckFW(TypePrefixFw.AGLS))
                {
                    if (_childPage == null)
                    {
                        _childPage = new EventLogPage();
                        _childPage.Init(_deviceBle, _individualSensorSettings);
                        NavigationPushAsync(_childPage);
                    }
                }
                else
                {
                    ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringNotSupportedCurrentFirmware, AGResources.StringError);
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

     
            this.bObjectCard.callback = () =>
            {
                if (_childPage == null)
                {
                    _childPage = new ObjectCardPage();
                    _childPage.Init(_deviceBle, _individualSensorSettings);
                    NavigationPushAsync(_childPage);
                }
            };
        }

        internal override void Init(BaseDeviceBle deviceBle, IndividualSensorSettings individualSensorSettings)
        {
            base.Init(deviceBle, individualSensorSettings);
            // If no connection-event manager is found for this device, no handler is attached and
            // the overlay is never updated.
            ManagerConnectEvent manConnectEvent = BluetoothService.GetManagerConnectEvent(deviceBle);
            if(manConnectEvent != null)
            {
                manConnectEvent.UpdateFormConfig += UpdateConfigForm;
            }
        }

        /// <summary>
        /// Runs on each connection change: a connected state hides the loading overlay, and a lost
        /// one shows it with the connect message. The latest state is kept in _isConnect.
        /// </summary>
        void UpdateConfigForm(object sender, UpdateConnectEventArgs e)
        {
            _isConnect = e.IsConnect;
            if (_isConnect)
            {
                this.vwLoading.IsVisible = false;
            }
            else
            {
                this.vwLoading.SetActivityIndicator(AGResources.StringConnectToTKLS);
                this.vwLoading.IsVisible = true;
            }
        }


        public override void Dispose()
        {
            // The _disposable flag makes repeat calls do nothing, so the handler is removed only
            // once.
            if (!_disposable)
            {
                _disposable = true;
                ClearChildPage();

                // Looks up the manager again for the stored device to detach the handler that Init
                // attached; without this, the manager would keep calling into a disposed page.
                ManagerConnectEvent manConnectEvent = BluetoothService.GetManagerConnectEvent(_deviceBle);
                if (manConnectEvent != null)
                {
                    manConnectEvent.UpdateFormConfig -= UpdateConfigForm;
                }
            }
        }
    }

}
