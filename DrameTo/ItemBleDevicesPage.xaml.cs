/*
 * Shows one BLE sensor's live readings on a page and drives its password check and settings
 * navigation. Init picks a firmware-specific view and model, connects through BluetoothService
 * with InitForm as the connection callback, and subscribes three handlers to the device's
 * connect-event manager; Dispose removes those handlers once. InitForm refreshes the stored
 * per-sensor settings and the view whenever parameters arrive, and shows the two loading overlays
 * on disconnect. The settings button writes a password check, and ErrorPasswordConfig and
 * ResultWriteSettings react to the outcome by prompting, saving the password or opening a settings
 * page. Those two handlers ignore events unless the page is showing and connected.
 */
using DrameTo.Classes;
using DrameTo.MyElements;
using DrameTo.Resource;
using DrameTo.ViewModels;
using System;
using System.Text;
using System.Windows.Input;
using TklsConsts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinLibrary;
using XamarinLibraryTkls;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls.DevicesParam;
using XamarinLibraryTkls.Events;

namespace DrameTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemBleDevicesPage : BaseCarouselPage
    {
        /// <summary>
        /// Makes the connect and disconnect log lines appear once per transition rather than on
        /// every InitForm callback.
        /// </summary>
        private bool _isConnectLog;
        /// <summary>
        /// Built in InitForm only after a config request, so it is still null when SetInfo is
        /// called before one has arrived.
        /// </summary>
        private CalculationDrawParam _calculationDrawParam;
        /// <summary>
        /// True between OnAppearing and OnDisappearing; handlers check it so no dialogs or view
        /// updates run while the page is off screen.
        /// </summary>
        private bool _isAppearing;
        /// <summary>
        /// Starts as the device's Error from Init and is replaced by DeviceError from each LLS
        /// reading that is not a config request; SetInfo displays it.
        /// </summary>
        private sbyte _deviceError = 0;
        /// <summary>
        /// Bound to the list by ChangeView; InitForm compares its PrefixFw with the reported
        /// firmware prefix to decide whether to rebuild the view.
        /// </summary>
        private LsItemBleBase _lsItemBleBase;
        /// <summary>
        /// Firmware-specific view placed in gItemBle at cell 0,0; null until the first ChangeView,
        /// hence the null-conditional calls on it.
        /// </summary>
        private IItemBleLsView _itemBleLsView;
        /// <summary>
        /// The buttons do nothing until InitForm sets _isConnect, which starts false here; the page
        /// needs Init before it shows a device.
        /// </summary>
        public ItemBleDevicesPage()
        {
            InitializeComponent();

            _isConnect = false;
            buttonConfig.TextButton = AGResources.StringSettings.ToUpper();
            buttonResetPassword.TextButton = AGResources.StringResetPassword.ToUpper();
            buttonConfig.callback = CallCheckPassword;
            buttonResetPassword.callback = CallResetPassword;
            vwLoading1.SetActivityIndicator(AGResources.StringConnectToTKLS);
            vwLoading2.SetActivityIndicator(AGResources.StringConnectToTKLS);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _isAppearing = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _isAppearing = false;
        }

        /// <summary>
        /// Order matters: _deviceBle and _individualSensorSettings must be set before ChangeView,
        /// because ChangeView passes both to the new view's Init.
        /// </summary>
        internal void Init(BaseDeviceBle deviceBle)
        {
            _deviceBle = deviceBle;
            _deviceError = deviceBle.Error;
            Title = deviceBle.NameLLS;
            _individualSensorSettings = SettingsClass.GetIndividualSensorSettings(deviceBle.NameLLS);
            ChangeView(deviceBle.TypeDeviceBle);
            BluetoothService.ConnectToDevice(deviceBle, InitForm);
            // If no manager exists the handlers are not attached; Dispose looks the manager up the
            // same way to detach them.
            var managerConnectEvent = BluetoothService.GetManagerConnectEvent(deviceBle);
            if (managerConnectEvent != null)
            {
                managerConnectEvent.ErrorPasswordConfig += ErrorPasswordConfig;
                managerConnectEvent.ResultWriteConfig += ResultWriteSettings;
                managerConnectEvent.UpdateRssiBle += UpdateRssiBle;
            }
        }

        /// <summary>
        /// RSSI updates are dropped while the page is hidden; unlike the other handlers this one
        /// does not check _isConnect.
        /// </summary>
        private void UpdateRssiBle(object sender, UpdateRssiBleEventArgs e)
        {
            if (_isAppearing)
            {
                _itemBleLsView?.UpdateRssi(e.Rssi);
            }
        }

        /// <summary>
        /// Handles the result of a parameter write: hides both overlays, then reports either the
        /// password outcome or a generic saved or failed message.
        /// </summary>
        private void ResultWriteSettings(object sender, ResultWriteEventArgs e)
        {
            if (_isAppearing && _isConnect)
            {
                vwLoading1.IsVisible = false;
                vwLoading2.IsVisible = false;
                DeviceBaseParam deviceBaseParam = e.LastDeviceBaseParam;
                // When the write included the password item, a success stores NewPassStr locally;
                // a save failure shows the exception message instead.
                if (deviceBaseParam.NeedUpdateContains((byte)SettingsAddressItem.PasswordConfig))
                {
                    if (e.IsSuccess)
                    {
                        try
                        {
                            _individualSensorSettings.password = deviceBaseParam.NewPassStr;
                            SettingsClass.SaveIndividualSensorSettings(_deviceBle.NameLLS, _individualSensorSettings);
                        }
                        catch (Exception ex)
                        {
                            ManagerUserDialogs.UserDialogsInstanceAlert(ex.Message, AGResources.StringErrorSettingPassword);
                        }
                    }
                    else
                    {
                        ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringErrorSettingPassword, AGResources.StringError);
                    }
                }
                else
                {
                    ManagerUserDialogs.UserDialogsInstanceAlert(e.IsSuccess ? AGResources.StringSettingsHaveBeenSaved : AGResources.StringAnErrorOccuredWhenSavingSettings, AGResources.StringSavingParameters);
                }

                // Only a successful write whose sole item is the password opens the settings menu
                // afterwards; a write mixing the password with other items just reports.
                if (deviceBaseParam.NeedUpdateContainsOnly((byte)SettingsAddressItem.PasswordConfig))
                {
                    if (e.IsSuccess)
                    {
                        CallConfig();
                    }
                }
            }
        }

        /// <summary>
        /// Handles a password check result. On success the sensor's current password is stored,
        /// unless it is "testtest"; on failure the user is asked for the sensor password and a new
        /// check is written.
        /// </summary>
        private void ErrorPasswordConfig(object sender, ResultWriteEventArgs e)
        {
            if (_isAppearing && _isConnect)
            {
                vwLoading1.IsVisible = false;
                vwLoading2.IsVisible = false;
                if (e.IsSuccess)
                {
                    DeviceBaseParam deviceBaseParam = e.LastDeviceBaseParam;
                    // A sensor still using "testtest" must get a new password before the settings
                    // open, so the user is prompted to change it.
                    if (deviceBaseParam.CurrentPass == "testtest")
                    {
                        ManagerUserDialogs.GetPromptConfigPassword(AGResources.StringChangePassword, AGResources.StringOK, AGResources.StringCancel, string.Empty, Acr.UserDialogs.InputType.Password, 8, promptResult =>
                        {
                            if (promptResult.Ok)
                            {
                                string newText = promptResult.Text;
                                // Rejects null, empty or under-8-character input; for example
                                // "abc" shows the short-password alert and nothing is written.
                                if (string.IsNullOrEmpty(newText) || newText.Length < 8)
                                {
                                    ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringShortPassword, AGResources.StringError);
                                    return;
                                }
                                else if (newText == "testtest")
                                {
                                    ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringTesttestPasswordCannotBeUsed, AGResources.StringError);
                                    return;
                                }
                                SavingIndicatorVisible();
                                DeviceBaseParam deviceParameters;
                                // The view builds the reset write from the last read parameters
                                // when one exists; otherwise a bare password write without check
                                // is used.
                                if (_itemBleLsView != null)
                                {
                                    deviceParameters = _itemBleLsView.ResetNullPassword(newText, deviceBaseParam);
                                }
                                else
                                {
                                    deviceParameters = DeviceBaseParam.WritePasswordWithoutCheck(newText);
                                }
                                // ResultWriteSettings, attached in Init, is the handler that
                                // stores NewPassStr when a written password item succeeds.
                                BluetoothService.WriteParam(_deviceBle, deviceParameters);
                            }
                        });
                        // Returning here keeps "testtest" from being saved as the stored password.
                        return;
                    }

                    _individualSensorSettings.password = deviceBaseParam.CurrentPass;
                    SettingsClass.SaveIndividualSensorSettings(_deviceBle.NameLLS, _individualSensorSettings);

                    // Opens the settings menu only when NeedUpdateEmpty reports no pending items;
                    // otherwise the password is just stored.
                    if (deviceBaseParam.NeedUpdateEmpty())
                    {
                        CallConfig();
                    }
                }
                else
                {
                    // The stored password falls back to "testtest" before prompting, so cancelling
                    // the prompt leaves that value saved.
                    _individualSensorSettings.password = "testtest";
                    SettingsClass.SaveIndividualSensorSettings(_deviceBle.NameLLS, _individualSensorSettings);
                    ManagerUserDialogs.GetPromptConfigPassword(AGResources.StringEnterSensorPassword, AGResources.StringOK, AGResources.StringCancel, string.Empty, Acr.UserDialogs.InputType.Password, 8, promptResult =>
                    {
                        if (promptResult.Ok)
                        {
                            string newText = promptResult.Text;
                            if (string.IsNullOrEmpty(newText) || newText.Length < 8)
                            {
                                ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringShortPassword, AGResources.StringError);
                                return;
                            }
                            else if (newText == "testtest")
                            {
                                ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringTesttestPasswordCannotBeUsed, AGResources.StringError);
                                return;
                            }
                            // Uses the update overlay, not the saving one, because this write only
                            // checks the entered password; the text itself is stored only if a
                            // later check succeeds, from CurrentPass.
                            UpdateIndicatorVisible();
                            DeviceBaseParam deviceParameters;

                            if (_itemBleLsView != null)
                            {
                                deviceParameters = _itemBleLsView.CheckPass(newText, e.LastDeviceBaseParam);
                            }
                            else
                            {
                                deviceParameters = DeviceBaseParam.OnlyCheckPass(newText);
                            }
                            BluetoothService.WriteParam(_deviceBle, deviceParameters);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Connection callback passed to ConnectToDevice. On connect it applies firmware, pin,
        /// model and LLS-specific data from the parameters, which may be null; on disconnect it
        /// shows the connecting overlays.
        /// </summary>
        private void InitForm(bool IsConnect, DeviceBaseParam deviceBaseParam)
        {
            _isConnect = IsConnect;
            if (IsConnect)
            {
                if (_isConnectLog == false)
                {
                    _isConnectLog = true;
                    App.LoggingService.Info($"ItemBle Connect-True: {_deviceBle.NameLLS}");
                }
                if (deviceBaseParam != null)
                {
                    if (deviceBaseParam.NeedUpdateParsContains((byte)SettingsAddressItem.FirmwareVersion))
                    {
                        _individualSensorSettings.numberFW = deviceBaseParam.numberFW;
                        _individualSensorSettings.prefixFW = deviceBaseParam.prefixFW;
                        // Rebuilds view and model when the prefix changes; for example a device
                        // first shown with the default TKLS view that reports LSWL switches to the
                        // LSWL view and model.
                        if (_lsItemBleBase.PrefixFw != deviceBaseParam.prefixFW)
                        {
                            ChangeView(deviceBaseParam.prefixFW);
                        }
                    }
                    // Если пароль проверен
                    if (deviceBaseParam.IsConfigRequest)
                    {
                        vwLoading1.IsVisible = false;
                        vwLoading2.IsVisible = false;
                        if (deviceBaseParam.NeedUpdateParsContains((byte)SettingsAddressItem.Pin))
                        {
                            try
                            {
                                string pin = deviceBaseParam.GetStringBtPin();
                                // The pin is pushed to BluetoothService and saved only when it
                                // differs from the stored one, so repeated config reads do not
                                // rewrite settings.
                                if (_individualSensorSettings.pin != pin)
                                {
                                    _individualSensorSettings.pin = pin;
                                    BluetoothService.SetPin(_deviceBle.NameLLS, pin);
                                    SettingsClass.SaveIndividualSensorSettings(_deviceBle.NameLLS, _individualSensorSettings);

                                }
                            }
                            catch { }
                        }

                        // Model and drawing parameters are refreshed together from the same config
                        // reply.
                        _lsItemBleBase.Init(_individualSensorSettings, deviceBaseParam);
                        _calculationDrawParam = new CalculationDrawParam(_individualSensorSettings, deviceBaseParam);
                    }
                }

                // For LLS readings, a config request carries the output frequency mode, while
                // other readings carry the device error shown by SetInfo.
                if (deviceBaseParam is DeviceLlsParam deviceLlsParam)
                {
                    if (deviceLlsParam.IsConfigRequest)
                    {
                        _individualSensorSettings.outFreqMode = deviceLlsParam.outFreqMode;
                    }
                    else
                    {
                        _deviceError = deviceLlsParam.DeviceError;
                    }
                }

                if (deviceBaseParam != null)
                {
                    // Measuring parameters are passed even when hidden; SetInfo runs only while
                    // the page is visible.
                    _itemBleLsView?.SetMeasuringParam(deviceBaseParam);
                    if (_isAppearing)
                    {
                        _itemBleLsView?.SetInfo(_calculationDrawParam, deviceBaseParam, _deviceError);
                    }

                }
            }
            else
            {
                if (_isConnectLog == true)
                {
                    _isConnectLog = false;
                    App.LoggingService.Info($"ItemBle Connect-False: {_deviceBle.NameLLS}");
                }
                // The overlay text is reset to the connecting message because the update or saving
                // text may still be set from an earlier write.
                vwLoading1.SetActivityIndicator(AGResources.StringConnectToTKLS);
                vwLoading2.SetActivityIndicator(AGResources.StringConnectToTKLS);
                vwLoading1.IsVisible = true;
                vwLoading2.IsVisible = true;
            }
        }

        /// <summary>
        /// Removes the previous control before adding the new one, so gItemBle holds one view at
        /// 0,0. AGLS reuses the TKLS view with its own model; unknown prefixes fall back to the
        /// TKLS model and view.
        /// </summary>
        private void ChangeView(TypePrefixFw prefixFw)
        {
            if (_itemBleLsView != null)
            {
                gItemBle.Children.Remove(_itemBleLsView.Control);
            }
            switch (prefixFw)
            {
                case TypePrefixFw.AGLS:
                    _lsItemBleBase = new AGLSItemBle();
                    _itemBleLsView = new ItemBleDevicesTklsView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };
                    break;
                case TypePrefixFw.LSWL:
                    _lsItemBleBase = new LSWLItemBle();
                    _itemBleLsView = new ItemBleDevicesLswlView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };
                    break;
                case TypePrefixFw.AMWL:
                    _lsItemBleBase = new AMWLItemBle();
                    _itemBleLsView = new ItemBleDevicesAmwlView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand

                    };
                    break;
                default:
                    _lsItemBleBase = new TKLSItemBle();
                    _itemBleLsView = new ItemBleDevicesTklsView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };
                    break;
            }
            // SavingIndicatorVisible is passed so the view can show the saving overlay for writes
            // it starts itself.
            _itemBleLsView.Init(prefixFw, SavingIndicatorVisible, _deviceBle, _individualSensorSettings);
            listView.BindingContext = _lsItemBleBase;

            gItemBle.Children.Add(_itemBleLsView.Control, 0, 0);
        }

        /// <summary>
        /// Opens at most one settings page, chosen by the stored firmware prefix: LSWL, AMWL,
        /// otherwise the general menu. While _childPage is set, further calls do nothing.
        /// </summary>
        private void CallConfig()
        {
            if (_childPage == null)
            {
                if (_individualSensorSettings.CheckFW(TypePrefixFw.LSWL))
                {
                    _childPage = new MenuSettingsLswlPage();
                }
                else if (_individualSensorSettings.CheckFW(TypePrefixFw.AMWL))
                {
                    _childPage = new MenuSettingsAmwlPage();
                }
                else
                {
                    _childPage = new MenuSettingsPage();
                }

                _childPage.Init(_deviceBle, _individualSensorSettings);
                NavigationPushAsync(_childPage);
            }
        }

        /// <summary>
        /// The settings button does not open settings directly: it writes a check of the stored
        /// password, and the password handlers open the menu. Taps while disconnected or while the
        /// overlay is showing are ignored, so a second tap sends no second check.
        /// </summary>
        private void CallCheckPassword()
        {
            if (_isConnect && vwLoading1.IsVisible == false)
            {
                UpdateIndicatorVisible();
                BluetoothService.WriteParam(_deviceBle, DeviceBaseParam.OnlyCheckPass(_individualSensorSettings.password));
            }
        }

        /// <summary>
        /// Opens the password reset for this sensor; like the settings menu, one child page at a
        /// time and only while connected.
        /// </summary>
        private void CallResetPassword()
        {
            if (_isConnect && _childPage == null)
            {
                _childPage = new ResetPassworSettingsPage();
                _childPage.Init(_deviceBle, _individualSensorSettings);
                NavigationPushAsync(_childPage);
            }
        }

        /// <summary>
        /// Both overlays always get the same text and visibility; this one marks a password check
        /// in progress.
        /// </summary>
        private void UpdateIndicatorVisible()
        {
            vwLoading1.SetActivityIndicator(AGResources.StringUpdate);
            vwLoading2.SetActivityIndicator(AGResources.StringUpdate);
            vwLoading1.IsVisible = true;
            vwLoading2.IsVisible = true;
        }

        /// <summary>
        /// Marks a parameter write in progress; hidden again by ResultWriteSettings,
        /// ErrorPasswordConfig or the next config reply in InitForm.
        /// </summary>
        private void SavingIndicatorVisible()
        {
            vwLoading1.SetActivityIndicator(AGResources.StringSavingParameters);
            vwLoading2.SetActivityIndicator(AGResources.StringSavingParameters);
            vwLoading1.IsVisible = true;
            vwLoading2.IsVisible = true;
        }

        /// <summary>
        /// The _disposable flag makes repeat calls no-ops; the first call clears the child page and
        /// detaches the three handlers attached in Init.
        /// </summary>
        public override void Dispose()
        {
            if (_disposable == false)
            {
                _disposable = true;
                ClearChildPage();

                var managerConnectEvent = BluetoothService.GetManagerConnectEvent(_deviceBle);
                if (managerConnectEvent != null)
                {
                    managerConnectEvent.ErrorPasswordConfig -= ErrorPasswordConfig;
                    managerConnectEvent.ResultWriteConfig -= ResultWriteSettings;
                    managerConnectEvent.UpdateRssiBle -= UpdateRssiBle;
                }
            }
        }
    }
}
