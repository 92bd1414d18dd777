using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Acr.UserDialogs;
using Android.OS;
using DrameTo.Tests.Ble;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using XamarinLibrary.Droid.Dependency;
using XamarinLibraryNfc.CoreTkwl;
using XamarinLibraryTkls;

namespace DrameTo.Tests.Jobs
{
   /// <summary>
   /// The app started the way Android starts it, against the default simulated sensors, and driven the way a user
   /// drives it: rows and buttons tapped, dialogs answered through the Acr.UserDialogs stand-in's queue. Every call
   /// runs on the UI thread. Tests that use it join the "Ble" collection (BluetoothService is static).
   /// </summary>
   public sealed class AppDriver : IDisposable
   {
      public static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(15);

      class AppActivity : FormsAppCompatActivity
      {
         protected override void OnCreate(Bundle savedInstanceState)
         {
            base.OnCreate(savedInstanceState);
            DroidManagerScreenBright.InitDependency("DrameTo test");
            DroidManagerVersion.InitDependency(this);
            LoadApplication(new DrameTo.App());
         }
      }

      readonly BleFixture _ble;
      readonly ShownDialogs _shown = ShownDialogs.Install();

      public AppDriver(BleFixture ble)
      {
         _ble = ble;
         while (UserDialogs.Answers.TryDequeue(out _)) { }
         var activity = new AppActivity();
         OnUi(() => { activity.PerformCreate(null); activity.PerformResume(); });
         Main = OnUi(() => (MainPageTkls)Application.Current.MainPage);
      }

      public MainPageTkls Main { get; }

      /// <summary>The app's list took over BluetoothService: the other tests get the fixture's list back.</summary>
      public void Dispose()
      {
         OnUi(() => StopHearing(NfcTkwlService.GetManagerEvent(), Main.Flyout));
         OnUi(() => BluetoothService.DisconnectAllDevices());
         OnUi(() => BluetoothService.Init(_ble.Devices, (state, isEmpty) => { }, new Dictionary<string, IndividualSensorSettings>(), error => { }));
      }

      /// <summary>The app's side menu stops hearing the NFC service, which the apps the tests start share (it is
      /// static), as it would when the app's process ends.</summary>
      static void StopHearing(object events, object listener)
      {
         foreach (FieldInfo field in events.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
            .Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
         {
            var handlers = ((Delegate)field.GetValue(events))?.GetInvocationList().Where(d => d.Target != listener).ToArray();
            field.SetValue(events, handlers == null ? null : Delegate.Combine(handlers));
         }
      }

      public static T OnUi<T>(Func<T> func) => BleFixture.OnUi(func);
      public static void OnUi(Action action) => BleFixture.OnUi(action);

      /// <summary>The page on top: a popup, else the detail's current page.</summary>
      public Page Current => OnUi(() => (Page)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? ((NavigationPage)Main.Detail).CurrentPage);

      public static void WaitUntil(Func<bool> condition, string what)
      {
         var watch = Stopwatch.StartNew();
         while (!OnUi(condition))
         {
            Assert.True(watch.Elapsed < TIMEOUT, "timed out waiting for " + what);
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

      /// <summary>Taps a cell of a table (a side menu row), as the table's renderer does.</summary>
      public static void Tap(Cell cell) => OnUi(() =>
      {
         Element table = cell;
         while (!(table is TableView))
            table = table.Parent;
         ((ITableViewController)table).Model.RowSelected(cell);
      });

      /// <summary>Taps the row of a list at index.</summary>
      public static void TapRow(ListView listView, int index) => OnUi(() =>
         listView.NotifyRowTapped(index, ((ITemplatedItemsView<Cell>)listView).TemplatedItems[index]));

      /// <summary>The views of type T under root (pages built in code name none), in the order they were added.</summary>
      public static List<T> FindAll<T>(Element root) where T : Element => OnUi(() =>
      {
         var found = new List<T>();
         void Walk(Element element)
         {
            if (element is T t)
               found.Add(t);
            foreach (Element child in ((IElementController)element).LogicalChildren)
               Walk(child);
         }
         Walk(root);
         return found;
      });

      /// <summary>Waits for the next dialog shown (since the driver started or the last wait) whose title or
      /// message contains text, and returns it as "title | message".</summary>
      public string WaitDialog(string text)
      {
         string shown = null;
         WaitUntil(() => (shown = _shown.Next(text)) != null, "a dialog with " + text);
         return shown;
      }

      /// <summary>Keeps the title and message of each dialog the app shows, then shows it through the stand-in.</summary>
      sealed class ShownDialogs : IUserDialogs
      {
         static readonly List<string> Lines = new List<string>();
         static IUserDialogs _inner;
         int _read;

         public static ShownDialogs Install()
         {
            lock (Lines)
            {
               if (!(UserDialogs.Instance is ShownDialogs))
               {
                  _inner = UserDialogs.Instance;
                  UserDialogs.Instance = new ShownDialogs();
               }
               return new ShownDialogs { _read = Lines.Count };
            }
         }

         public string Next(string text)
         {
            lock (Lines)
            {
               int index = Lines.FindIndex(_read, l => l.Contains(text));
               if (index < 0)
                  return null;
               _read = index + 1;
               return Lines[index];
            }
         }

         static void Add(string title, string message)
         {
            lock (Lines)
               Lines.Add(title + " | " + message);
         }

         public void Alert(AlertConfig config) { Add(config.Title, config.Message); _inner.Alert(config); }
         public void Confirm(ConfirmConfig config) { Add(config.Title, config.Message); _inner.Confirm(config); }
         public void Prompt(PromptConfig config) { Add(config.Title, config.Text); _inner.Prompt(config); }
         public void ActionSheet(ActionSheetConfig config) { Add(config.Title, config.Message); _inner.ActionSheet(config); }
      }

      public void Back() => OnUi(() =>
      {
         if (PopupNavigation.Instance.PopupStack.Count > 0)
            PopupNavigation.Instance.PopAsync();
         else
            Main.Detail.Navigation.PopAsync();
      });
   }
}
