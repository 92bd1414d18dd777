/*
 * Drives an NFC password reset in a popup: the embedded view asks for a hash through the GetHash
 * command, and the reply comes back asynchronously through a shared NFC event manager. The view's
 * ResetPassword command then sends the reset with that hash, and the result event either saves the
 * sensor settings and closes the popup or shows the error code. Init must be called to subscribe
 * to both events, and Dispose removes those subscriptions. Owners learn of every closing path
 * through ClosePopup.
 */
using DrameTo.Classes;
using DrameTo.MyElements;
using DrameTo.Resource;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using XamarinLibrary;
using XamarinLibraryNfc.CoreTkwl;

namespace DrameTo.PopupPages
{
    public class ResetPassworNfcPage : PopupPage, IDisposable
    {
        /// <summary>
        /// Makes Dispose run once; later calls leave the subscriptions alone.
        /// </summary>
        private bool _disposable;

        string _serialNameNfc;
        XamarinLibraryTkls.IndividualSensorSettings _individualSensorSettings;

        ResetPassworView _resetPassworView;
        ManagerNfcEvent _managerNfcEvent;

        public event EventHandler ClosePopup;

        /// <summary>
        /// The commands only start NFC requests; their outcomes arrive later through the manager's
        /// events, not as return values.
        /// </summary>
        public Xamarin.Forms.Command GetHash { get; set; }
        public Xamarin.Forms.Command<ResetPassworView.ResetPasswordArgs> ResetPassword { get; set; }

        public IEnumerable<byte> CurrentHash { get; set; }

        public ResetPassworNfcPage()
        {
            _resetPassworView = new ResetPassworView();
            // The same manager instance is used for subscribing in Init and unsubscribing in
            // Dispose, so both act on the same object.
            _managerNfcEvent = NfcTkwlService.GetManagerEvent();

            GetHash = new Xamarin.Forms.Command(() =>
            {
                NfcTkwlService.GetHash();
            });
            ResetPassword = new Xamarin.Forms.Command<ResetPassworView.ResetPasswordArgs>((e) =>
            {
                NfcTkwlService.ResetPassword(e.Hash);
            });

            // Property names serve as binding paths; they resolve against this page because the
            // view's BindingContext is set to this further down.
            _resetPassworView.SetBinding(ResetPassworView.GetHashProperty,nameof(GetHash));
            _resetPassworView.SetBinding(ResetPassworView.ResetPasswordProperty, nameof(ResetPassword));
            _resetPassworView.SetBinding(ResetPassworView.CurrentHashProperty, nameof(CurrentHash));

            _resetPassworView.Margin = new Thickness(2);

            var closing = new AnimatedButton { TextButton = AGResources.StringCancel.ToUpper() };
            closing.HorizontalOptions = LayoutOptions.FillAndExpand;
            closing.FontSize = (double)Application.Current.Resources["ButtonFontSize"];
            closing.HeightRequest = 40;
            // ClosePopup is raised before the pop, so the owner is notified while the page is
            // still on the popup stack.
            closing.callback = () =>
            {
                ClosingResetPassworNfc();
                PopupNavigation.Instance.PopAsync();
            };
            var grid = new Grid { Padding = new Thickness(5, 12, 5, 5), ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } }, RowDefinitions = { new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) } } };
            grid.Children.Add(closing, 0, 0);

            var stackLayout = new StackLayout() { Spacing=0,Margin = new Thickness(40,30), BackgroundColor= (Color)Application.Current.Resources["BarBackgroundColor"], VerticalOptions = LayoutOptions.Center, HorizontalOptions=LayoutOptions.Center };
            stackLayout.Children.Add(_resetPassworView);
            stackLayout.Children.Add(grid);

            Content = stackLayout;

            BackgroundColor = new Color(0, 0, 0, 0.4);

            _resetPassworView.BindingContext = this;

        }

        /// <summary>
        /// Handlers are added on every call, so calling Init twice without Dispose makes each
        /// result handler run twice.
        /// </summary>
        internal void Init(string serialNameNfc, XamarinLibraryTkls.IndividualSensorSettings individualSensorSettings)
        {
            _serialNameNfc = serialNameNfc;
            _individualSensorSettings = individualSensorSettings;

            _managerNfcEvent.UpdateGetHash += _managerNfcEvent_UpdateGetHash;
            _managerNfcEvent.ResultResetPassword += _managerNfcEvent_ResultResetPassword;
        }

        /// <summary>
        /// Returning false keeps the popup open when the dimmed area outside it is tapped.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }
        protected override bool OnBackButtonPressed()
        {
            ClosingResetPassworNfc();
            return base.OnBackButtonPressed();
        }
        /// <summary>
        /// On lcOk the stored password in the settings is replaced and saved under the serial name,
        /// and the popup closes only after the alert is dismissed. Any other code is shown by its
        /// enum name and logged, and the popup stays open.
        /// </summary>
        private void _managerNfcEvent_ResultResetPassword(object sender, TklsConsts.ELoaderCmd e)
        {
            if (e == TklsConsts.ELoaderCmd.lcOk)
            {
                _individualSensorSettings.password = "testtest";
                SettingsClass.SaveIndividualSensorSettings(_serialNameNfc, _individualSensorSettings);
                XamarinLibrary.ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringPasswordSuccessfullyReset, "", () =>
                {
                    ClosingResetPassworNfc();
                    PopupNavigation.Instance.PopAsync();
                });
            }
            else
            {
                XamarinLibrary.ManagerUserDialogs.UserDialogsInstanceAlert(e.ToString(), AGResources.StringError);
                App.LoggingService.Error($"ResultResetPassword: {e.ToString()}");
            }
        }

        private void _managerNfcEvent_UpdateGetHash(object sender, byte[] e)
        {
            if (e != null)
            {
                // CurrentHash is an auto-property that raises no change notification, so the
                // context is cleared and restored to make the view read the new hash. A null array
                // leaves the old hash in place and only shows an error.
                _resetPassworView.BindingContext = null;
                CurrentHash = e;
                _resetPassworView.BindingContext = this;
            }
            else
            {
                XamarinLibrary.ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringError);
            }
        }

        private void ClosingResetPassworNfc()
        {
            ClosePopup?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Dispose only unsubscribes the handlers; it does not close the popup or raise ClosePopup.
        /// </summary>
        public void Dispose()
        {
            if (!_disposable)
            {
                _disposable = true;

                _managerNfcEvent.UpdateGetHash -= _managerNfcEvent_UpdateGetHash;
                _managerNfcEvent.ResultResetPassword -= _managerNfcEvent_ResultResetPassword;
            }
        }
    }
}
