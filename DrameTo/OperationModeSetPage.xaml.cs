/*
 * Lets the user put a wireless sensor into work or storage mode and writes that choice to the
 * device over Bluetooth. The radio buttons only record the chosen state; the write button asks for
 * confirmation, and then WriteSettings sends that one parameter and shows a loading overlay. Init
 * subscribes to the device's connection events: a write result either returns to the root page or
 * shows an error, and connection updates show or hide the overlay. Dispose removes those
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using TklsConsts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinLibrary;
using XamarinLibraryTkls;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls.DevicesParam;
using XamarinLibraryTkls.Events;
using XamarinLibraryTkls.Resource;

namespace DrameTo
{
	/// <summary>
	/// Установка режима работы tkls
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OperationModeSetPage : BaseContentPage
	{
		/// <summary>
		/// Starts as DstWork to match the XAML, where the work-mode radio button is checked by
		/// default; RadioButton's CheckedChanged does not fire for that initial state.
		/// </summary>
		StatusWirelessSensor _statusWirelessSensor = StatusWirelessSensor.DstWork;
		/// <summary>
		/// Reused for every write; only StateAirSensor is set before it is serialized.
		/// </summary>
		DeviceLlsParam _deviceLlsParam = new DeviceLlsParam();

		public OperationModeSetPage()
		{
			InitializeComponent();
			abWriteSettings.TextButton = Resource.AGResources.StringWriteSettings.ToUpper();
			abWriteSettings.callback = () =>
			{
				// The field is only ever set to DstWork or DstOff, so each click shows one of the
				// two confirmations, each with its own mode text.
				if (_statusWirelessSensor == StatusWirelessSensor.DstWork)
				{
					ManagerUserDialogs.GetConfirmConfig(Resource.AGResources.StringPutSensorOperationMode,
						Resource.AGResources.StringAfterClickingOk, Resource.AGResources.StringOK, Resource.AGResources.StringCancel, isOk =>
						{
							// Cancelling writes nothing and keeps the selected mode.
							if (isOk)
							{
								this.WriteSettings();
							}
						});
				}
				else if (_statusWirelessSensor == StatusWirelessSensor.DstOff)
				{
					ManagerUserDialogs.GetConfirmConfig(Resource.AGResources.StringPutSensorStorageMode,
						Resource.AGResources.StringAfterClickingOk, Resource.AGResources.StringOK, Resource.AGResources.StringCancel, isOk =>
						{
							if (isOk)
							{
								this.WriteSettings();
							}
						});
				}
			};
		}

		internal override void Init(BaseDeviceBle deviceBle, IndividualSensorSettings individualSensorSettings)
		{
			base.Init(deviceBle, individualSensorSettings);
			var managerConnectEvent = BluetoothService.GetManagerConnectEvent(deviceBle);

			// With no connection manager, no handlers are attached, so write results and
			// connection changes never reach this page.
			if (managerConnectEvent != null)
			{
				managerConnectEvent.ResultWriteConfig += ResultWriteSettings;
				managerConnectEvent.UpdateFormConfig += UpdateConfigForm;
			}
		}

		/// <summary>
		/// Результат записи настроек
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ResultWriteSettings(object sender, ResultWriteEventArgs e)
		{
			// Results that arrive while the device is reported disconnected are ignored, and the
			// reconnect overlay stays up.
			if (this._isConnect)
			{
				if (e.IsSuccess)
				{
					Navigation.PopToRootAsync();
				}
				else
				{
					ManagerUserDialogs.UserDialogsInstanceAlert(Resource.AGResources.StringAnErrorOccuredWhenSavingSettings, Resource.AGResources.StringSavingParameters);
				}
				// Hides the saving overlay after either outcome.
				vwLoading.IsVisible = false;
			}
		}

		/// <summary>
		/// обновляем фрайме и проверяем подключение
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UpdateConfigForm(object sender, UpdateConnectEventArgs e)
		{
			// Cached here so ResultWriteSettings can tell whether the device is still connected.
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

		private void rbWorkMode_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			_statusWirelessSensor = StatusWirelessSensor.DstWork;
		}

		private void rbStorageMode_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			_statusWirelessSensor = StatusWirelessSensor.DstOff;
		}

		private void WriteSettings()
		{
			_deviceLlsParam.StateAirSensor = _statusWirelessSensor;
			// The one-item list limits the write to the sensor status parameter, so no other
			// settings are sent.
			BluetoothService.WriteParam(_deviceBle, _deviceLlsParam.GetToWrite(true, new List<byte>() { TKLSConfigConst.PARAM_STATUS_SENSOR_AIR }, _individualSensorSettings.password));
			vwLoading.SetActivityIndicator(Resource.AGResources.StringSavingParameters);
			vwLoading.IsVisible = true;
		}

		public override void Dispose()
		{
			// The flag makes repeat calls do nothing, so the handlers are removed only once.
			if (!_disposable)
			{
				_disposable = true;
				ClearChildPage();
				var managerConnectEvent = BluetoothService.GetManagerConnectEvent(this._deviceBle);

				if (managerConnectEvent != null)
				{
					managerConnectEvent.ResultWriteConfig -= ResultWriteSettings;
					managerConnectEvent.UpdateFormConfig -= UpdateConfigForm;
				}
			}
		}
	}
}
