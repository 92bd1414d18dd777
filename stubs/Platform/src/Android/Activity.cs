// Stand-in for Android.App.Activity, Application and ActivityAttribute (Android can't run here): the lifecycle a
// host drives through the Perform* calls, and runtime permission requests answered by the simulated user.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
   public class Activity : Context
   {
      readonly List<(int requestCode, string[] permissions)> _pendingRequests = new List<(int, string[])>();

      /// <summary>
      /// The simulated user's answer to a permission dialog: DRAMETO_ANDROID_DENY names the permissions
      /// (comma-separated) that are refused; every other one is granted.
      /// </summary>
      static bool AnswerPermission(string permission) =>
         !(System.Environment.GetEnvironmentVariable("DRAMETO_ANDROID_DENY") ?? "").Split(',').Contains(permission);

      readonly HashSet<string> _refused = new HashSet<string>();

      public Intent Intent { get; set; } = new Intent();

      protected virtual void OnCreate(Bundle savedInstanceState)
      {
      }

      protected virtual void OnResume()
      {
      }

      protected virtual void OnPause()
      {
      }

      protected virtual void OnDestroy()
      {
      }

      protected virtual void OnNewIntent(Intent intent)
      {
      }

      /// <summary>
      /// Android would finish the activity; the host here keeps it until it is stopped.
      /// </summary>
      public virtual void OnBackPressed()
      {
      }

      public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
      {
      }

      public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

      /// <summary>
      /// Resumes the activity, then shows the permission dialogs asked for meanwhile and hands each
      /// answer to OnRequestPermissionsResult, as Android does once the activity is in front.
      /// </summary>
      public void PerformResume()
      {
         OnResume();
         var requests = _pendingRequests.ToArray();
         _pendingRequests.Clear();
         foreach (var (requestCode, permissions) in requests)
         {
            var results = permissions.Select(p =>
            {
               bool granted = AnswerPermission(p);
               if (granted)
               {
                  GrantedPermissions.Add(p);
               }
               else
               {
                  _refused.Add(p);
               }
               Console.WriteLine($"[android] permission {p}: {(granted ? "granted" : "denied")}");
               return granted ? Permission.Granted : Permission.Denied;
            }).ToArray();
            OnRequestPermissionsResult(requestCode, permissions, results);
         }
      }

      public void PerformPause() => OnPause();

      public void PerformNewIntent(Intent intent)
      {
         Intent = intent;
         OnNewIntent(intent);
      }

      public void PerformDestroy() => OnDestroy();

      public void RequestPermissions(string[] permissions, int requestCode)
      {
         _pendingRequests.Add((requestCode, permissions));
      }

      /// <summary>
      /// True once the user refused the permission, as Android answers.
      /// </summary>
      public bool ShouldShowRequestPermissionRationale(string permission) => _refused.Contains(permission);
   }

   /// <summary>
   /// The app's process; Context is its context, which outlives the activities.
   /// </summary>
   public class Application : Context
   {
      public static Context Context { get; } = new Application();
   }

   [AttributeUsage(AttributeTargets.Class)]
   public class ActivityAttribute : Attribute
   {
      public string Label { get; set; }
      public string Icon { get; set; }
      public string Theme { get; set; }
      public bool MainLauncher { get; set; }
      public ConfigChanges ConfigurationChanges { get; set; }
      public ScreenOrientation ScreenOrientation { get; set; }
      public bool ResizeableActivity { get; set; }
   }
}
