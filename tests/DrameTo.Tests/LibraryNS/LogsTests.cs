/*
 * Tests LogUtility's navigation lines and the CSV file written by LoggingService. RecordingLog
 * implements ILoggingService by prefixing each message with a level letter and keeping it in
 * memory, so after LogUtility.Init routes output to it the first test can assert the exact lines
 * in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using XamarinLibrary.Logs;
using Xunit;

namespace DrameTo.Tests.LibraryNS
{
   public class LogsTests
   {
      class RecordingLog : ILoggingService
      {
         public readonly List<string> Lines = new List<string>();
         /// <summary>
         /// Each method reports success, so callers never take a failed-write path.
         /// </summary>
         public bool Info(string message) { Lines.Add("I " + message); return true; }
         public bool Warn(string message) { Lines.Add("W " + message); return true; }
         public bool Error(string message) { Lines.Add("E " + message); return true; }
         public bool Fatal(Exception exception, string message) { Lines.Add("F " + message); return true; }
      }

      [Fact]
      public void NavigationLinesGoToTheGivenLogErrorsAsErrors()
      {
         var log = new RecordingLog();
         LogUtility.Init(log);
         var owner = new ContentPage();

         // Expected line: the action, the page name, and the owner's type in brackets.
         LogUtility.NavigationLogging("EditEntryPage", owner, ChangeUiActionType.ClearChildPage);
         // Passing an error text makes the line error level and includes that text.
         LogUtility.NavigationLogging("ConfigurationPage", owner, ChangeUiActionType.NavigationPush, "push failed");
         // A ResultOperations comment keeps the line at info level and is appended at its end.
         LogUtility.NavigationLogging("ConfigurationPage", owner, ChangeUiActionType.NavigationPush, "TKLS 5", LogCommentType.ResultOperations);

         Assert.Collection(log.Lines,
            l => Assert.Equal("I ClearChildPage: EditEntryPage (from ContentPage)", l),
            l => Assert.StartsWith("E NavigationPush: ConfigurationPage", l),
            l => Assert.Matches("^I NavigationPush: ConfigurationPage.*TKLS 5$", l));
         Assert.Contains("push failed", log.Lines[1]);
      }

      [Fact]
      public void LoggingServiceWritesCsvLinesToTheMappedAndroidLogFile()
      {
         // The Guid keeps the message unique, so a match cannot come from an earlier run writing
         // to the same file.
         string message = "Start app " + Guid.NewGuid();
         var loggingService = new LoggingService("TKLSTool");

         Assert.True(loggingService.Info(message));
         loggingService.Fatal(new InvalidOperationException("boom"), "crash");

         string file = Platform.AppDataPath.Map("/data/data/ru.melrera.DrameTo/logs/tklstlogs.csv");
         Assert.StartsWith(Platform.AppDataPath.Root, file);
         string text = File.ReadAllText(file);
         // Matches treats the text as a regex; the message holds only letters, digits, spaces and
         // hyphens, so it matches literally after ";INFO;".
         Assert.Matches(";INFO;" + message, text);
         Assert.Contains("boom", text);
      }
   }
}
