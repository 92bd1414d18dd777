/*
 * Exercises the GetPromptConfigPassword overloads against answers queued on UserDialogs.Answers.
 * Answer turns a callback-style call into an awaitable result and fails if no callback comes
 * within 5 seconds. The collection keeps these tests from running alongside others that use the
 * same dialog queue.
 */
using System;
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
         // TrySetResult ignores any second callback, so the first result wins.
         show(result => answer.TrySetResult(result));
         Assert.Same(answer.Task, await Task.WhenAny(answer.Task, Task.Delay(5000)));
         // The Same check proved the task completed, so Result returns without blocking.
         return answer.Task.Result;
      }

      [Fact]
      public async Task PromptsHandBackTypedTextCancelOrTheNeutralButton()
      {
         UserDialogs.Answers.Enqueue(DialogAnswer.Ok("a@b.example"));
         var result = await Answer<PromptResult>(done => ManagerUserDialogs.GetPromptConfigPassword("Enter e-mail", "Send", "Cancel", "old@b.example", InputType.Email, int.MaxValue, done));
         Assert.True(result.Ok);
         Assert.Equal("a@b.example", result.Text);

         UserDialogs.Answers.Enqueue(DialogAnswer.Ok("123456789"));
         // With a limit of 8, the 9 typed characters come back as "12345678".
         var typed = await Answer<(bool, string)>(done => ManagerUserDialogs.GetPromptConfigPassword("Password", "OK", "Cancel", "", "Lost your password?", 8, (ok, text) => done((ok, text)), () => done((false, "neutral"))));
         Assert.Equal((true, "12345678"), typed);

         // The neutral button runs the third callback, not the result one.
         UserDialogs.Answers.Enqueue(DialogAnswer.Neutral());
         var neutral = await Answer<(bool, string)>(done => ManagerUserDialogs.GetPromptConfigPassword("Password", "OK", "Cancel", "", "Lost your password?", 8, (ok, text) => done((ok, text)), () => done((false, "neutral"))));
         Assert.Equal((false, "neutral"), neutral);

         // No answer is queued here, and the prompt is expected to come back not Ok.
         Assert.False((await Answer<PromptResult>(done => ManagerUserDialogs.GetPromptConfigPassword("Password", "OK", "Cancel", "", InputType.Password, 8, done))).Ok);
      }
   }
}
