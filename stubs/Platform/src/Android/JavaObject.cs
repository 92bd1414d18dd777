// Stand-in for java.lang of Xamarin.Android (Android can't run here): Java.Lang.Object and the few
// Java.Lang types the project calls.
namespace Java.Lang
{
   public class Object : System.IDisposable
   {
      public void Dispose()
      {
         Dispose(true);
         System.GC.SuppressFinalize(this);
      }

      protected virtual void Dispose(bool disposing)
      {
      }
   }

   public class String : Object
   {
      readonly string _value;

      public String(string value)
      {
         _value = value;
      }

      public override string ToString() => _value;
   }

   public class RuntimeException : System.Exception
   {
      public RuntimeException(string message) : base(message)
      {
      }
   }
}

namespace Java.Interop
{
   /// <summary>
   /// Java name under which a method is exported (a WebView's page calls it by this name).
   /// </summary>
   [System.AttributeUsage(System.AttributeTargets.Method)]
   public class ExportAttribute : System.Attribute
   {
      public ExportAttribute(string name)
      {
         Name = name;
      }

      public string Name { get; }
   }
}

namespace Java.IO
{
   /// <summary>
   /// java.io.File over this machine's file system; the device's folders are mapped by Platform.AppDataPath.
   /// </summary>
   public class File : Java.Lang.Object
   {
      public File(string path)
      {
         Path = Platform.AppDataPath.Map(path);
      }

      public string Path { get; }

      public string AbsolutePath => System.IO.Path.GetFullPath(Path);

      public string Name => System.IO.Path.GetFileName(Path);

      public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

      public bool IsDirectory => System.IO.Directory.Exists(Path);

      /// <summary>
      /// The entries of this folder; null when it is not a folder.
      /// </summary>
      public File[] ListFiles()
      {
         if (!IsDirectory)
         {
            return null;
         }
         return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(System.IO.Directory.GetFileSystemEntries(Path), p => new File(p)));
      }

      public override string ToString() => Path;
   }
}
