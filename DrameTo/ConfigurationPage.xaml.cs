/*
 * Shows a sensor's configuration as a list and writes edited values back over Bluetooth. Init
 * picks a configuration object from the firmware prefix, binds it to the list, attaches three
 * connection-event handlers and requests a config read. UpdateConfigForm tracks the connection and
 * refreshes the list from device parameters. The write button sends changes, and
 * ResultWriteSettings or ErrorPasswordConfig reports the outcome. Dispose detaches the same
 * handlers once.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.Settings;
using FFImageLoading.Forms;

using XamarinLibrary;

using XamarinLibraryTkls;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls.Events;
using XamarinLibraryTklsPages;
using DrameTo.ViewModels;
using DrameTo.Resource;
using DrameTo.Classes;

namespace DrameTo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConfigurationPage : BaseContentPage
	{
		#region Private instance properties
		/// <summary>
		/// Holds the list items bound to listView and builds both the write set and the child edit
		/// pages; it is null until Init runs, so the write button and taps depend on Init having
		/// run first.
		/// </summary>
		private LsConfigurationBase _lsConfiguration;

		#endregion

		#region Xamarin Constructor
		public ConfigurationPage()
		{
			InitializeComponent();

			abWriteSettings.TextButton = AGResources.StringWriteSettings.ToUpper();
			abWriteSettings.callback = () =>
			{
				// Write returns null when a check fails; with nothing changed there is nothing to
				// send either. Then no write is issued and the spinner stays hidden.
				var toWrite = _lsConfiguration.Write(_individualSensorSettings);
				if (toWrite != null && !toWrite.NeedUpdateEmpty())
				{
					// The spinner shown here is hidden later by ResultWriteSettings or
					// ErrorPasswordConfig when the device answers.
					BluetoothService.WriteParam(_deviceBle, toWrite.GetToWrite(true, toWrite.NeedUpdate, _individualSensorSettings.password));

					vwLoading.SetActivityIndicator(AGResources.StringSavingParameters);
					vwLoading.IsVisible = true;
				}
			};

			// Starting disconnected makes the device-event handlers ignore results until
			// UpdateConfigForm reports a connection.
			_isConnect = false;
		}

		internal override void Init(BaseDeviceBle deviceBle, IndividualSensorSettings individualSensorSettings)
		{
			base.Init(deviceBle, individualSensorSettings);

            // Any prefix other than the three listed falls back to TKLSConfiguration.
            switch (individualSensorSettings.prefixFW)
            {
                case TklsConsts.TypePrefixFw.AMWL:
                    _lsConfiguration = new AMWLConfiguration(individualSensorSettings);
                    break;
                case TklsConsts.TypePrefixFw.LSWL:
                    _lsConfiguration = new LSWLConfiguration(individualSensorSettings);
                    break;
                case TklsConsts.TypePrefixFw.AGLS:
                    _lsConfiguration = new AGLSConfiguration(individualSensorSettings);
                    break;
                default:
                    _lsConfiguration = new TKLSConfiguration(individualSensorSettings);
                    break;
            }

            listView.BindingContext = _lsConfiguration;

			// This spinner stays visible until UpdateConfigForm reports a connection.
			vwLoading.SetActivityIndicator(AGResources.StringUpdate);
			vwLoading.IsVisible = true;
			var managerConnectEvent = BluetoothService.GetManagerConnectEvent(deviceBle);
			if (managerConnectEvent != null)
			{
				// The handlers are attached before ReadConfig is issued; Dispose detaches exactly
				// these three.
				managerConnectEvent.ErrorPasswordConfig += ErrorPasswordConfig;
				managerConnectEvent.ResultWriteConfig += ResultWriteSettings;
				managerConnectEvent.UpdateFormConfig += UpdateConfigForm;
			}
			BluetoothService.ReadConfig(deviceBle);
		}

		#endregion

		#region Events
		private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			((ListView)sender).SelectedItem = null;

			// Only one child page is opened at a time; a tap while one is set does nothing.
			if (_childEditPage == null)
            {
				if (e.Item is ConfigurationCellItem item)
                {
					_childEditPage = _lsConfiguration.ItemTapped(item, _deviceBle, _individualSensorSettings);
					if(_childEditPage != null)
                    {
						NavigationPushAsync(_childEditPage);
					}
				}
			}
		}
		#region Device events

		private void ErrorPasswordConfig(object sender, ResultWriteEventArgs e)
		{
			// A password failure is shown only while connected; it also hides the spinner shown by
			// the write button.
			if (_isConnect && !e.IsSuccess)
			{
				vwLoading.IsVisible = false;
				ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringInvalidPassword, AGResources.StringError);
			}
		}

		private void ResultWriteSettings(object sender, ResultWriteEventArgs e)
		{
			if (_isConnect)
			{
				if (e.IsSuccess)
				{
					var paramWrote = e.LastDeviceBaseParam;
					bool change = false;
					// Both checks always run, so a write that changed the password and the PIN
					// updates both; the settings are then saved once.
					if (_individualSensorSettings.SetNewPassword(paramWrote))
					{
						change = true;
					}
					if (_individualSensorSettings.SetNewPin(paramWrote))
					{
						change = true;
						BluetoothService.SetPin(_deviceBle.NameLLS, _individualSensorSettings.pin);
					}

					if (change)
					{
						SettingsClass.SaveIndividualSensorSettings(_deviceBle.NameLLS, _individualSensorSettings);
					}
				}

				// The alert appears for both success and failure, but only while connected.
				ManagerUserDialogs.UserDialogsInstanceAlert(e.IsSuccess ? AGResources.StringSettingsHaveBeenSaved : AGResources.StringAnErrorOccuredWhenSavingSettings, AGResources.StringSavingParameters);

				vwLoading.IsVisible = false;
			}
		}

		private void UpdateConfigForm(object sender, UpdateConnectEventArgs e)
		{
			_isConnect = e.IsConnect;
			// An open edit page is told about every connection change, not only reconnects.
			_childEditPage?.UpdateConnect(_isConnect);
			if (_isConnect)
			{
				vwLoading.IsVisible = false;

				// Each reconnect reloads the list from the parameters just read from the device.
				_lsConfiguration.Update(e.DeviceBaseParam);
			}
			else
			{
				vwLoading.IsVisible = true;
				vwLoading.SetActivityIndicator(AGResources.StringConnectToTKLS);
			}
		}
		#endregion
		#endregion

		#region Public method
		public override void Dispose()
		{
			// The flag makes repeated Dispose calls do nothing, so handlers are removed once.
			if (!_disposable)
			{
				_disposable = true;
				ClearChildPage();
				var managerConnectEvent = BluetoothService.GetManagerConnectEvent(_deviceBle);
				if (managerConnectEvent != null)
				{
					managerConnectEvent.ErrorPasswordConfig -= ErrorPasswordConfig;
					managerConnectEvent.ResultWriteConfig -= ResultWriteSettings;
					managerConnectEvent.UpdateFormConfig -= UpdateConfigForm;
				}
			}
		}
		#endregion
	}
}
