/*
 * Sets up the app: logging, shared status images in the application resources, the first page and
 * sound. On each lifecycle change it passes a flag to the screen-brightness service, read from the
 * stored setting on start and resume but always true on sleep. Start also logs the app version.
 */
using DrameTo.Classes;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinLibrary.Dependency;
using XamarinLibrary.Logs;
using XamarinLibraryTkls;

namespace DrameTo
{
    public partial class App : Application
    {
        readonly IManagerScreenBright managerScreenBright = DependencyService.Get<IManagerScreenBright>();
        public App()
        {
            InitializeComponent();

            // LoggingService is a static field, so it already exists when this constructor runs
            // and can be handed to LogUtility before anything else logs.
            LogUtility.Init(LoggingService);

            // Keys come in pairs, one per state, such as Stabilization and NoStabilization, so
            // views can switch icons by key.
            ResourceDictionary resources = Application.Current.Resources;
            resources.Add("Stabilization", ImageSource.FromFile("TareTableStable.png"));
            resources.Add("NoStabilization", ImageSource.FromFile("TareTableNotStable.png"));
            resources.Add("StatusIconGreen", ImageSource.FromFile("StatusIconGreen.png"));
            resources.Add("StatusIconRed", ImageSource.FromFile("StatusIconRed.png"));
            resources.Add("AirConnectable", ImageSource.FromFile("AirConnectable.png"));
            resources.Add("AirNotConnectable", ImageSource.FromFile("AirNotConnectable.png"));
            resources.Add("LswlError", ImageSource.FromFile("LswlError.png"));
            resources.Add("LswlOk", ImageSource.FromFile("LswlOk.png"));
            resources.Add("TklsError", ImageSource.FromFile("TklsError.png"));
            resources.Add("TklsOk", ImageSource.FromFile("TklsOk.png"));
            resources.Add("AmwlOk", ImageSource.FromFile("AmwlOk.png"));
            resources.Add("AmwlError", ImageSource.FromFile("AmwlError.png"));

            MainPage = new DrameTo.MainPageTkls();

            SoundManager.Init();
        }
        public static ILoggingService LoggingService = new LoggingService("TKLSTool");
        protected override void OnStart()
        {
            managerScreenBright.SleepScreen(SettingsClass.GetScreenBrightControl());
            IManagerVersion managerVersion = DependencyService.Get<IManagerVersion>();
            LoggingService.Info($"Start app {managerVersion.Version}");
        }

        protected override void OnSleep()
        {
            // Sleep ignores the stored setting.
            managerScreenBright.SleepScreen(true);
        }

        protected override void OnResume()
        {
            managerScreenBright.SleepScreen(SettingsClass.GetScreenBrightControl());
        }
    }
}
