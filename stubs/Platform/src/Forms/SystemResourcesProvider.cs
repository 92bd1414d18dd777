// Stand-in for the Android ISystemResourcesProvider of Xamarin.Forms.Platform.Android, which Application's
// constructor takes from DependencyService: the Device.Styles entries with the headless named sizes.
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Platform.Forms
{
   internal class SystemResourcesProvider : ISystemResourcesProvider
   {
      public IResourceDictionary GetSystemResources()
      {
         var resources = new ResourceDictionary();
         resources[Device.Styles.TitleStyleKey] = LabelStyle(NamedSize.Title);
         resources[Device.Styles.SubtitleStyleKey] = LabelStyle(NamedSize.Subtitle);
         resources[Device.Styles.BodyStyleKey] = LabelStyle(NamedSize.Body);
         resources[Device.Styles.CaptionStyleKey] = LabelStyle(NamedSize.Caption);
         resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(NamedSize.Medium);
         resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(NamedSize.Small);
         return resources;
      }

      /// <summary>
      /// Font sizes here come from the headless named sizes, whereas on Android Xamarin.Forms takes
      /// these styles from the text appearances of the current theme.
      /// </summary>
      static Style LabelStyle(NamedSize size)
      {
         var style = new Style(typeof(Label));
         style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) });
         return style;
      }
   }
}
