/*
 * Initialises Acr.UserDialogs with the activity and sets one Android style resource as the default
 * for alerts, confirms, prompts and action sheets. Call it before the first ManagerUserDialogs
 * dialog.
 */
using Acr.UserDialogs;
using Android.App;

namespace XamarinLibrary.Droid.Dependency
{
    /// <summary>
    /// Dialogs of ManagerUserDialogs take the given Android theme.
    /// </summary>
    public static class DroidManagerUserDialogs
    {
        public static void InitDependency(Activity activity, int styleResId)
        {
            UserDialogs.Init(activity);
            // These are static defaults, so they apply to every config created after this line.
            AlertConfig.DefaultAndroidStyleId = styleResId;
            ConfirmConfig.DefaultAndroidStyleId = styleResId;
            PromptConfig.DefaultAndroidStyleId = styleResId;
            ActionSheetConfig.DefaultAndroidStyleId = styleResId;
        }
    }
}
