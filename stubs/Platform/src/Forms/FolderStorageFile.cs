// Stand-in for the application's isolated storage of Xamarin.Forms.Platform.Android (where Application.Properties
// are saved): the folder "isolated" under Platform.AppDataPath.Root.
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Platform.Forms
{
   internal class FolderStorageFile : IIsolatedStorageFile
   {
      static string Root => Path.Combine(AppDataPath.Root, "isolated");

      static string Full(string path) => Path.Combine(Root, path);

      public Task CreateDirectoryAsync(string path)
      {
         Directory.CreateDirectory(Full(path));
         return Task.CompletedTask;
      }

      public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

      public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

      public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
         Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

      public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
         OpenFileAsync(path, mode, access, FileShare.Read);

      public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
      {
         // Any missing folders on the path are created first, which the Android store of
         // Xamarin.Forms does not do, since it opens files in .NET isolated storage as they are.
         Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
         return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
      }
   }
}
