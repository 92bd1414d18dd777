// Stand-in for Acr.UserDialogs (not served here): the dialog settings that XamarinLibrary.ManagerUserDialogs fills.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
   public enum InputType
   {
      Default,
      Email,
      Password
   }

   public class PromptResult
   {
      public PromptResult(bool ok, string text)
      {
         Ok = ok;
         Text = text;
      }

      public bool Ok { get; }

      public string Text { get; }
   }

   public class ActionSheetOption
   {
      public ActionSheetOption(string text, Action action = null)
      {
         Text = text;
         Action = action;
      }

      public string Text { get; }

      public Action Action { get; }
   }

   public class AlertConfig
   {
      /// <summary>The Android dialog theme (style resource id) of new dialogs; null keeps the app's theme.</summary>
      public static int? DefaultAndroidStyleId { get; set; }
      public int? AndroidStyleId { get; set; } = DefaultAndroidStyleId;
      public string Title { get; set; }
      public string Message { get; set; }
      public string OkText { get; set; } = "OK";
      public Action OnAction { get; set; }
   }

   public class ConfirmConfig
   {
      /// <summary>The Android dialog theme (style resource id) of new dialogs; null keeps the app's theme.</summary>
      public static int? DefaultAndroidStyleId { get; set; }
      public int? AndroidStyleId { get; set; } = DefaultAndroidStyleId;
      public string Title { get; set; }
      public string Message { get; set; }
      public string OkText { get; set; } = "OK";
      public string CancelText { get; set; } = "Cancel";
      public Action<bool> OnAction { get; set; }
   }

   public class PromptConfig
   {
      /// <summary>The Android dialog theme (style resource id) of new dialogs; null keeps the app's theme.</summary>
      public static int? DefaultAndroidStyleId { get; set; }
      public int? AndroidStyleId { get; set; } = DefaultAndroidStyleId;
      public string Title { get; set; }
      public string OkText { get; set; } = "OK";
      public string CancelText { get; set; } = "Cancel";
      /// <summary>A third button; null shows none.</summary>
      public string NeutralText { get; set; }
      public string Text { get; set; }
      public InputType InputType { get; set; }
      public int? MaxLength { get; set; }
      public Action<PromptResult> OnAction { get; set; }
      public Action OnNeutral { get; set; }
   }

   public class ActionSheetConfig
   {
      /// <summary>The Android dialog theme (style resource id) of new dialogs; null keeps the app's theme.</summary>
      public static int? DefaultAndroidStyleId { get; set; }
      public int? AndroidStyleId { get; set; } = DefaultAndroidStyleId;
      public string Title { get; set; }
      public string Message { get; set; }
      public ActionSheetOption Cancel { get; set; }
      public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();
   }
}
