/*
 * Shows the Bluetooth devices found by scanning, keeps a busy indicator with rotating search text
 * visible while the list is empty, and opens a detail page for a chosen device. The constructor
 * creates deviceList and passes it, with InitForm as a state callback, to BluetoothService.Init,
 * which fills it. Each list change runs DeviceList_CollectionChanged, which toggles the busy grid.
 * A detail page opens either when a row is tapped or when the main menu raises an NFC
 * configuration event for a device whose NameLLS matches. Both paths set _childCarouselPage, and
 * while it is non-null neither opens another page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

using Plugin;


using XamarinLibraryTkls;
using XamarinLibraryTkls.Events;
using XamarinLibraryTkls.Devices;

using DrameTo.Resource;
using DrameTo.Classes;

using Plugin.BLE.Abstractions.Contracts;

using XamarinLibrary;
using XamarinCustomRenderers;


namespace DrameTo
{    
    /// <summary>
    /// Список устройств, найденных при сканировании
    /// </summary>
    public partial class ListBleDevicesPage : BaseContentPage
    {
        //***************************************************************
        // поля
        //***************************************************************

        private string[] arraySearch = null;        
        /// <summary>
        /// Index into arraySearch; InitForm advances it modulo the array length, so with three
        /// strings it cycles 0, 1, 2, 0.
        /// </summary>
        private int idxSearch = 0;

        //***************************************************************
        // свойства
        //***************************************************************

        public ObservableCollection<BaseDeviceBle> deviceList { set; get; }

        //***************************************************************
        // конструктор
        //***************************************************************

        public ListBleDevicesPage(MainMenuPage mainMenuPage)
        {          
            InitializeComponent();

            // сканировать устройства
            deviceList = new ObservableCollection<BaseDeviceBle>();
            // Subscribed before the list is handed to BluetoothService.Init, so additions made
            // through the service raise the handler from the start.
            deviceList.CollectionChanged += DeviceList_CollectionChanged;

            // всегда первая загрузка!!!!!!!
            listView.BindingContext = this;

            // Three upper-cased search captions; InitForm shows the next one on each callback
            // while Bluetooth is on.
            arraySearch = new string[] { AGResources.StringSearch1.ToUpper(),
                                         AGResources.StringSearch2.ToUpper(),
                                         AGResources.StringSearch3.ToUpper() };
            idxSearch = 0;
            labelActivity.Text = arraySearch[idxSearch];

            // Настройки опрашиваемых сенсоров
            var allIndividualSensorSettings = SettingsClass.GetIndividualSensorSettings();

            // всегда первая загрузка!!!!!!!
            BluetoothService.Init(deviceList, InitForm, allIndividualSensorSettings, 
                (strError) => 
                { 
                    // Service errors are only logged; the page shows nothing to the user for them.
                    App.LoggingService.Error(strError);
                });
            
            try
            {
                // Reading the manufacturer is wrapped in try, so a failure is logged and the
                // constructor still finishes subscribing to NFC events.
                string Manufacturer = Xamarin.Essentials.DeviceInfo.Manufacturer;

                App.LoggingService.Info($"Manufacturer: {Manufacturer}");
            }
            catch (Exception ex)
            {
                App.LoggingService.Error($"Manufacturer: {ex.Message}");
            }

            // события NFC
            mainMenuPage.SuccessConfigureNfc += MainMenuPage_SuccessConfigureNfc;
        }

        /// <summary>
        /// Tracks whether the busy grid is shown, so the handler changes the UI only when the list
        /// switches between empty and non-empty, not on every add or remove.
        /// </summary>
        bool IsVisibleActive = true;

        void DeviceList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {            
            // Example: the first device is added, Count is 1 and the flag is true, so the grid
            // hides and the flag becomes false; a second add does nothing; clearing the list makes
            // Count 0 with the flag false, so the grid returns with the first caption.
            if (deviceList.Count == 0)
            {
                if (!IsVisibleActive)
                {
                    IsVisibleActive = true;
                    activityIndicator.IsRunning = true;
                    idxSearch = 0;
                    labelActivity.Text = arraySearch[idxSearch];
                    gridActivity.IsVisible = true;
                    App.LoggingService.Info("List empty");
                }
            }
            else
            {
                if (IsVisibleActive)
                {
                    IsVisibleActive = false;
                    activityIndicator.IsRunning = false;
                    gridActivity.IsVisible = false;
                    App.LoggingService.Info("Find ok");

                }
            }
        }

        /// <summary>
        /// OnAppearing
        /// </summary>
		protected override void OnAppearing()
        {
            base.OnAppearing();

            // The returned flag only decides whether the disconnect is logged.
            if (BluetoothService.DisconnectAllDevices())
            {
                App.LoggingService.Info($"DisconnectAllDevices");
            }            
		}

        /// <summary>
        /// Чтение карты
        /// </summary>
        /// Событие срабатывает тогда, 
        /// когда обратный вход в приложение и
        /// создается второй ItemBleDevicesPage
        /// 26.06.2020
        private void MainMenuPage_SuccessConfigureNfc(object sender, ConfigureNfcArgs e)
        {
            // While a detail page is recorded, the NFC event is ignored, so a second page is not
            // pushed.
            if (this._childCarouselPage == null)
            {
                var nameLLS = e.NameLLS;

                // The first device with a matching NameLLS is opened and the loop stops; if none
                // matches, nothing happens.
                foreach(var sensor in deviceList)
                {
                    if(sensor.NameLLS == nameLLS)
                    {
                        var pageSensor = new ItemBleDevicesPage();                       

                        pageSensor.Init(sensor);

                        this._childCarouselPage = pageSensor;

                        base.NavigationPushAsync(pageSensor);
                        break;
                    }
                }
            }
        }



        //***************************************************************
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection removes the row highlight.
            listView.SelectedItem = null;

            // Same guard as the NFC path: taps are ignored while a detail page is recorded.
            if (this._childCarouselPage == null)
            {
                BaseDeviceBle selectDeviceLls;

                selectDeviceLls = e.Item as BaseDeviceBle;

                if (selectDeviceLls != null)
                {
                    if(selectDeviceLls.IsConnectable)
                    {
                        // Only DeviceLls is checked for very old firmware; other device types go
                        // straight to the detail page.
                        if (selectDeviceLls is DeviceLls deviceLls)
                        {
                            if (deviceLls.IsVeryOldFirmware)
                            {
                                ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringUpdateSensorFirmware);

                                return;
                            }
                        }             

                        // Recording the page before pushing it makes further taps and NFC events
                        // ignored from this point on.
                        ItemBleDevicesPage pageLls = new ItemBleDevicesPage();
                        
                        pageLls.Init(selectDeviceLls);

                        this._childCarouselPage = pageLls;
                        base.NavigationPushAsync(pageLls);
                    }
                    else
                    {
                        ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringConnectionToSensorDisable);
                       
                        return;
                    }
                }
                else
                {
                    // Reached when the tapped item is not a BaseDeviceBle.
                    App.LoggingService.Error($"ListView_ItemTapped selectDeviceLls null");
                    
                    ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringError);
                }
            }
        }

        /// <summary>
        /// InitFormCallback
        /// </summary>
        private void InitForm(BluetoothState bluetoothState, bool IsEmptyListDev)
        {
            // With Bluetooth on, the list replaces the status grid if the grid is shown, and the
            // caption advances; for example index 2 becomes 3 % 3 = 0.
            if (bluetoothState == BluetoothState.On)
            {
                if (gridStatus.IsVisible)
                {
                    gridView.IsVisible = true;
                    gridStatus.IsVisible = false;
                }

                idxSearch ++;
                idxSearch %= arraySearch.Length;

                labelActivity.Text = arraySearch[idxSearch];
            }
            else
            {
                // Any state other than On shows the disabled message instead of the list and
                // resets the caption to the first search string.
                labelStatus1.Text = $"{AGResources.StringBluetoothDisabled1.ToUpper()}";
                labelStatus2.Text = $"{AGResources.StringBluetoothDisabled2.ToUpper()}";

                gridView.IsVisible = false;
                gridStatus.IsVisible = true;

                idxSearch = 0;

                labelActivity.Text = arraySearch[idxSearch];
            }                        

            App.LoggingService.Info($"[IF] BluetoothState {bluetoothState.ToString()}");            
        }
    }
}
