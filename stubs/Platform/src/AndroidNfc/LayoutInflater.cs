// Stand-in for Android.Views.LayoutInflater and the app's resource table (Android can't run here): a library
// embeds its Android resources as Resources/<folder>/<file> (layout/<name>.xml, values/strings.xml) and names
// their ids in its Resource designer; an id is looked up among the designers of the loaded assemblies, so ids
// must differ from one library to the next, as they do in a built app.
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;

namespace Android.Views
{
   public class LayoutInflater : Java.Lang.Object
   {
      static readonly XNamespace _android = "http://schemas.android.com/apk/res/android";

      readonly Context _context;

      LayoutInflater(Context context)
      {
         _context = context;
      }

      public static LayoutInflater From(Context context) => new LayoutInflater(context);

      /// <summary>
      /// Builds the layout's views (Android.Widget or Android.Views classes of the same names) with their ids,
      /// and adds them to root if one is given.
      /// </summary>
      public View Inflate(int resource, ViewGroup root)
      {
         var (assembly, name) = Platform.AndroidNfc.AndroidResources.Find("Layout", resource);
         var view = Create(Platform.AndroidNfc.AndroidResources.Load(assembly, $"layout/{name}.xml").Root, assembly);
         root?.AddView(view);
         return view;
      }

      View Create(XElement element, Assembly assembly)
      {
         string name = element.Name.LocalName;
         Type type = typeof(View).Assembly.GetType("Android.Widget." + name) ?? typeof(View).Assembly.GetType("Android.Views." + name)
            ?? throw new InvalidOperationException($"no view class {name}");
         var view = (View)Activator.CreateInstance(type, _context);
         string id = (string)element.Attribute(_android + "id");
         if (id != null)
         {
            view.Id = Platform.AndroidNfc.AndroidResources.GetId(assembly, "Id", id.Substring(id.IndexOf('/') + 1));
         }
         foreach (var child in element.Elements())
         {
            ((ViewGroup)view).AddView(Create(child, assembly));
         }
         return view;
      }
   }
}

namespace Platform.AndroidNfc
{
   /// <summary>
   /// The resources the libraries embed, found by the ids of their Resource designers.
   /// </summary>
   internal static class AndroidResources
   {
      const string PREFIX = "Resources/";

      /// <summary>
      /// The library and the name of the resource of this kind (Layout, String, Id) with this id.
      /// </summary>
      internal static (Assembly, string) Find(string kind, int id)
      {
         foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.GetManifestResourceNames().Any(n => n.StartsWith(PREFIX))))
         {
            foreach (var type in assembly.GetTypes().Where(t => t.Name == kind && t.DeclaringType?.Name == "Resource"))
            {
               var field = type.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id);
               if (field != null)
               {
                  return (assembly, field.Name);
               }
            }
         }
         throw new InvalidOperationException($"no {kind} resource 0x{id:x8}");
      }

      internal static int GetId(Assembly assembly, string kind, string name)
      {
         var type = assembly.GetTypes().First(t => t.Name == kind && t.DeclaringType?.Name == "Resource");
         return (int)type.GetField(name).GetValue(null);
      }

      internal static XDocument Load(Assembly assembly, string path)
      {
         using var stream = assembly.GetManifestResourceStream(PREFIX + path) ?? throw new InvalidOperationException($"no resource file {path}");
         return XDocument.Load(stream);
      }

      internal static string GetString(int id)
      {
         var (assembly, name) = Find("String", id);
         return Load(assembly, "values/strings.xml").Root.Elements("string").First(e => (string)e.Attribute("name") == name).Value;
      }
   }
}
