/*
 * Reads a password hash from a Bluetooth sensor and asks the sensor to reset its password. Each
 * command shows a loading overlay and starts a BluetoothService request. Replies arrive later as
 * events from the device's connection manager, which Init subscribes to and Dispose unsubscribes
 * from. The reply handlers act only while _isConnect, set by the connection-state event, is true.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinLibrary;
using TklsConsts;
using XamarinLibraryTkls.Events;

namespace DrameTo

{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPassworSettingsPage : BaseContentPage
    {        
        public Command GetHash { get; set; }
        public Command<MyElements.ResetPassworView.ResetPasswordArgs> ResetPassword { get; set; }
        public IEnumerable<byte> CurrentHash { get; set; }        
        public ResetPassworSettingsPage()
        {
            InitializeComponent();            

            // The command only starts the request; the overlay stays up until UpdateGetHash hides
            // it or a disconnect replaces its text.
            GetHash = new Command(() =>
            {
                vwLoading.SetActivityIndicator(Resource.AGResources.StringUpdate);
                vwLoading.IsVisible = true;
                XamarinLibraryTkls.BluetoothService.GetHash(_deviceBle);
            });
            
            // e.Hash comes from the bound reset view; the outcome comes back through
            // ResultResetPassword.
            ResetPassword = new Command<MyElements.ResetPassworView.ResetPasswordArgs>((e) =>
            {
                vwLoading.SetActivityIndicator(Resource.AGResources.StringUpdate);
                vwLoading.IsVisible = true;
                XamarinLibraryTkls.BluetoothService.ResetPassword(_deviceBle, e.Hash);
            });
          
            // Binding the view to the page itself gives it GetHash, ResetPassword and CurrentHash.
            resetPassworView.BindingContext = this;            
        }

        internal override void Init(XamarinLibraryTkls.Devices.BaseDeviceBle deviceBle, XamarinLibraryTkls.IndividualSensorSettings individualSensorSettings)       
        {
            base.Init(deviceBle, individualSensorSettings);
            // If no manager exists for the device, no handlers are attached and replies never
            // reach this page.
            var manager = XamarinLibraryTkls.BluetoothService.GetManagerConnectEvent(deviceBle);
            if (manager != null)
            {
                manager.UpdateGetHash += UpdateGetHash;
                manager.ResultResetPassword += ResultResetPassword;
                manager.UpdateFormConfig += UpdateConfigForm;
            }           
        }

        void UpdateGetHash(object sender, UpdateGetHashEventArgs e)
        {
            if (_isConnect)
            {
                var hash = e.Hash;
                if (hash != null)
                {
                    // CurrentHash raises no change notice, so clearing and restoring the binding
                    // context makes the view read the new hash.
                    this.resetPassworView.BindingContext = null;
                    this.CurrentHash = hash;
                    this.resetPassworView.BindingContext = this;

                    vwLoading.IsVisible = false;                    
                }
                else
                {
                    vwLoading.IsVisible = false;
                    ManagerUserDialogs.UserDialogsInstanceAlert(Resource.AGResources.StringError);
                }
            }            
        }

        void ResultResetPassword(object sender, UpdateLoaderCmdEventArgs e)
        {
            if (_isConnect)
            {
                vwLoading.IsVisible = false;

                var cmd = e.ELoaderCmd;
                if (cmd == ELoaderCmd.lcOk)
                {
                    // On success, the stored password for this sensor is replaced with a fixed
                    // value and saved under the device's NameLLS.
                    _individualSensorSettings.password = "testtest";
                    DrameTo.Classes.SettingsClass.SaveIndividualSensorSettings(_deviceBle.NameLLS, _individualSensorSettings);                    

                    ManagerUserDialogs.UserDialogsInstanceAlert(Resource.AGResources.StringPasswordSuccessfullyReset, string.Empty,
                        () =>
                    {
                            Navigation.PopAsync();
                    });                    
                }
                else
                {
                    // Any other result shows the ELoaderCmd name in the alert and also logs it.
                    ManagerUserDialogs.UserDialogsInstanceAlert(string.Format("{0}: {1}", Resource.AGResources.StringError, cmd.ToString()), _deviceBle.NameLLS);
                    App.LoggingService.Error(string.Format("ResultResetPassword {0}: {1}", _deviceBle.NameLLS, cmd.ToString()));
                }
            }            
        }

        void UpdateConfigForm(object sender, UpdateConnectEventArgs e)
        {
            // While disconnected, the overlay shows the connect message and the reply handlers
            // ignore incoming events.
            _isConnect = e.IsConnect;
            if (_isConnect)
                vwLoading.IsVisible = false;
            else
            {
                vwLoading.SetActivityIndicator(Resource.AGResources.StringConnectToTKLS);
                vwLoading.IsVisible = true;
            }
        }

        public override void Dispose()
        {
            // The flag lets only the first Dispose call detach the handlers.
            if (!_disposable)
            {
                _disposable = true;
                var manager = XamarinLibraryTkls.BluetoothService.GetManagerConnectEvent(_deviceBle);
                if (manager != null)
                {
                    manager.UpdateGetHash -= UpdateGetHash;
                    manager.ResultResetPassword -= ResultResetPassword;
                    manager.UpdateFormConfig -= UpdateConfigForm;
                }
            }
        }
    }
}
