// Stand-in for Acr.UserDialogs (not served here; no screen to show a dialog on): each dialog is written as
// one line to the console, and the user's answer is taken from Answers, which the caller fills. With no answer queued an alert is closed with OK and any other dialog with Cancel. The answer reaches
// the dialog's callback on the UI thread, after the call that showed the dialog has returned, as on a device.
using System;
using System.Collections.Concurrent;
using System.Linq;
using Platform.Forms;

namespace Acr.UserDialogs
{
   public enum DialogButton
   {
      Ok,
      Cancel,
      Neutral,
      Option
   }

   /// <summary>What the user does with the next dialog: the button pressed, the text typed or the option picked.</summary>
   public class DialogAnswer
   {
      public DialogButton Button { get; private set; }
      public string Text { get; private set; }
      public int OptionIndex { get; private set; }

      public static DialogAnswer Ok(string text = null) => new DialogAnswer { Button = DialogButton.Ok, Text = text };
      public static DialogAnswer Cancel() => new DialogAnswer { Button = DialogButton.Cancel };
      public static DialogAnswer Neutral() => new DialogAnswer { Button = DialogButton.Neutral };
      public static DialogAnswer Option(int index) => new DialogAnswer { Button = DialogButton.Option, OptionIndex = index };
   }

   public interface IUserDialogs
   {
      void Alert(AlertConfig config);
      void Confirm(ConfirmConfig config);
      void Prompt(PromptConfig config);
      void ActionSheet(ActionSheetConfig config);
   }

   public static class UserDialogs
   {
      public static IUserDialogs Instance { get; set; } = new ConsoleUserDialogs();

      /// <summary>Answers for the next dialogs, in order.</summary>
      public static ConcurrentQueue<DialogAnswer> Answers { get; } = new ConcurrentQueue<DialogAnswer>();

      public static void Init(Android.App.Activity activity)
      {
      }

      class ConsoleUserDialogs : IUserDialogs
      {
         static DialogAnswer Next(DialogButton none) =>
            Answers.TryDequeue(out var answer) ? answer : none == DialogButton.Ok ? DialogAnswer.Ok() : DialogAnswer.Cancel();

         static void Show(string kind, int? style, string title, string message, params string[] buttons)
         {
            Console.WriteLine($"[{kind}{(style.HasValue ? ", style " + style : "")}] {title} | {message} | " +
               string.Join(" / ", buttons.Where(b => !string.IsNullOrEmpty(b)).Select(b => "[" + b + "]")));
         }

         public void Alert(AlertConfig config)
         {
            Show("alert", config.AndroidStyleId, config.Title, config.Message, config.OkText);
            Next(DialogButton.Ok);
            if (config.OnAction != null)
               UiThread.Post(config.OnAction);
         }

         public void Confirm(ConfirmConfig config)
         {
            Show("confirm", config.AndroidStyleId, config.Title, config.Message, config.OkText, config.CancelText);
            bool ok = Next(DialogButton.Cancel).Button == DialogButton.Ok;
            if (config.OnAction != null)
               UiThread.Post(() => config.OnAction(ok));
         }

         public void Prompt(PromptConfig config)
         {
            Show("prompt " + config.InputType, config.AndroidStyleId, config.Title, config.Text, config.OkText, config.NeutralText, config.CancelText);
            var answer = Next(DialogButton.Cancel);
            if (answer.Button == DialogButton.Neutral && config.NeutralText != null)
            {
               if (config.OnNeutral != null)
                  UiThread.Post(config.OnNeutral);
               return;
            }
            string text = answer.Text ?? config.Text ?? string.Empty;
            if (config.MaxLength.HasValue && text.Length > config.MaxLength.Value)
               text = text.Substring(0, config.MaxLength.Value);
            var result = new PromptResult(answer.Button == DialogButton.Ok, text);
            if (config.OnAction != null)
               UiThread.Post(() => config.OnAction(result));
         }

         public void ActionSheet(ActionSheetConfig config)
         {
            Show("action sheet", config.AndroidStyleId, config.Title, config.Message,
               config.Options.Select(o => o.Text).Append(config.Cancel?.Text).ToArray());
            var answer = Next(DialogButton.Cancel);
            var chosen = answer.Button == DialogButton.Option && answer.OptionIndex >= 0 && answer.OptionIndex < config.Options.Count
               ? config.Options[answer.OptionIndex]
               : config.Cancel;
            if (chosen?.Action != null)
               UiThread.Post(chosen.Action);
         }
      }
   }
}
