using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using XamarinLibrary;
using Xunit;

namespace DrameTo.Tests.LibraryNS
{
   /// <summary>The dialog queue and output are shared by the process: tests that show dialogs run in this collection.</summary>
   [Collection("UserDialogs")]
   public class ManagerUserDialogsTests
   {
      static async Task<T> Answer<T>(Action<Action<T>> show)
      {
         var answer = new TaskCompletionSource<T>();
         show(result => answer.TrySetResult(result));
         Assert.Same(answer.Task, await Task.WhenAny(answer.Task, Task.Delay(5000)));
         return answer.Task.Result;
      }

      static string Shown(Action show)
      {
         var output = new StringWriter();
         UserDialogs.Output = output;
         try { show(); }
         finally { UserDialogs.Output = null; }
         return output.ToString();
      }

      [Fact]
      public async Task AlertsAndConfirmsShowTheirTextsAndHandBackTheQueuedAnswer()
      {
         string shown = Shown(() => ManagerUserDialogs.UserDialogsInstanceAlert("Saved", "Saving parameters"));
         Assert.Contains("Saving parameters | Saved", shown);
         Assert.True(await Answer<bool>(done => ManagerUserDialogs.UserDialogsInstanceAlert("Table read", "", () => done(true))));

         UserDialogs.Answers.Enqueue(DialogAnswer.Ok());
         shown = Shown(() => Assert.True(Answer<bool>(done => ManagerUserDialogs.GetConfirmConfig("Failed attempt", "Repeat?", "Yes", "Cancel", done)).Result));
         Assert.Contains("Failed attempt | Repeat? | [Yes] / [Cancel]", shown);
         Assert.False(await Answer<bool>(done => ManagerUserDialogs.GetConfirmConfig("Are you sure?", "Yes", "No", done)));
      }

      [Fact]
      public async Task PromptsHandBackTypedTextCancelOrTheNeutralButton()
      {
         UserDialogs.Answers.Enqueue(DialogAnswer.Ok("a@b.example"));
         var result = await Answer<PromptResult>(done => ManagerUserDialogs.GetPromptConfigPassword("Enter e-mail", "Send", "Cancel", "old@b.example", InputType.Email, int.MaxValue, done));
         Assert.True(result.Ok);
         Assert.Equal("a@b.example", result.Text);

         UserDialogs.Answers.Enqueue(DialogAnswer.Ok("123456789"));
         var typed = await Answer<(bool, string)>(done => ManagerUserDialogs.GetPromptConfigPassword("Password", "OK", "Cancel", "", "Lost your password?", 8, (ok, text) => done((ok, text)), () => done((false, "neutral"))));
         Assert.Equal((true, "12345678"), typed);

         UserDialogs.Answers.Enqueue(DialogAnswer.Neutral());
         var neutral = await Answer<(bool, string)>(done => ManagerUserDialogs.GetPromptConfigPassword("Password", "OK", "Cancel", "", "Lost your password?", 8, (ok, text) => done((ok, text)), () => done((false, "neutral"))));
         Assert.Equal((false, "neutral"), neutral);

         Assert.False((await Answer<PromptResult>(done => ManagerUserDialogs.GetPromptConfigPassword("Password", "OK", "Cancel", "", InputType.Password, 8, done))).Ok);
      }

      [Fact]
      public async Task ActionSheetRunsThePickedOptionAndNothingOnCancel()
      {
         var picked = new List<string>();
         var options = new List<ActionSheetOption>
         {
            new ActionSheetOption("Operation mode", () => picked.Add("operation")),
            new ActionSheetOption("Storage mode", () => picked.Add("storage")),
         };
         UserDialogs.Answers.Enqueue(DialogAnswer.Option(1));
         string shown = Shown(() => ManagerUserDialogs.GetActionSheet("LSWL 1. In configuration mode", string.Empty, "Cancel", options));
         ManagerUserDialogs.GetActionSheet("LSWL 1. In configuration mode", string.Empty, "Cancel", options);
         await Answer<bool>(done => ManagerUserDialogs.UserDialogsInstanceAlert("end", null, () => done(true)));

         Assert.Contains("[Operation mode] / [Storage mode] / [Cancel]", shown);
         Assert.Equal(new[] { "storage" }, picked);
      }
   }
}
