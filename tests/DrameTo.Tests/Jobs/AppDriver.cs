using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Acr.UserDialogs;
using DrameTo.Tests.Ble;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using XamarinLibraryNfc.CoreTkwl;
using XamarinLibraryTkls;

namespace DrameTo.Tests.Jobs
{
   /// <summary>
   /// The app started the way Android starts it (its MainActivity created and resumed), against the default
   /// simulated sensors, and driven the way a user drives it: rows and buttons tapped, dialogs answered through the
   /// Acr.UserDialogs stand-in's queue. Every call runs on the UI thread. Tests that use it join the "Ble" collection (BluetoothService is static).
   /// </summary>
   public sealed class AppDriver : IDisposable
   {
      public static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(15);

      readonly BleFixture _ble;

      public AppDriver(BleFixture ble)
      {
         _ble = ble;
         while (UserDialogs.Answers.TryDequeue(out _)) { }
         RecordingDialogs.Install();
         Shown();
         OnUi(() =>
         {
            // The menus of the apps started before are gone with them; the NFC service, which outlives them, stops
            // telling them what it reads.
            var events = NfcTkwlService.GetManagerEvent();
            foreach (var field in typeof(ManagerNfcEvent).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
               foreach (var handler in (field.GetValue(events) as Delegate)?.GetInvocationList().Where(h => h.Target is MainMenuPage) ?? new Delegate[0])
                  typeof(ManagerNfcEvent).GetEvent(field.Name).RemoveEventHandler(events, handler);
         });
         var activity = Activity = new DrameTo.Droid.MainActivity();
         OnUi(() => { activity.PerformCreate(null); activity.PerformResume(); });
         Main = OnUi(() => (MainPageTkls)Application.Current.MainPage);
      }

      public MainPageTkls Main { get; }

      /// <summary>The activity: the intents the app started (StartedActivities).</summary>
      public Android.App.Activity Activity { get; }

      /// <summary>The app's list took over BluetoothService: the other tests get the fixture's list back.</summary>
      public void Dispose()
      {
         OnUi(() => { Activity.PerformPause(); Activity.PerformDestroy(); });
         OnUi(() => BluetoothService.DisconnectAllDevices());
         OnUi(() => BluetoothService.Init(_ble.Devices, (state, isEmpty) => { }, new Dictionary<string, IndividualSensorSettings>(), error => { }));
      }

      public static T OnUi<T>(Func<T> func) => BleFixture.OnUi(func);
      public static void OnUi(Action action) => BleFixture.OnUi(action);

      /// <summary>The page on top: a popup, else the detail's current page.</summary>
      public Page Current => OnUi(() => (Page)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? ((NavigationPage)Main.Detail).CurrentPage);

      /// <summary>The renderer the platform made for an element on show.</summary>
      public static TRenderer RendererOf<TRenderer>(VisualElement element) => OnUi(() => (TRenderer)Xamarin.Forms.Platform.Android.Platform.GetRenderer(element));

      public static void WaitUntil(Func<bool> condition, string what, TimeSpan? timeout = null)
      {
         var watch = Stopwatch.StartNew();
         while (!OnUi(condition))
         {
            Assert.True(watch.Elapsed < (timeout ?? TIMEOUT), "timed out waiting for " + what);
            Thread.Sleep(50);
         }
      }

      /// <summary>Waits until a page of type T is on top and returns it.</summary>
      public T WaitPage<T>() where T : Page
      {
         WaitUntil(() => Current is T, typeof(T).Name);
         return (T)Current;
      }

      /// <summary>Queues the answers for the next dialogs, in order.</summary>
      public static void Answer(params DialogAnswer[] answers)
      {
         foreach (var answer in answers)
            UserDialogs.Answers.Enqueue(answer);
      }

      /// <summary>Taps the row of the named sensor in the sensor list, once it is listed.</summary>
      public void TapSensor(string name)
      {
         var list = WaitPage<ListBleDevicesPage>();
         WaitUntil(() => list.deviceList.Any(d => d.NameLLS == name), name);
         OnUi(() =>
         {
            var listView = list.FindByName<ListView>("listView");
            int index = list.deviceList.IndexOf(list.deviceList.First(d => d.NameLLS == name));
            listView.NotifyRowTapped(index, ((ITemplatedItemsView<Cell>)listView).TemplatedItems[index]);
         });
      }

      /// <summary>Taps a view's tap gesture (an AnimatedButton, an image, a label).</summary>
      public static void Tap(View view) => OnUi(() =>
      {
         foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
            tap.SendTapped(view);
      });

      /// <summary>Taps the named view of a page.</summary>
      public static void Tap(Element page, string name) => Tap(OnUi(() => page.FindByName<View>(name)));

      /// <summary>Taps the first row of a list whose item matches.</summary>
      public static void TapRow(ListView listView, Func<object, bool> which) => OnUi(() =>
         listView.NotifyRowTapped(listView.ItemsSource.Cast<object>().ToList().FindIndex(item => which(item)), null));

      /// <summary>Taps the row of a list at index.</summary>
      public static void TapRow(ListView listView, int index) => OnUi(() =>
         listView.NotifyRowTapped(index, ((ITemplatedItemsView<Cell>)listView).TemplatedItems[index]));

      /// <summary>The first element of type T in the page or view (e.g. an editor's entry) that matches.</summary>
      public static T Find<T>(Element root, Func<T, bool> which = null) where T : Element =>
         OnUi(() => Descendants(root).OfType<T>().First(element => which == null || which(element)));

      /// <summary>The elements of type T under root (pages built in code name none), in the order they were added.</summary>
      public static List<T> FindAll<T>(Element root) where T : Element => OnUi(() => Descendants(root).OfType<T>().ToList());

      static IEnumerable<Element> Descendants(Element element) =>
         new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

      /// <summary>Taps an editor page's save item.</summary>
      public static void Save(Page editor) => OnUi(() => ((IMenuItemController)editor.ToolbarItems[0]).Activate());

      /// <summary>Waits for a dialog whose "title | message" contains text and returns that line; the dialogs shown
      /// before it are dropped.</summary>
      public static string WaitShown(string text)
      {
         string shown = null;
         WaitUntil(() =>
         {
            while (RecordingDialogs.Lines.TryDequeue(out var line))
            {
               if (line.Contains(text))
               {
                  shown = line;
                  return true;
               }
            }
            return false;
         }, "a dialog with " + text);
         return shown;
      }

      /// <summary>Taps the named AnimatedButton of a page and waits for its press animation, after which it has run
      /// its callback.</summary>
      public static void Press(Element page, string name)
      {
         var button = OnUi(() => page.FindByName<View>(name));
         Tap(button);
         WaitUntil(() => button.Scale == 1 && !button.AnimationIsRunning("ScaleTo"), name + " pressed");
         OnUi(() => { });
      }

      /// <summary>What each dialog shown since the last call or wait said ("title | message"), oldest first.</summary>
      public static List<string> Shown()
      {
         var shown = new List<string>();
         while (RecordingDialogs.Lines.TryDequeue(out var line))
            shown.Add(line);
         return shown;
      }

      /// <summary>Keeps the title and message of each dialog the app shows, then lets the stand-in show it.</summary>
      sealed class RecordingDialogs : IUserDialogs
      {
         public static readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
         readonly IUserDialogs _shown = UserDialogs.Instance;

         static void Record(string title, string message) => Lines.Enqueue(title + " | " + message);

         public static void Install()
         {
            if (!(UserDialogs.Instance is RecordingDialogs))
               UserDialogs.Instance = new RecordingDialogs();
         }

         public void Alert(AlertConfig config) { Record(config.Title, config.Message); _shown.Alert(config); }
         public void Confirm(ConfirmConfig config) { Record(config.Title, config.Message); _shown.Confirm(config); }
         public void Prompt(PromptConfig config) { Record(config.Title, config.Text); _shown.Prompt(config); }
         public void ActionSheet(ActionSheetConfig config) { Record(config.Title, config.Message); _shown.ActionSheet(config); }
      }

      public void Back() => OnUi(() =>
      {
         if (PopupNavigation.Instance.PopupStack.Count > 0)
            PopupNavigation.Instance.PopAsync();
         else
            Main.Detail.Navigation.PopAsync();
      });

      /// <summary>Opens the side menu and taps its named row.</summary>
      public void TapMenu(string name)
      {
         OnUi(() => Main.IsPresented = true);
         TapCell(OnUi(() => Main.Flyout.FindByName<Cell>(name)));
      }

      /// <summary>Taps a row of a table view (the side menu's, the About page's) as its renderer does.</summary>
      public static void TapCell(Cell cell) => OnUi(() => ((ITableViewController)cell.Parent).Model.RowSelected(cell));
   }
}
