using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The app's statics (BluetoothService, the NFC handler, the dialog answers, the registered dependencies) are shared
// by the whole run, as on a phone: one test class at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrameTo.Tests
{
   static class TestSetup
   {
      /// <summary>
      /// Each run keeps the app's files (settings with stored passwords, logs, mails) in a folder of its own, and
      /// Android loads every assembly of the app at start, so DependencyService finds the head's [assembly: Dependency]
      /// lines whichever test asks it first.
      /// </summary>
      [ModuleInitializer]
      internal static void Init()
      {
         Environment.SetEnvironmentVariable("DRAMETO_DATA_DIR", Path.Combine(Path.GetTempPath(), "DrameTo.Tests", Guid.NewGuid().ToString("N")));
         _ = typeof(DrameTo.Droid.MainActivity).Assembly;
      }
   }
}
