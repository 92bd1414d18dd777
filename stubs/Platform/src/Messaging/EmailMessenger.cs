// Stand-in for Plugin.Messaging (Xam.Plugins.Messaging, not served here; no mail client): a sent e-mail is
// written as one text file (headers, body, then each attachment's text) into the folder named by the
// environment variable DRAMETO_MAIL_DIR, else the folder "mail" under Platform.AppDataPath.Root.
// DRAMETO_MAIL_CLIENT=none gives a phone without a mail client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace Plugin.Messaging
{
   public interface IEmailMessage
   {
      List<string> Recipients { get; }
      string Subject { get; }
      string Message { get; }
      List<string> Attachments { get; }
   }

   public interface IEmailTask
   {
      bool CanSendEmail { get; }
      void SendEmail(IEmailMessage email);
   }

   public interface IMessaging
   {
      IEmailTask EmailMessenger { get; }
   }

   public static class CrossMessaging
   {
      public static IMessaging Current { get; } = new FolderMessaging();

      class FolderMessaging : IMessaging
      {
         public IEmailTask EmailMessenger { get; } = new FolderEmailTask();
      }
   }

   class EmailMessage : IEmailMessage
   {
      public List<string> Recipients { get; } = new List<string>();
      public string Subject { get; set; }
      public string Message { get; set; }
      public List<string> Attachments { get; } = new List<string>();
   }

   public class EmailMessageBuilder
   {
      readonly EmailMessage _email = new EmailMessage();

      public EmailMessageBuilder To(string to)
      {
         if (!string.IsNullOrEmpty(to))
            _email.Recipients.Add(to);
         return this;
      }

      public EmailMessageBuilder Subject(string subject)
      {
         _email.Subject = subject;
         return this;
      }

      public EmailMessageBuilder Body(string body)
      {
         _email.Message = body;
         return this;
      }

      public EmailMessageBuilder WithAttachment(Java.IO.File file)
      {
         _email.Attachments.Add(file.AbsolutePath);
         return this;
      }

      public IEmailMessage Build() => _email;
   }

   class FolderEmailTask : IEmailTask
   {
      static int _count;

      static string Folder
      {
         get
         {
            string folder = Environment.GetEnvironmentVariable("DRAMETO_MAIL_DIR");
            return string.IsNullOrEmpty(folder) ? Path.Combine(Platform.AppDataPath.Root, "mail") : folder;
         }
      }

      public bool CanSendEmail => Environment.GetEnvironmentVariable("DRAMETO_MAIL_CLIENT") != "none";

      /// <summary>
      /// Unlike Plugin.Messaging, which opens the device's mail app for the user to send or cancel,
      /// each call here writes the message at once. The counter in the file name keeps two sends
      /// within the same millisecond apart.
      /// </summary>
      public void SendEmail(IEmailMessage email)
      {
         var text = new StringBuilder();
         text.AppendLine("To: " + string.Join(", ", email.Recipients));
         text.AppendLine("Subject: " + email.Subject);
         foreach (var attachment in email.Attachments)
            text.AppendLine("Attachment: " + attachment);
         text.AppendLine();
         text.AppendLine(email.Message);
         foreach (var attachment in email.Attachments)
         {
            // An attachment that cannot be read makes the send fail, as a mail client refusing it would.
            text.AppendLine("--- " + Path.GetFileName(attachment) + " ---");
            text.AppendLine(File.ReadAllText(attachment));
         }
         Directory.CreateDirectory(Folder);
         string name = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + "_" + Interlocked.Increment(ref _count) + ".eml.txt";
         string path = Path.Combine(Folder, name);
         File.WriteAllText(path, text.ToString());
         Console.WriteLine("[e-mail] " + email.Subject + " to " + string.Join(", ", email.Recipients) + " written to " + path);
      }
   }
}
