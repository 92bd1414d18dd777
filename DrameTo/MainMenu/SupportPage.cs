/*
 * Builds the support page as a stack of two animated buttons around a themed label: one mails the
 * app's logs through the messaging plugin, the other opens the support web site with the system
 * launcher. Fonts and colours come from dynamic resources, so they follow the app's theme.
 */
using DrameTo.Dependency;
using DrameTo.Resource;
using Plugin.Messaging;
using Xamarin.Essentials;
using Xamarin.Forms;
using XamarinLibrary;

namespace DrameTo.MainMenu
{
    /// <summary>
    /// The menu's support page: sends the app's logs to support by e-mail, and opens the support
    /// web site.
    /// </summary>
    public class SupportPage : BaseContentPage
    {
        private const string SUPPORT_EMAIL = "support@vendor.example";
        private const string SUPPORT_WEB_SITE = "https://www.vendor.example";

        public SupportPage()
        {
            Title = AGResources.StringSupport;
            BackgroundImage = "BackgroundImage.png";

            var labelWebSupport = new Label
            {
                Text = AGResources.StringWebSupport.ToUpper(),
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 20, 0, 0),
                FontFamily = Device.RuntimePlatform == Device.iOS ? "Roboto Condensed" : "RobotoCondensed-SK-Regular.ttf#Roboto Condensed"
            };
            // Dynamic resources keep the label following the TextColor and LabelMediumFontSize
            // resources while the page is shown.
            labelWebSupport.SetDynamicResource(Label.TextColorProperty, "TextColor");
            labelWebSupport.SetDynamicResource(Label.FontSizeProperty, "LabelMediumFontSize");

            Content = new StackLayout
            {
                Margin = new Thickness(6, 20, 6, 6),
                Children = { CreateButton(AGResources.StringSendLogs, SendLogs), labelWebSupport, CreateButton(AGResources.StringGoToWebSite, () => Launcher.TryOpenAsync(SUPPORT_WEB_SITE)) }
            };
        }

        /// <summary>
        /// Captions are upper-cased here, so the resource strings can stay in normal case.
        /// </summary>
        private static AnimatedButton CreateButton(string text, System.Action callback)
        {
            var button = new AnimatedButton { TextButton = text.ToUpper(), HeightRequest = 40, callback = callback };
            button.SetDynamicResource(AnimatedButton.FontSizeProperty, "ButtonFontSize");
            return button;
        }

        /// <summary>
        /// Mails the current log and the archived ones (IBasePlatformTkls attaches them).
        /// </summary>
        private void SendLogs()
        {
            IEmailTask emailTask = CrossMessaging.Current.EmailMessenger;
            // Without a way to send mail, an error alert is shown and no log is sent.
            if (emailTask.CanSendEmail)
            {
                // The platform service builds the message with the logs attached; the body is left
                // empty.
                emailTask.SendEmail(DependencyService.Get<IBasePlatformTkls>().SendEmailAndLogs(SUPPORT_EMAIL, AGResources.StringSendLogs, string.Empty));
            }
            else
            {
                ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringError);
            }
        }
    }
}
