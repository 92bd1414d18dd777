using System;

using Plugin.Messaging;

using Acr.UserDialogs;
using Plugin.Settings;


using XamarinLibrary;

using XamarinLibraryTkls;

using FrimwareTools;


using XamarinLibraryTkls.Devices;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DrameTo.Resource;
using XamarinLibraryTkls.Events;
using System.Timers;

namespace DrameTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuSettingsAmwlPage : BaseContentPage
    {

        public MenuSettingsAmwlPage()
        {
            InitializeComponent();
            // Button captions come from the localized resource strings and are shown in upper
            // case.
            bConfiguration.TextButton = AGResources.StringConfiguration.ToUpper();
            bSetWorkMode.TextButton = AGResources.StringOperationModeSet.ToUpper();
            bUpdateFw.TextButton = AGResources.StringUpdatingFirmware.ToUpper();

            bConfiguration.callback = () =>
            {
                // A tap opens a page only while no child page is held, so repeated taps while one
                // is set do nothing and cannot push a second page.
                if (_childPage == null)
                {
                    _childPage = new ConfigurationPage();
                    // The child page gets the same device and sensor settings as this menu before
                    // it is pushed.
                    _childPage.Init(_deviceBle, _individualSensorSettings);

                    NavigationPushAsync(_childPage);
                }
            };
            bSetWorkMode.callback = () =>
            {
                if (_childPage == null)
                {
                    _childPage = new OperationModeSetPage();
                    _childPage.Init(_deviceBle, _individualSensorSettings);

                    NavigationPushAsync(_childPage);
                }
            };
            bUpdateFw.callback = () =>
            {
                if (_childPage == null)
                {
                    _childPage = new UpdateFwPage();
                    _childPage.Init(_deviceBle, _individualSensorSettings);

                    NavigationPushAsync(_childPage);
                }
            };
        }

        #region Methods

        /// <summary>
        /// The base Init runs first so that the device and settings are stored before the
        /// connection events are looked up.
        /// </summary>
        internal override void Init(BaseDeviceBle deviceBle, IndividualSensorSettings individualSensorSettings)
        {
            base.Init(deviceBle, individualSensorSettings);
            ManagerConnectEvent managerConnectEvent = BluetoothService.GetManagerConnectEvent(deviceBle);
            // With no event manager for the device there is no subscription, and the loading
            // overlay is then never switched by connection changes.
            if (managerConnectEvent != null)
                managerConnectEvent.UpdateFormConfig += UpdateConfigForm;
        }

        private void UpdateConfigForm(object sender, UpdateConnectEventArgs e)
        {
            // On connect the overlay is hidden; on disconnect it shows the connecting message and
            // blocks the menu until the device is back.
            _isConnect = e.IsConnect;
            if (_isConnect)
                vwLoading.IsVisible = false;
            else
            {
                vwLoading.SetActivityIndicator(AGResources.StringConnectToTKLS);
                vwLoading.IsVisible = true;
            }
        }
        public override void Dispose()
        {
            if (!_disposable)
            {
                // The flag is set first, so a second call to Dispose does nothing.
                _disposable = true;
                ClearChildPage();
                ManagerConnectEvent managerConnectEvent = BluetoothService.GetManagerConnectEvent(_deviceBle);
                if (managerConnectEvent != null)
                    managerConnectEvent.UpdateFormConfig -= UpdateConfigForm;
            }
        }
        #endregion
    }
}
