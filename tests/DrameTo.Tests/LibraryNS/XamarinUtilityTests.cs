using System;
using System.IO;
using System.Linq;
using XamarinLibrary;
using Xunit;

namespace DrameTo.Tests.LibraryNS
{
   public class XamarinUtilityTests
   {
      [Fact]
      public void SupportEmailIsSentToTheGivenAddressWithItsSubject()
      {
         string subject = "USP Tool " + Guid.NewGuid();

         XamarinUtility.SendEmailSupport("support@vendor.example", subject);

         string folder = Environment.GetEnvironmentVariable("DRAMETO_MAIL_DIR");
         folder = string.IsNullOrEmpty(folder) ? Path.Combine(Platform.AppDataPath.Root, "mail") : folder;
         string mail = Directory.GetFiles(folder).Select(File.ReadAllText).Single(text => text.Contains(subject));
         Assert.StartsWith("To: support@vendor.example" + Environment.NewLine + "Subject: " + subject, mail);
      }
   }
}
