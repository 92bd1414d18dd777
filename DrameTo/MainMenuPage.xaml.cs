/*
 * Builds a side menu whose Support, Settings and About entries push pages onto the navigation
 * stack, and whose NFC entry starts a sensor session through NfcTkwlService. NFC results arrive as
 * events from the manager returned by NfcTkwlService.Init. A ReadAllEeprom update records the
 * sensor's serial and its saved individual settings in fields, then offers password or mode
 * changes through dialogs that call back into NfcTkwlService. Write results and password errors
 * come back through further handlers that reuse those fields, so _serialNameNfc and
 * _individualSettingsNfc must be set by a read or by SetDstConfigure before such an event arrives.
 * ShowMenuPage allows one pushed page at a time and disposes it when the page beneath reappears.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DrameTo.Resource;
using DrameTo.Classes;

using XamarinLibrary;
using XamarinLibrary.Dependency;

using Acr.UserDialogs;
using System.Timers;
using XamarinLibraryTkls;
using XamarinLibraryTkls.CoreTkls.Classes;
using Rg.Plugins.Popup.Extensions;
using XamarinLibraryNfc.CoreTkwl;
using DrameTo.PopupPages;
using System.Threading.Tasks;
using DrameTo.MainMenu;
using Xamarin.Essentials;

namespace DrameTo
{
	using TklsConsts = XamarinLibraryTkls.CoreTkls.Consts.TklsConsts;
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainMenuPage : ContentPage
	{
		/// <summary>
		/// Null when the page is built with the parameterless constructor; every use is guarded,
		/// and the page then navigates with its own Navigation instead.
		/// </summary>
		MainPageTkls MasterDetail;

		/// <summary>
		/// Page most recently pushed by ShowMenuPage; while it is non-null, further menu taps are
		/// ignored, and it is disposed and cleared when the page under it appears again.
		/// </summary>
		BaseContentPage _lastCallPage = null;

		/// <summary>
		/// Settings of the sensor the current NFC session works with, paired with _serialNameNfc;
		/// filled by a ReadAllEeprom event or by SetDstConfigure, then read and saved by the
		/// password and write-result handlers.
		/// </summary>
		IndividualSensorSettings _individualSettingsNfc;
		/// <summary>
		/// Non-null while the reset-password popup is open, which keeps the lost-password action
		/// from opening a second one.
		/// </summary>
		ResetPassworNfcPage _resetPassworNfcPage;
		string _serialNameNfc;

        /// <summary>
        /// Returned by NfcTkwlService.Init; its IsSupported flag decides whether the NFC handlers
        /// are attached and whether SetDstConfigure does anything.
        /// </summary>
        private ManagerNfcEvent _managerNfcEvent;

        /// <summary>
        /// Raised with the sensor's serial once a successful write leaves it in НАСТРОЕННЫЙ; being
        /// internal, only code in the same assembly can subscribe.
        /// </summary>
        internal EventHandler<ConfigureNfcArgs> SuccessConfigureNfc;

        /// <summary>
        /// Leaves MasterDetail null, so pushes go through this page's own Navigation and no flyout
        /// is closed.
        /// </summary>
        public MainMenuPage()
		{
			InitializeComponent();

			InitControl();
		}
		/// <summary>
		/// Keeps the host so that menu taps and NFC listening can close its flyout and push onto
		/// its detail stack.
		/// </summary>
		public MainMenuPage (MainPageTkls MasterDetail)
		{
			InitializeComponent ();

			this.MasterDetail = MasterDetail;

			InitControl( );
		}

        /// <summary>
        /// Starts a mode write to НАСТРОЕННЫЙ for a sensor chosen by serial rather than by a tag
        /// read, using the password saved for that serial; nothing happens when NFC is unsupported.
        /// The outcome comes back through the result and password-error handlers, which rely on the
        /// fields set here.
        /// </summary>
        internal void SetDstConfigure(string serialName)
        {
            if (_managerNfcEvent.IsSupported)
            {
                _serialNameNfc = serialName;
                _individualSettingsNfc = SettingsClass.GetIndividualSensorSettings(_serialNameNfc);
                // чтобы убедиться, что это тот, что нужен
                NfcTkwlService.WriteMode(_individualSettingsNfc.password, TklsConsts.StatusWirelessSensor.НАСТРОЕННЫЙ);
            }
        }
		#region Control
		/// <summary>
		/// Must run after InitializeComponent, because it sets text and commands on the XAML-named
		/// views; it also registers the listening callback and the NFC handlers once per page
		/// instance.
		/// </summary>
		void InitControl()
        {
            lNFC.Text = AGResources.StringSensorActivationNfc.ToUpper();
            lSupport.Text = AGResources.StringSupport.ToUpper();
            lSettings.Text = AGResources.StringSettings.ToUpper();
            lAbout.Text = AGResources.StringAbout.ToUpper();

            // While listening, the NFC entry is disabled and tinted with the NfcDisable resource,
            // so a second tap cannot start another session; it is enabled and tinted with
            // TextColor again when listening stops.
            _managerNfcEvent = NfcTkwlService.Init((isListening)=>
            {
                if (isListening)
                {
                    vctNFC.IsEnabled = false;
                    lNFC.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["NfcDisable"];
                    // Закрываем меню
                    if (MasterDetail != null) MasterDetail.IsPresented = false;
                }
                else
                {
                    vctNFC.IsEnabled = true;
                    lNFC.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TextColor"];
                }
            });
            // Handlers are attached only on supported devices; otherwise the NFC entry stays
            // disabled for the page's lifetime, and none of the handlers below run.
            if (_managerNfcEvent.IsSupported)
            {
                _managerNfcEvent.UpdateNfcTkwlEeprom += ManagerNfcEvent_UpdateNfcTkwlEeprom;
                _managerNfcEvent.ResultWriteConfig += ManagerNfcEvent_ResultWriteConfig;
                _managerNfcEvent.ErrorPasswordConfig += ManagerNfcEvent_ErrorPasswordConfig;
                _managerNfcEvent.TagOperationError += ManagerNfcEvent_TagOperationError;
                _managerNfcEvent.ParsePacketError += ManagerNfcEvent_ParsePacketError;
            }
            else
            {
                vctNFC.IsEnabled = false;
                lNFC.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["NfcDisable"];
            }

            vctSupport.Command = new Command(() => { ShowMenuPage(new SupportPage()); });
            // Init is called before the push, so the settings page is set up before it appears.
            vctSettings.Command = new Command(() => { 
                SettingsPage settingsPage = new SettingsPage();
                settingsPage.Init();
                ShowMenuPage(settingsPage); 
            });
            // When Start returns false, no session begins and the user only gets a toast asking to
            // activate NFC.
            vctNFC.Command = new Command(() =>
            {
                if (!NfcTkwlService.Start())
                {
#pragma warning disable CS0612 // Тип или член устарел
                    DependencyService.Get<IManagerToast>(DependencyFetchTarget.GlobalInstance).Toast(AGResources.StringActivateNFC);
#pragma warning restore CS0612 // Тип или член устарел
                }
            });
            vctAbout.Command = new Command(() => { ShowMenuPage(new AboutPage()); });
        }

        /// <summary>
        /// Shows the name of the failing loader command as an error alert; no retry is offered.
        /// </summary>
        private void ManagerNfcEvent_ParsePacketError(object sender, PacketErrorArgs e)
        {
            ManagerUserDialogs.UserDialogsInstanceAlert(e.ELoaderCmd.ToString(), AGResources.StringError);
        }

        /// <summary>
        /// Logs the tag error and asks whether to try again; Repeat is called only on a yes.
        /// </summary>
        private void ManagerNfcEvent_TagOperationError(object sender, NfcTkwlArgs e)
        {
             _=App.LoggingService.Error($"TagOperationError: {e.MessageError}");
            ManagerUserDialogs.GetConfirmConfig(AGResources.StringFailedAttempt, $"{ AGResources.StringRepeat}?", AGResources.StringYes, AGResources.StringCancel, (isYes) =>
            {
                if (isYes)  NfcTkwlService.Repeat();
            });

        }
        /// <summary>
        /// Handles the outcome of a password check. On success the password the sensor reported is
        /// kept: if it still equals RequestWirelessSensor.PassConfig the user must choose a new
        /// one, otherwise it is saved for this serial. On failure the saved password is reset to
        /// PassConfig, and the user is asked for the real one, with a lost-password action that
        /// opens the reset popup.
        /// </summary>
        private void ManagerNfcEvent_ErrorPasswordConfig(object sender, NfcTkwlArgs e)
        {
            if (e.IsSuccess)
            {
                string pass = e.NfcDeviceParam.CurrentPass; // запоминаем пароль
                // Example: a sensor still on PassConfig leads to this prompt; a ten-character
                // password other than PassConfig is then written with WritePasswordMode.
                if (pass == RequestWirelessSensor.PassConfig) // пароль нужно менять
                {
                    ManagerUserDialogs.GetPromptConfigPassword(AGResources.StringChangePassword, AGResources.StringOK, AGResources.StringCancel, string.Empty, InputType.Password, 8, (promptResult) =>
                    {
                        if (promptResult.Ok)
                        {
                            string _passText = promptResult.Text;
                            // Checks run in order: empty or shorter than 8 characters first, then
                            // equal to PassConfig; either case shows an alert and returns without
                            // writing, so the sensor keeps its old password.
                            if (string.IsNullOrEmpty(_passText) || _passText.Length < 8)
                            {
                                ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringShortPassword, AGResources.StringError);
                                return;
                            }
                            else
                            {
                                if (_passText == RequestWirelessSensor.PassConfig)
                                {
                                    ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringTesttestPasswordCannotBeUsed, AGResources.StringError);
                                    return;
                                }
                            }
                            // Passes the sensor's current StateAirSensor, so only the password
                            // changes and the mode stays as read.
                            NfcTkwlService.WritePasswordMode(_passText, e.NfcDeviceParam.StateAirSensor);
                        }
                    });
                } 
                else 
                { 
                    // сохраняем текущий пароль, которым записали
                    _individualSettingsNfc.password = pass;
                    SettingsClass.SaveIndividualSensorSettings(_serialNameNfc, _individualSettingsNfc);
                }
            } 
            else
            {
                // Saved before the prompt, so if the user cancels, PassConfig remains the stored
                // password for this serial.
                _individualSettingsNfc.password = RequestWirelessSensor.PassConfig;
                SettingsClass.SaveIndividualSensorSettings(_serialNameNfc, _individualSettingsNfc);
                
		        ManagerUserDialogs.GetPromptConfigPassword( AGResources.StringEnterSensorPassword, 
                                                            AGResources.StringOK, 
                                                            AGResources.StringCancel, 
                                                            string.Empty,
                                                            AGResources.StringLostYourPassword, 8,
                                                            (isOk,text) =>
		                                                        {
			                                                        // On OK the mode write is retried with the typed
			                                                        // password and the sensor's current state, after the
			                                                        // same two checks as the new-password prompt.
			                                                        if (isOk) // пользователь нажав на кнопку
			                                                        {
				                                                        string _passText = text;
				                                                        if (string.IsNullOrEmpty(_passText) || _passText.Length < 8)
				                                                        {
					                                                        ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringShortPassword, AGResources.StringError);
					                                                        return;
				                                                        }
                                                                        else
                                                                        {
                                                                            if (_passText == RequestWirelessSensor.PassConfig)
                                                                            {
                                                                                ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringTesttestPasswordCannotBeUsed, AGResources.StringError);
                                                                                return;
                                                                            }
                                                                        }
                                                                        NfcTkwlService.WriteMode(_passText, e.NfcDeviceParam.StateAirSensor);
			                                                        }
		                                                        },
		                                                        () =>
		                                                        {
			                                                        // вызываем экран со сбросом пароля
			                                                        if (_resetPassworNfcPage == null)
			                                                        {
				                                                        // A failed push, a thrown exception and a normal
				                                                        // ClosePopup all dispose the popup and clear the
				                                                        // field, so a later lost-password tap can create a
				                                                        // fresh one.
				                                                        try
				                                                        {
					                                                        _resetPassworNfcPage = new ResetPassworNfcPage();
					                                                        _resetPassworNfcPage.Init(_serialNameNfc, _individualSettingsNfc);
					                                                        // закрываем последний всплывающий диалог
					                                                        _resetPassworNfcPage.ClosePopup += (_sender, _e) =>
					                                                        {
						                                                        _resetPassworNfcPage.Dispose();
						                                                        _resetPassworNfcPage = null;
					                                                        };

					                                                        // The continuation runs on the current
					                                                        // synchronization context, so the popup is disposed
					                                                        // and cleared in the same context that opened it.
					                                                        Navigation.PushPopupAsync(_resetPassworNfcPage).ContinueWith((resPush) =>
					                                                        {
						                                                        var exc = resPush?.Exception;
						                                                        if (exc != null)
						                                                        {
							                                                        _resetPassworNfcPage.Dispose();
							                                                        _resetPassworNfcPage = null;
							                                                        _=App.LoggingService.Error($"ResetPassworNfcPage: {exc.Message}");
						                                                        }

					                                                        }, TaskScheduler.FromCurrentSynchronizationContext());
				                                                        }
				                                                        catch (Exception ex)
				                                                        {
					                                                        _resetPassworNfcPage?.Dispose();
					                                                        _resetPassworNfcPage = null;
                                                             _=App.LoggingService.Error($"ResetPassworNfcPage: {ex.Message}");
				                                                        }
			                                                        }
		                                                        });
            }
        }

        /// <summary>
        /// Handles the result of a mode write or a password write; a failure only shows an alert
        /// and leaves the saved password unchanged.
        /// </summary>
        private void ManagerNfcEvent_ResultWriteConfig(object sender, NfcTkwlArgs e)
        {
            if (e.IsSuccess)
            {
                // The password the sensor keeps is saved: after a mode write the one that was used, after a
                // password write the new one. SuccessConfigureNfc is raised only when the target state is
                // configuration mode.
                // сохраняем новый пароль
                _individualSettingsNfc.password = e.NfcDeviceParam.NewPassStr;
                SettingsClass.SaveIndividualSensorSettings(_serialNameNfc, _individualSettingsNfc);
                // ЗАПИСЬ and ЗАПИСЬ_ПАРОЛЯ raise the event under the same state check; any other
                // command type only saves the password.
                if (e.TypeCommnad == NfcTkwIlteration.ЗАПИСЬ)
                {
                    if (e.NfcDeviceParam.StateAirSensor == TklsConsts.StatusWirelessSensor.НАСТРОЕННЫЙ)
                    {
                        SuccessConfigureNfc?.Invoke(this, new ConfigureNfcArgs(_serialNameNfc));
                    }
                }
                else if (e.TypeCommnad == NfcTkwIlteration.ЗАПИСЬ_ПАРОЛЯ)
                {
                    if (e.NfcDeviceParam.StateAirSensor == TklsConsts.StatusWirelessSensor.НАСТРОЕННЫЙ)
                    {
                        SuccessConfigureNfc?.Invoke(this, new ConfigureNfcArgs(_serialNameNfc));
                    }
                }
            }
            else
            {
                ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringAnErrorOccuredWhenSavingSettings, AGResources.StringSavingParameters);
            }
        }

        /// <summary>
        /// Starts a tag session: every EEPROM update is logged, only a ReadAllEeprom result drives
        /// the dialogs, and any other command is shown by name in an alert. The serial and its
        /// saved settings are loaded into the fields first; each option below reads
        /// _individualSettingsNfc when tapped, so it writes with the password held in that field at
        /// that moment.
        /// </summary>
        private void ManagerNfcEvent_UpdateNfcTkwlEeprom(object sender, NfcTkwlEeprom e)
        {
             _=App.LoggingService.Info(e.ToString());
            if (e.ELoaderCmd == TklsConsts.ELoaderCmd.ReadAllEeprom)
            {
                _serialNameNfc = e.SerialName;

                _individualSettingsNfc = SettingsClass.GetIndividualSensorSettings(_serialNameNfc);// получаем сохраненные настройки

                // Each state gets its own prompt: factory settings force a new password, while
                // ИДЕТ_РАБОТА, ОПУЩЕННЫЙ and НАСТРОЕННЫЙ each offer the other two states; a state
                // outside these four shows nothing.
                if ( e.State == TklsConsts.StatusWirelessSensor.ПОСТАВЛЕНЫ_ЗАВОДСКИЕ_НАСТРОЙКИ ) // на сенсоре заводские настройки
                {
                    // заменим пароль
                    _individualSettingsNfc.password = RequestWirelessSensor.PassConfig; // и начнем с него
                    // Saved before prompting, so the stored password still matches the sensor if
                    // the user cancels the prompt.
                    SettingsClass.SaveIndividualSensorSettings(_serialNameNfc, _individualSettingsNfc);

                    // предложим его поменять
                    ManagerUserDialogs.GetPromptConfigPassword($"{_serialNameNfc}. {AGResources.StringChangePassword}", AGResources.StringOK, AGResources.StringCancel, string.Empty, InputType.Password, 8, (promptResult) =>
                    {
                        if (promptResult.Ok)
                        {
                            string _passText = promptResult.Text;
                            if (string.IsNullOrEmpty(_passText) || _passText.Length < 8)
                            {
                                ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringShortPassword, AGResources.StringError);
                                return;
                            }
                            else
                            {
                                if (_passText == RequestWirelessSensor.PassConfig)
                                {
                                    ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringTesttestPasswordCannotBeUsed, AGResources.StringError);
                                    return;
                                }
                            }
                            // The new password and the НАСТРОЕННЫЙ state are written together; the
                            // outcome arrives through the manager's result events.
                            NfcTkwlService.WritePasswordMode(_passText, TklsConsts.StatusWirelessSensor.НАСТРОЕННЫЙ);
                        }
                    });
                }

                else if (e.State == TklsConsts.StatusWirelessSensor.ИДЕТ_РАБОТА)
                {
                    // Example: a sensor in ИДЕТ_РАБОТА is offered НАСТРОЕННЫЙ and ОПУЩЕННЫЙ, and
                    // the chosen one is written with the saved password; Cancel writes nothing.
                    List<ActionSheetOption> listSensorPut = new List<ActionSheetOption>();
                    listSensorPut.Add(new ActionSheetOption(AGResources.StringPutSensorConfigurationMode, () => 
                    { 
                        NfcTkwlService.WriteMode(_individualSettingsNfc.password, TklsConsts.StatusWirelessSensor.НАСТРОЕННЫЙ); 
                    }));
                    listSensorPut.Add(new ActionSheetOption(AGResources.StringPutSensorStorageMode, () => 
                    { 
                        NfcTkwlService.WriteMode(_individualSettingsNfc.password, TklsConsts.StatusWirelessSensor.ОПУЩЕННЫЙ); 
                    }));
                    ManagerUserDialogs.GetActionSheet($"{_serialNameNfc}. {AGResources.StringSensorInOperationMode}", string.Empty, AGResources.StringCancel, listSensorPut);
                }
                else if (e.State == TklsConsts.StatusWirelessSensor.ОПУЩЕННЫЙ)
                {
                    List<ActionSheetOption> listSensorPut = new List<ActionSheetOption>();
                    listSensorPut.Add(new ActionSheetOption(AGResources.StringPutSensorOperationMode, () => 
                    { 
                        NfcTkwlService.WriteMode(_individualSettingsNfc.password, TklsConsts.StatusWirelessSensor.ИДЕТ_РАБОТА); 
                    }));
                    listSensorPut.Add(new ActionSheetOption(AGResources.StringPutSensorConfigurationMode, () => 
                    { 
                        NfcTkwlService.WriteMode(_individualSettingsNfc.password, TklsConsts.StatusWirelessSensor.НАСТРОЕННЫЙ); 
                    }));
                    ManagerUserDialogs.GetActionSheet($"{_serialNameNfc}. {AGResources.StringSensorInStorageMode}", string.Empty, AGResources.StringCancel, listSensorPut);
                }
                else if (e.State == TklsConsts.StatusWirelessSensor.НАСТРОЕННЫЙ) 
                {
                    List<ActionSheetOption> listSensorPut = new List<ActionSheetOption>();
                    listSensorPut.Add(new ActionSheetOption(AGResources.StringPutSensorOperationMode, () => 
                    { 
                        NfcTkwlService.WriteMode(_individualSettingsNfc.password, TklsConsts.StatusWirelessSensor.ИДЕТ_РАБОТА); 
                    }));
                    listSensorPut.Add(new ActionSheetOption(AGResources.StringPutSensorStorageMode, () => 
                    { 
                        NfcTkwlService.WriteMode(_individualSettingsNfc.password, TklsConsts.StatusWirelessSensor.ОПУЩЕННЫЙ); 
                    }));
                    ManagerUserDialogs.GetActionSheet($"{_serialNameNfc}. {AGResources.StringSensorInConfigurationMode}", string.Empty, AGResources.StringCancel, listSensorPut);
                }
			}
			else
			{
				// Called with no title argument, so only the command name is shown.
				ManagerUserDialogs.UserDialogsInstanceAlert(e.ELoaderCmd.ToString());
			}
		}

		/// <summary>
		/// Pushes a menu page only when no earlier one is still tracked, so repeated taps cannot
		/// stack pages. Before the push, an Appearing handler is hooked on the current top page;
		/// that page appears again when the user goes back, and the handler then disposes
		/// contentPage. With a host, the flyout is closed and its swipe gesture is turned off until
		/// then.
		/// </summary>
		void ShowMenuPage(BaseContentPage contentPage)
		{
			if (_lastCallPage == null)
			{
				_lastCallPage = contentPage;

				if (MasterDetail != null)
				{
					// The handler is attached before PushAsync, because after the push Last()
					// would return contentPage instead of the page under it.
					MasterDetail.Detail.Navigation.NavigationStack.Last().Appearing += LastStackPage_Appearing;
					MasterDetail.IsGestureEnabled = false;
					MasterDetail.IsPresented = false;
					// Push failures are only logged, in a continuation on the current
					// synchronization context.
					MasterDetail.Detail.Navigation.PushAsync(contentPage).ContinueWith((resPush) =>
					{
						var e = resPush?.Exception;
						if (e != null)
						{
                         _=App.LoggingService.Error(e.Message);
						}

					 }, TaskScheduler.FromCurrentSynchronizationContext());
				}
				else
				{
					// Without a host, the same hook-then-push order is used on this page's own
					// navigation stack.
					Navigation.NavigationStack.Last().Appearing += LastStackPage_Appearing;
					Navigation.PushAsync(contentPage).ContinueWith((resPush) =>
					{
						var e = resPush?.Exception;
						if (e != null)
						{
                            _=App.LoggingService.Error(e.Message);
						}

					},TaskScheduler.FromCurrentSynchronizationContext());
				}
			}
		}
		/// <summary>
		/// Unsubscribes first, so the handler runs once per push; it then re-enables the gesture
		/// and disposes the tracked page, which lets ShowMenuPage accept the next tap.
		/// </summary>
		void LastStackPage_Appearing(object sender,EventArgs e)
		{
			(sender as Page).Appearing -= LastStackPage_Appearing;

			// разрешим жест обратно
			if (MasterDetail != null)
			{
				MasterDetail.IsGestureEnabled = true;
			}

			// убираем последний контрол
			if (_lastCallPage != null)
			{
				_lastCallPage.Dispose();
				_lastCallPage = null;
			}

		}
		#endregion

	}
}
