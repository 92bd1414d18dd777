// Stand-in for FormsAppCompatActivity and Platform of Xamarin.Forms.Platform.Android (Android can't run here):
// the activity that runs a Forms application through its lifecycle, the pages' appearing and disappearing that
// Android's page renderers send, and the renderers of the elements on show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;
using AContext = global::Android.Content.Context;
using ABundle = global::Android.OS.Bundle;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Entry), typeof(Xamarin.Forms.Platform.Android.EntryRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.DatePicker), typeof(Xamarin.Forms.Platform.Android.DatePickerRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.TimePicker), typeof(Xamarin.Forms.Platform.Android.TimePickerRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.ListView), typeof(Xamarin.Forms.Platform.Android.ListViewRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.TableView), typeof(Xamarin.Forms.Platform.Android.TableViewRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.CollectionView), typeof(Xamarin.Forms.Platform.Android.CollectionViewRenderer))]

namespace Xamarin.Forms.Platform.Android
{
   public class FormsAppCompatActivity : global::Android.App.Activity
   {
      Application _application;
      bool _started;

      public static int TabLayoutResource { get; set; }

      public static int ToolbarResource { get; set; }

      protected void LoadApplication(Application application)
      {
         _application = application;
         Application.SetCurrentApplication(application);
      }

      /// <summary>
      /// The application starts at the first resume and resumes at the later ones.
      /// </summary>
      protected override void OnResume()
      {
         base.OnResume();
         if (_application == null)
         {
            return;
         }
         if (_started)
         {
            _application.SendResume();
         }
         else
         {
            _started = true;
            _application.SendStart();
            PageLifecycle.Follow(_application, this);
         }
      }

      protected override void OnPause()
      {
         base.OnPause();
         if (_started)
         {
            _application?.SendSleep();
         }
      }
   }

   public static class Platform
   {
      static readonly HashSet<Assembly> Scanned = new HashSet<Assembly>();
      static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> Renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

      /// <summary>
      /// Makes the renderer registered for the element's type (or the nearest base type) and sets the
      /// element on it. Renderers are taken from the [assembly: ExportRenderer] lines of every loaded
      /// assembly.
      /// </summary>
      public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, AContext context) =>
         Create(element, context) ?? throw new InvalidOperationException("No renderer for " + element.GetType().Name);

      static IVisualElementRenderer Create(VisualElement element, AContext context)
      {
         lock (Scanned)
         {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => Scanned.Add(a) && !a.IsDynamic))
            {
               Registrar.RegisterRenderers(assembly.GetCustomAttributes<ExportRendererAttribute>().ToArray<HandlerAttribute>());
            }
         }
         var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context);
         renderer?.SetElement(element);
         return renderer;
      }

      /// <summary>
      /// The renderer the platform made for the element on show, else null.
      /// </summary>
      public static IVisualElementRenderer GetRenderer(VisualElement bindable) => Renderers.TryGetValue(bindable, out var renderer) ? renderer : null;

      /// <summary>
      /// Makes, once per element, the renderer of the element and of each element under it that has one
      /// registered, as a device does when it draws them. Child pages are left to their showing, but those of a
      /// carousel are drawn with it (Android's pager keeps the pages beside the current one ready).
      /// </summary>
      internal static void CreateRenderers(Element element, AContext context)
      {
         if (element is VisualElement visual && GetRenderer(visual) == null && Create(visual, context) is IVisualElementRenderer renderer)
         {
            Renderers.AddOrUpdate(visual, renderer);
         }
         foreach (var child in ((IElementController)element).LogicalChildren.Where(c => !(c is Page) || element is CarouselPage).ToList())
         {
            CreateRenderers(child, context);
         }
      }
   }
}
