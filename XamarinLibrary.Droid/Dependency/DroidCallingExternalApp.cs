/*
 * Registers an ICallingExternalApp singleton bound to the given activity. Each call builds a URI
 * and starts an ACTION_VIEW intent, so Android picks an installed app that handles that address:
 * an http link for Apple Maps, a geo URI for Google Maps, and a skype URI for a chat.
 * InitDependency must run before DependencyService resolves the interface.
 */
using System.Globalization;
using Android.App;
using Android.Content;
using Xamarin.Forms;
using XamarinLibrary.Dependency;

namespace XamarinLibrary.Droid.Dependency
{
    /// <summary>
    /// Opens maps and Skype through the apps of the device that handle their addresses.
    /// </summary>
    public static class DroidCallingExternalApp
    {
        public static void InitDependency(Activity activity)
        {
            DependencyService.RegisterSingleton<ICallingExternalApp>(new CallingExternalApp(activity));
        }

        class CallingExternalApp : ICallingExternalApp
        {
            readonly Activity activity;

            public CallingExternalApp(Activity activity)
            {
                this.activity = activity;
            }

            public void CallAppleMaps(double latitude, double longitude)
            {
                // InvariantCulture keeps the decimal point a dot. For example, 55.75 and 37.62
                // give ll=55.75,37.62; under a culture with a decimal comma, the coordinates would
                // run together.
                View(string.Format(CultureInfo.InvariantCulture, "http://maps.apple.com/?ll={0},{1}&q={0},{1}", latitude, longitude));
            }

            public void CallGoogleMaps(double latitude, double longitude)
            {
                // With 55.75 and 37.62 this gives geo:55.75,37.62?q=55.75,37.62, which centres on
                // the point and also marks it.
                View(string.Format(CultureInfo.InvariantCulture, "geo:{0},{1}?q={0},{1}", latitude, longitude));
            }

            public void CallSkype(string user)
            {
                // The user name is appended as given, without escaping.
                View("skype:" + user + "?chat");
            }

            void View(string uri)
            {
                // If no installed app handles the URI, Android's StartActivity throws
                // ActivityNotFoundException, and nothing here catches it.
                activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)));
            }
        }
    }
}
