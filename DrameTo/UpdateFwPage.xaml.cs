/*
 * Checks a server for release and beta firmware that match the sensor's current firmware number
 * and shows whichever versions came back. When a button is pressed, it downloads the chosen image
 * and streams it to the Bluetooth device piece by piece. Init must run first: it starts the check
 * and subscribes to the device's connect and load events. The device drives the transfer: each
 * successful reply carries the next offset to send, and once that offset reaches the image length
 * the device is reset and the reconnect confirms the result. Dispose unsubscribes and cancels the
 * shared token so pending continuations are skipped.
 */
using System;
using FrimwareTools.Server;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using XamarinLibrary;
using XamarinLibraryTkls;
using XamarinLibraryTkls.ClassesSender;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls.Events;
using Xamarin.Forms.Xaml;

namespace DrameTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateFwPage : BaseContentPage
    {
        #region Variable
        LoaderFw _loaderFw = new LoaderFw();
        private ResultCheckFw _releaseFw;
        private ResultCheckFw _betaFw;
        /// <summary>
        /// Whichever of _releaseFw or _betaFw is being sent; its version goes with every piece, and
        /// its prefix and number are compared after the reset.
        /// </summary>
        private ResultCheckFw _loadingFw;
        /// <summary>
        /// Downloaded image. Its Length decides when the device-driven transfer is finished and is
        /// the base for the progress percentage.
        /// </summary>
        private byte[] _loadingArrayFw;
        /// <summary>
        /// One source is shared by the server check and both downloads and is cancelled only in
        /// Dispose. Any continuation that has not yet run is then skipped instead of touching the
        /// page.
        /// </summary>
        private CancellationTokenSource tokenSourceCheckFw = new CancellationTokenSource();
        /// <summary>
        /// Set once the last piece is sent and the reset command issued. It marks the next
        /// reconnect as the post-reset check and suppresses the connecting overlay during the
        /// expected disconnect.
        /// </summary>
        private bool _isResetDevice = false;
        #endregion

        public UpdateFwPage()
        {
            InitializeComponent();
            // Captured here so the download continuations run on the UI thread, since they change
            // view elements.
            TaskScheduler uiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            bUpdateRelease.TextButton = Resource.AGResources.StringDownloadAndInstall.ToUpper();
            bUpdateRelease.callback = () =>
            {
                // Presses are ignored until the check has returned a release entry without an
                // error.
                if (_releaseFw != null && !_releaseFw.IsError)
                {
                    vwLoading.SetProgressBar(Resource.AGResources.StringDownloadFirmware);
                    vwLoading.IsVisible = true;
                    _loaderFw.LoadFw(TypeComand.REQUEST_FW_RELEASE, _releaseFw, tokenSourceCheckFw.Token).ContinueWith((resLoadFw) =>
                    {
                        // If the link dropped during the download, nothing is sent and the overlay
                        // stays up until UpdateConfigForm hides it on reconnect.
                        if (_isConnect)
                        {
                            ResultLoadFw resultLoadFw = resLoadFw.Result;
                            if (resultLoadFw != null && !resultLoadFw.IsError)
                            {
                                _loadingArrayFw = resultLoadFw.ArrayFw;
                                // Set before the header is sent, because the device's replies
                                // arrive in UpdateLoadFwDevice, which needs the image and the
                                // version.
                                _loadingFw = _releaseFw;
                                // The header (version, length, CRC, time) starts the exchange, and
                                // the device's answers come back through the UpdateLoadFw event.
                                BluetoothService.SendReleaseFw(_deviceBle, _releaseFw.VersionFw, _releaseFw.LenghtFw, _releaseFw.CrcFw,
                                    _releaseFw.TimeT);
                                App.LoggingService.Info("Start ReleaseFw");
                            }
                            else
                            {
                                App.LoggingService.Error($"Load error: {resultLoadFw?.Message ?? "NULL"}");
                                ManagerUserDialogs.UserDialogsInstanceAlert("Error when installing the software.", Resource.AGResources.StringError);
                                vwLoading.IsVisible = false;
                            }
                        }
                    }, tokenSourceCheckFw.Token, TaskContinuationOptions.None, uiTaskScheduler);
                }
            };
            bUpdateBeta.TextButton = Resource.AGResources.StringDownloadAndInstall.ToUpper();
            // Same flow as the release button, but it first asks for confirmation and proceeds
            // only on an affirmative answer.
            bUpdateBeta.callback = () =>
            {
                if (_betaFw != null && !_betaFw.IsError)
                {
                    ManagerUserDialogs.GetConfirmConfig(Resource.AGResources.StringAreYouSure, Resource.AGResources.StringYes, Resource.AGResources.StringNo, (setBeta) =>
                    {
                        if (setBeta)
                        {
                            vwLoading.SetProgressBar(Resource.AGResources.StringDownloadFirmware);
                            vwLoading.IsVisible = true;
                            _loaderFw.LoadFw(TypeComand.REQUEST_FW_BETA, _betaFw, tokenSourceCheckFw.Token).ContinueWith((resLoadFw) =>
                            {
                                if (_isConnect)
                                {
                                    ResultLoadFw resultLoadFw = resLoadFw.Result;
                                    if (resultLoadFw != null && !resultLoadFw.IsError)
                                    {
                                        _loadingArrayFw = resultLoadFw.ArrayFw;
                                        _loadingFw = _betaFw;
                                        BluetoothService.SendBetaFw(_deviceBle, _betaFw.VersionFw, _betaFw.LenghtFw,
                                            _betaFw.CrcFw, _betaFw.TimeT);
                                        App.LoggingService.Info("Start BetaFw");
                                    }
                                    else
                                    {
                                        App.LoggingService.Error($"Load error: {resultLoadFw?.Message ?? "NULL"}");
                                        ManagerUserDialogs.UserDialogsInstanceAlert("Error when installing the software.", Resource.AGResources.StringError);
                                        vwLoading.IsVisible = false;
                                    }
                                }
                            }, tokenSourceCheckFw.Token, TaskContinuationOptions.None, uiTaskScheduler);
                        }
                    });
                }
            };
        }

        /// <summary>
        /// CheckUpdateFw runs after base.Init because it reads _individualSensorSettings. Without a
        /// connect-event manager, no progress or reconnect events reach this page.
        /// </summary>
        internal override void Init(BaseDeviceBle deviceBle, IndividualSensorSettings individualSensorSettings)
        {
            base.Init(deviceBle, individualSensorSettings);
            CheckUpdateFw();
            ManagerConnectEvent managerConnectEvent = BluetoothService.GetManagerConnectEvent(deviceBle);
            if (managerConnectEvent != null)
            {
                managerConnectEvent.UpdateFormConfig += UpdateConfigForm;
                managerConnectEvent.UpdateLoadFw += UpdateLoadFwDevice;
            }
        }
        #region Event
        private void UpdateConfigForm(object sender, UpdateConnectEventArgs e)
        {
            // _isConnect is the flag both download continuations and UpdateLoadFwDevice test
            // before doing anything.
            _isConnect = e.IsConnect;
            if (_isConnect)
            {
                vwLoading.IsVisible = false;
                if (_isResetDevice)
                {
                    // Install success is judged only here, after the reset. It needs both the
                    // prefix (compared as a string) and the number reported by the reconnected
                    // device to equal those of the loaded firmware.
                    if (_individualSensorSettings.prefixFW.ToString() == _loadingFw.PrefixFW && _individualSensorSettings.numberFW == _loadingFw.NumberFW)
                    {
                        ManagerUserDialogs.UserDialogsInstanceAlert(Resource.AGResources.StringFremwareInstalledSuccessfully);
                        App.LoggingService.Info(Resource.AGResources.StringFremwareInstalledSuccessfully);
                    }
                    else
                    {
                        ManagerUserDialogs.UserDialogsInstanceAlert(Resource.AGResources.StringFirmwareInstallationError);
                        App.LoggingService.Error(Resource.AGResources.StringFirmwareInstallationError);
                    }
                    // Cleared so later reconnects do not repeat the verdict.
                    _isResetDevice = false;
                }
            }
            else if (!_isResetDevice)
            {
                // A disconnect that was not caused by the reset shows a connecting indicator.
                // During the reset, the overlay keeps the installation-complete indicator instead.
                vwLoading.SetActivityIndicator(Resource.AGResources.StringConnectToTKLS);
                vwLoading.IsVisible = true;
            }
        }
        /// <summary>
        /// Each event is the device's reply to the previous header or piece, so the transfer
        /// advances only as fast as replies arrive.
        /// </summary>
        private void UpdateLoadFwDevice(object sender, UpdateLoadFwEventArgs e)
        {
            if (_isConnect)
            {
                LoadFwToDeviceResult loadFwResult = e.LoadFwResult;
                if (loadFwResult.ELoaderCmd == ELoaderCmd.RspSuccess)
                {
                    int offsetStepFw = loadFwResult.OffsetStepFw;
                    // The device supplies the offset. Any offset below the image length means more
                    // data is needed, and SendPieceFw receives the whole array plus that offset.
                    if (offsetStepFw < _loadingArrayFw.Length)
                    {
                        BluetoothService.SendPieceFw(_deviceBle, loadFwResult.ModeReadWrite, _loadingFw.VersionFw, offsetStepFw, _loadingArrayFw);
                        // The arithmetic is integer before the conversion to double, so the
                        // percentage is truncated. For example, offset 1500 of 4096 bytes gives
                        // 150000 / 4096 = 36.
                        double value = offsetStepFw * 100 / _loadingArrayFw.Length;
                        vwLoading.SetProgressBar(value);
                        App.LoggingService.Info($"Loaded fw: {value:f0}%");
                    }
                    else
                    {
                        // An offset equal to or beyond the length means the whole image was
                        // accepted, so the device is told to reset and the flag is set for
                        // UpdateConfigForm.
                        vwLoading.SetActivityIndicator(Resource.AGResources.StringFirmwareInstallationComplete);
                        BluetoothService.ResetDevice(_deviceBle);
                        _isResetDevice = true;
                        App.LoggingService.Info("Loaded fw: 100%. ResetDevice.");
                    }
                }
                else
                {
                    // Any non-success reply ends the transfer, and the enum name is shown to the
                    // user as the message.
                    string error = loadFwResult.ELoaderCmd.ToString();
                    ManagerUserDialogs.UserDialogsInstanceAlert(error, Resource.AGResources.StringError);
                    vwLoading.IsVisible = false;
                    App.LoggingService.Error($"Load fw error: {error}");
                }

            }
        }
        #endregion
        #region Private
        private void CheckUpdateFw()
        {
            // Shows the checking spinner in the loading group and hides the version list until
            // results arrive.
            lLoadFw.Text = Resource.AGResources.StringCheckingNewFirmware;
            aiLoadFw.IsVisible = true;
            gLoadFw.IsVisible = true;
            gListFw.IsVisible = false;
            TaskScheduler uiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            _loaderFw.CheckFw(_individualSensorSettings.GetStringNumberFW(), tokenSourceCheckFw.Token).ContinueWith((resCheckFw) =>
            {
                // This stays true only when each of release and beta is either missing or failed
                // with a server error. A non-server error on either counts as a reply, so no retry
                // is offered.
                bool isError = true;
                // A null overall result leaves both entries null, and each is then logged and
                // hidden below.
                ResultCheckAllFw resultCheckAllFw = resCheckFw.Result;
                _releaseFw = resultCheckAllFw?.ReleaseFw;
                _betaFw = resultCheckAllFw?.BetaFw;
                if (_releaseFw != null)
                {
                    if (_releaseFw.IsError)
                    {
                        App.LoggingService.Error($"Release fw: {_releaseFw.Message}");
                        if (!_releaseFw.IsErrorServer)
                            isError = false;
                        gReleaseFw.IsVisible = false;
                    }
                    else
                    {
                        lVersionReleaseFw.Text = _releaseFw.VersionFw;
                        isError = false;
                        gReleaseFw.IsVisible = true;
                    }
                }
                else
                {
                    App.LoggingService.Error("Release fw NULL");
                    gReleaseFw.IsVisible = false;
                }
                if (_betaFw != null)
                {
                    if (_betaFw.IsError)
                    {
                        App.LoggingService.Error($"Beta fw: {_betaFw.Message}");
                        if (!_betaFw.IsErrorServer)
                            isError = false;
                        gBetaFw.IsVisible = false;
                    }
                    else
                    {
                        lVersionBetaFw.Text = _betaFw.VersionFw;
                        isError = false;
                        gBetaFw.IsVisible = true;
                    }
                }
                else
                {
                    App.LoggingService.Error("Beta fw NULL");
                    gBetaFw.IsVisible = false;
                }

                if (isError)
                {
                    // A false answer from the dialog reruns the whole check, which resets the
                    // spinner and labels.
                    ManagerUserDialogs.GetConfirmConfig(Resource.AGResources.StringNoConnectionServer, Resource.AGResources.StringOK, Resource.AGResources.StringRepeat, (noRepeat) =>
                    {
                        if (!noRepeat)
                            CheckUpdateFw();
                    });
                }
                // This runs without waiting for the dialog. With neither version visible, the
                // spinner stops and the failure text stays in the loading group; otherwise the
                // version list replaces it.
                if ((!gReleaseFw.IsVisible) && (!gBetaFw.IsVisible))
                {
                    aiLoadFw.IsVisible = false;
                    lLoadFw.Text = Resource.AGResources.StringFirmwareLoadingFailed;
                }
                else
                {
                    gLoadFw.IsVisible = false;
                    gListFw.IsVisible = true;
                }
            }, tokenSourceCheckFw.Token, TaskContinuationOptions.None, uiTaskScheduler);
        }

        #endregion

        public override void Dispose()
        {
            // The guard makes repeated Dispose calls do nothing.
            if (!_disposable)
            {
                _disposable = true;
                // The same manager lookup as in Init, so both handlers are detached from the
                // object they were attached to.
                ManagerConnectEvent managerConnectEvent = BluetoothService.GetManagerConnectEvent(_deviceBle);
                if (managerConnectEvent != null)
                {
                    managerConnectEvent.UpdateFormConfig -= UpdateConfigForm;
                    managerConnectEvent.UpdateLoadFw -= UpdateLoadFwDevice;
                }

                // Stops the pending check or download continuations from running after the page is
                // gone.
                tokenSourceCheckFw.Cancel();
            }
        }
    }
}
