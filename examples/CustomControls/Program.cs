// Example for the controls library (XamarinCustomRenderers with its Android renderers): one page holding the
// switch, the round-border date and time pickers, the collection view and the hybrid web view, shown through the
// headless Android platform (which makes their renderers), then used as a user would use them. It prints what
// came back.
using System;
using System.IO;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XamarinCustomRenderers;
using XamarinCustomRenderers.Droid;
using AView = Android.Views.View;
using EditText = Android.Widget.EditText;
using FormsPlatform = Xamarin.Forms.Platform.Android.Platform;
using MotionEvent = Android.Views.MotionEvent;

var toggle = new SwitchExtended { CheckedColor = Color.Lime, UnCheckedColor = Color.Gray, ThumbColor = Color.White };
var date = new RoundBorderDatePicker { Format = "dd.MM.yyyy", BorderColor = Color.Orange, BorderRadius = 8 };
var time = new RoundBorderTimePicker { Format = "HH:mm", BorderColor = Color.Orange, BorderRadius = 8 };
var list = new CollectionViewExtended { IsEnableTouchScrolling = false, ItemsSource = new[] { "TKLS", "LSWL" } };
var web = new HybridWebView { Uri = new Uri(Path.Combine(AppContext.BaseDirectory, "bridge.html")).AbsoluteUri };
toggle.Toggled += (s, e) => Console.WriteLine("switch toggled: " + e.Value);
web.Navigated += (url, result) => Console.WriteLine($"page {Path.GetFileName(url)} loaded: {result}");
web.AgMapLongTap += (lat, lng) => Console.WriteLine($"page's long tap on the map: {lat}, {lng}");
web.CarFocusChangeState += focus => Console.WriteLine("page's car focus: " + focus);
ExampleActivity.Page = new ContentPage { Content = new StackLayout { Children = { toggle, date, time, list, web } } };

var activity = new ExampleActivity();
OnUi(() => { activity.PerformCreate(null); activity.PerformResume(); });
OnUi(() =>
{
   Native<AndroidX.AppCompat.Widget.SwitchCompat>(toggle).Toggle();
   // what the platform's date and time dialogs do with the user's choice
   ((IElementController)date).SetValueFromRenderer(DatePicker.DateProperty, new DateTime(2024, 5, 12));
   ((IElementController)time).SetValueFromRenderer(TimePicker.TimeProperty, new TimeSpan(9, 30, 0));
   Console.WriteLine($"picked {Native<EditText>(date).Text} {Native<EditText>(time).Text}; the pickers are {date.WidthRequest:0} and {time.WidthRequest:0} dp wide to fit it");
   var move = MotionEvent.Obtain(0, 0, Android.Views.MotionEventActions.Move, 10, 40, 0);
   Console.WriteLine("list scrolled by a finger (touch scrolling off): " + FormsPlatform.GetRenderer(list).View.OnTouchEvent(move));
});
OnUi(() => { activity.PerformPause(); activity.PerformDestroy(); });

// the native control, which a renderer holds as its child view
static T Native<T>(VisualElement element) where T : AView => (T)((Android.Views.ViewGroup)FormsPlatform.GetRenderer(element).View).GetChildAt(0);

static void OnUi(Action action) => Platform.Forms.UiThread.Context.Send(_ => action(), null);

/// <summary>The app's activity: it loads an application showing the example's page.</summary>
class ExampleActivity : FormsAppCompatActivity
{
   internal static Page Page;

   protected override void OnCreate(Bundle bundle)
   {
      base.OnCreate(bundle);
      HybridWebViewRenderer.InitRenderer("example-device");
      Forms.Init(this, bundle);
      LoadApplication(new Application { MainPage = Page });
   }
}
