using System.Windows.Input;
using Plugin.Messaging;

namespace XamarinLibrary
{
    public static class XamarinUtility
    {
        /// <summary>A support phone line: its caption and the command that calls it.</summary>
        public class PhoneItem
        {
            public string caption;
            public ICommand command;
        }

        /// <summary>Support phone lines shown on the About page. No number is known, so there are none.</summary>
        public static readonly PhoneItem[] arrayPhones = new PhoneItem[0];

        /// <summary>Opens a new e-mail to support with the given subject, when the device can send e-mail.</summary>
        public static void SendEmailSupport(string email, string subject)
        {
            IEmailTask emailMessenger = CrossMessaging.Current.EmailMessenger;
            if (emailMessenger.CanSendEmail)
            {
                emailMessenger.SendEmail(new EmailMessageBuilder().To(email).Subject(subject).Build());
            }
        }
    }
}
