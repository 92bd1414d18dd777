/*
 * Provides a password-reset panel that shows a hash as hex text, lets the user email that text,
 * and turns a typed hex reset code into bytes for a bound command. A view model connects through
 * three bindable properties. GetHash runs when the receive button is tapped. Each new CurrentHash
 * value is rewritten into the hash entry. ResetPassword receives a ResetPasswordArgs holding the
 * decoded code. The constructor wires every button callback after the XAML controls exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using XamarinLibrary;

using PrineraConsts;

namespace DrameTo.MyElements
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPassworView : ContentView
    {

        /// <summary>
        /// GetHash takes no parameter and its change callback is empty, so the view reads it only
        /// when the receive button is tapped.
        /// </summary>
        public static readonly BindableProperty GetHashProperty =
            BindableProperty.Create(nameof(GetHash), typeof(Command), typeof(ResetPassworView), default(Command), BindingMode.TwoWay, null, OnGetHashChanged);


        public static readonly BindableProperty ResetPasswordProperty =
            BindableProperty.Create(nameof(ResetPassword), typeof(Command<ResetPasswordArgs>), typeof(ResetPassworView), default(Command<ResetPasswordArgs>), BindingMode.TwoWay, null, OnResetPasswordChanged);


        /// <summary>
        /// Each new value reaches OnCurrentHashChanged, which turns it into hex text in entryHash;
        /// null clears the entry instead.
        /// </summary>
        public static readonly BindableProperty CurrentHashProperty =
            BindableProperty.Create(nameof(CurrentHash), typeof(IEnumerable<byte>), typeof(ResetPassworView), default(IEnumerable<byte>), BindingMode.TwoWay, null, OnCurrentHashChanged);


        private static void OnGetHashChanged(BindableObject bindable,
                             object oldValue, object newValue)
        {

        }

        private static void OnResetPasswordChanged(BindableObject bindable,
                             object oldValue, object newValue)
        {

        }

        private static void OnCurrentHashChanged(BindableObject bindable,
                             object oldValue, object newValue)
        {
            // The as-cast gives null for any other bindable type, and then nothing is updated.
            ResetPassworView view = bindable as ResetPassworView;

            if (view != null)
            {
                IEnumerable<byte> hash = newValue as IEnumerable<byte>;

                if (hash != null)
                {
                    // ToArray turns whatever sequence was bound into the byte array the hex helper
                    // needs.
                    byte[] hashArray = hash.ToArray();

                    view.entryHash.Text = PRINERAConfigConst.BytesToHexString(hashArray);
                }
                else
                {
                    // A null hash empties the entry, so the send button raises the "No hash" alert.
                    view.entryHash.Text = string.Empty;
                }
            }
        }

        public Command<ResetPasswordArgs> ResetPassword
        {
            get { return (Command<ResetPasswordArgs>)GetValue(ResetPasswordProperty); }
            set { SetValue(ResetPasswordProperty, value); }
        }

        public Command GetHash
        {
            get { return (Command)GetValue(GetHashProperty); }
            set { SetValue(GetHashProperty, value); }
        }

        public IEnumerable<byte> CurrentHash
        {
            get { return (IEnumerable<byte>)GetValue(CurrentHashProperty); }
            set { SetValue(CurrentHashProperty, value); }
        }


        /// <summary>
        /// Resolved once per view instance during field initialization, before the constructor body
        /// runs; it is used only to build the email message.
        /// </summary>
        private DrameTo.Dependency.IBasePlatformTkls iBasePlatformTkls =
            DependencyService.Get<DrameTo.Dependency.IBasePlatformTkls>();


        public ResetPassworView()
        {
            // This must run first because it creates bGetHash, entryHash and the other named
            // controls that the following lines use.
            InitializeComponent();

            bGetHash.TextButton = Resource.AGResources.StringReceiveHash.ToUpper();
            bSendHashToEmail.TextButton = Resource.AGResources.StringSendHashToEmail.ToUpper();
            bResetPassword.TextButton = Resource.AGResources.StringResetPassword.ToUpper();

            bGetHash.callback = () =>
            {
                if (GetHash != null)
                {
                    // A hash produced by this command appears in the entry only once it is written
                    // back to CurrentHash.
                    GetHash.Execute(null);
                }
            };

            bSendHashToEmail.callback = () =>
            {
                // The check looks at the entry's current text rather than at CurrentHash, so
                // whatever text the entry holds is what gets mailed.
                if (!String.IsNullOrEmpty(entryHash.Text))
                {
                    Plugin.Messaging.IEmailTask emailTask =
                    Plugin.Messaging.CrossMessaging.Current.EmailMessenger;

                    if (emailTask.CanSendEmail)
                    {
                        // The platform helper builds the message from recipient, subject, an empty
                        // third argument and the hash text as the last argument.
                        emailTask.SendEmail(iBasePlatformTkls.SendEmail("support@service.example", "Reset password", string.Empty, entryHash.Text));
                    }
                    else
                    {
                        ManagerUserDialogs.UserDialogsInstanceAlert(Resource.AGResources.StringNotSupported);
                    }
                }
                else
                {
                    ManagerUserDialogs.UserDialogsInstanceAlert("No hash");
                }

            };

            bResetPassword.callback = () =>
            {
                // The typed text is decoded from hex. Only a result of exactly 16 bytes, which is
                // 32 hex digits, is accepted; a null result or any other length shows the error
                // alert.
                byte[] resetCode = PRINERAConfigConst.HexStringToBytes(entryResetText.Text);

                if (resetCode != null && resetCode.Length == 16)
                {
                    // If the code is valid but no command is bound, the tap does nothing.
                    if (ResetPassword != null)
                    {
                        ResetPassword.Execute(new ResetPasswordArgs(resetCode));
                    }
                }
                else
                {
                    ManagerUserDialogs.UserDialogsInstanceAlert(Resource.AGResources.StringInvalidCodeForPasswordReset, Resource.AGResources.StringError);
                }
            };

        }

        /// <summary>
        /// Carries the decoded 16-byte reset code to the ResetPassword command, even though its
        /// field is named Hash; the internal constructor means only this assembly can create it.
        /// </summary>
        public class ResetPasswordArgs : EventArgs
        {
            public byte[] Hash;

            internal ResetPasswordArgs(byte[] hash)
            {
                Hash = hash;
            }
        }

    }
}
