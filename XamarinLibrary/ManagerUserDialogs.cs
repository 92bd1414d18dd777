/*
 * Each method fills in an Acr.UserDialogs config and passes it to UserDialogs.Instance. None of
 * them waits: the method returns at once, and the answer arrives later through the callback. On
 * Android, DroidManagerUserDialogs.InitDependency must run before the first call so that the
 * library is initialised and the style defaults are set. The title-less confirm forwards to the
 * full one with a null title. The two prompt overloads differ: the first passes the caller's input
 * type and the whole PromptResult, while the second forces a password field and adds a neutral
 * button.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;

namespace XamarinLibrary
{
    /// <summary>
    /// Short forms of the Acr.UserDialogs alerts, confirms, prompts and action sheets the pages show. Each
    /// answer comes back through the callback given.
    /// </summary>
    public static class ManagerUserDialogs
    {
        /// <summary>
        /// With a null onOk, dismissing the alert runs nothing.
        /// </summary>
        public static void UserDialogsInstanceAlert(string message, string title = null, Action onOk = null)
        {
            UserDialogs.Instance.Alert(new AlertConfig
            {
                Title = title,
                Message = message,
                OnAction = onOk,
            });
        }

        /// <summary>
        /// Forwards with a null title, so the dialog shows only the message and the two buttons.
        /// </summary>
        public static void GetConfirmConfig(string message, string okText, string cancelText, Action<bool> onResult)
        {
            GetConfirmConfig(null, message, okText, cancelText, onResult);
        }

        /// <summary>
        /// onResult gets true for the OK button and false for Cancel.
        /// </summary>
        public static void GetConfirmConfig(string title, string message, string okText, string cancelText, Action<bool> onResult)
        {
            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Title = title,
                Message = message,
                OkText = okText,
                CancelText = cancelText,
                OnAction = onResult,
            });
        }

        /// <summary>Prompt for a text of at most maxLength characters, prefilled with text.</summary>
        public static void GetPromptConfigPassword(string title, string okText, string cancelText, string text,
            InputType inputType, int maxLength, Action<PromptResult> onAction)
        {
            // The input type is the caller's choice, and onAction receives the full PromptResult,
            // with its Ok flag and Text.
            UserDialogs.Instance.Prompt(new PromptConfig
            {
                Title = title,
                OkText = okText,
                CancelText = cancelText,
                Text = text,
                InputType = inputType,
                MaxLength = maxLength,
                OnAction = onAction,
            });
        }

        /// <summary>Password prompt with a third button (neutralText) that runs onNeutral instead of answering.</summary>
        public static void GetPromptConfigPassword(string title, string okText, string cancelText, string text,
            string neutralText, int maxLength, Action<bool, string> onResult, Action onNeutral)
        {
            // The PromptResult is split into its Ok flag and text for onResult, and a null
            // onResult is skipped. The neutral button runs onNeutral instead of onResult.
            UserDialogs.Instance.Prompt(new PromptConfig
            {
                Title = title,
                OkText = okText,
                CancelText = cancelText,
                NeutralText = neutralText,
                Text = text,
                InputType = InputType.Password,
                MaxLength = maxLength,
                OnAction = result => onResult?.Invoke(result.Ok, result.Text),
                OnNeutral = onNeutral,
            });
        }

        /// <summary>
        /// The cancel option is built from its text only, with no action, so cancelling runs
        /// nothing. Each entry in options carries its own action.
        /// </summary>
        public static void GetActionSheet(string title, string message, string cancelText, List<ActionSheetOption> options)
        {
            UserDialogs.Instance.ActionSheet(new ActionSheetConfig
            {
                Title = title,
                Message = message,
                Cancel = new ActionSheetOption(cancelText),
                Options = options,
            });
        }
    }
}
