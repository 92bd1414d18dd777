/*
 * Provides the Android implementation of a platform service, registered with the Xamarin.Forms
 * dependency service. One method moves calibration text files from a folder on external storage
 * into app-local storage, then deletes the old folder tree. The other two methods build email
 * messages with the Plugin.Messaging builder. They add attachments and a body only when given, and
 * return the message without sending it. The class keeps no state, so its methods can be called in
 * any order.
 */
using DrameTo.Dependency;
using Plugin.Messaging;
using System;
using System.IO;
using XamarinLibrary.Droid.Dependency;

[assembly: Xamarin.Forms.Dependency(typeof(DrameTo.Droid.Dependency.AndroidPlatformTkls))]

namespace DrameTo.Droid.Dependency
{
    class AndroidPlatformTkls : IBasePlatformTkls
    {
        public void RemoveOldRepositoryTareTable()
        {
            try
            {
                // Without write permission to external storage the method does nothing, since both
                // the moves and the delete below need it.
                if (XamarinLibrary.Droid.XamarinUtilityDroid.CheckSelfPermissionGranted(Android.Manifest.Permission.WriteExternalStorage))
                {
                    string path = global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
                    path = Path.Combine(path, "TKLSTool", "CalibrationTables");

                    if (Directory.Exists(path) == true)
                    {
                        string pathnew = DroidManagerFileSystem.GetLocalStoragePath();
                        pathnew = Path.Combine(pathnew, "TKLSTool", "CalibrationTables");
                        if (Directory.Exists(pathnew) == false)
                        {
                            Directory.CreateDirectory(pathnew);
                        }

                        // Only .txt files are carried over; any other files here are removed with
                        // the tree below.
                        string[] txtfiles = Directory.GetFiles(path, "*.txt");
                        if (txtfiles != null)
                        {
                            for (int i = 0; i < txtfiles.Length; i++)
                            {
                                File.Move(txtfiles[i], Path.Combine(pathnew, Path.GetFileName(txtfiles[i])));
                            }
                        }
                        // Deletes the whole TKLSTool parent, not just CalibrationTables. It runs
                        // only if every move succeeded, because any exception jumps to the catch.
                        Directory.Delete(Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "TKLSTool"), true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so callers get no signal, and a partial move
                // leaves the old folder in place.
                App.LoggingService.Error("RemoveOldRepositoryTareTable: " + ex.Message);
            }
        }

        public IEmailMessage SendEmail(string mailto, string caption, string pathFile, string text)
        {
            EmailMessageBuilder email = new EmailMessageBuilder();
            email = email.To(mailto);
            email = email.Subject(caption);
            // With a null or empty path the message has no attachment; the file's existence is not
            // checked here.
            if (!string.IsNullOrEmpty(pathFile))
            {
                Java.IO.File file = new Java.IO.File(pathFile);
                email = email.WithAttachment(file);
            }
            if (!string.IsNullOrEmpty(text))
            {
                email = email.Body(text);
            }

            return email.Build();
        }

        public IEmailMessage SendEmailAndLogs(string mailto, string caption, string text)
        {
            EmailMessageBuilder email = new EmailMessageBuilder();
            email = email.To(mailto);
            email = email.Subject(caption);

            Java.IO.File file = new Java.IO.File("/data/data/ru.melrera.DrameTo/logs/tklstlogs.csv");
            email = email.WithAttachment(file);

            file = new Java.IO.File("/data/data/ru.melrera.DrameTo/logs/archives");
            // ListFiles gives null when the archives directory is missing, so that case adds no
            // extra attachments.
            Java.IO.File[] files = file.ListFiles();
            if (files != null)
            {
                for (int i = 0; i < files.Length; i++)
                {
                    email = email.WithAttachment(files[i]);
                }
            }

            if (!string.IsNullOrEmpty(text))
            {
                email = email.Body(text);
            }

            return email.Build();
        }
    }
}
