// Stand-in for the page renderers of Xamarin.Forms.Platform.Android (Android can't run here): on a device a page
// appears when its view is attached to the window and disappears when it is detached. Here the pages on show are
// the main page, a flyout's menu and detail, and the current page of each navigation page among them (the pages of
// a carousel are not followed); after each change of the page tree, the pages that came on show get the renderers
// of their elements and appear, and those that left it disappear. An element added to a page on show gets its
// renderer at once.
using System.Collections.Generic;
using System.Linq;
using AContext = global::Android.Content.Context;

namespace Xamarin.Forms.Platform.Android
{
   static class PageLifecycle
   {
      internal static void Follow(Application application, AContext context)
      {
         var shown = new List<Page>();
         bool posted = false;
         void Update()
         {
            posted = false;
            var now = new List<Page>();
            Add(application.MainPage, now);
            foreach (var page in shown.Except(now).Reverse())
               page.SendDisappearing();
            foreach (var page in now.Except(shown))
            {
               Platform.CreateRenderers(page, context);
               page.SendAppearing();
            }
            shown = now;
         }
         // after the change is complete (a push sets the current page after adding the page)
         void Changed()
         {
            if (!posted)
            {
               posted = true;
               Device.BeginInvokeOnMainThread(Update);
            }
         }
         application.DescendantAdded += (s, e) =>
         {
            Element page = e.Element;
            while (page != null && !(page is Page))
               page = page.Parent;
            if (page != e.Element && shown.Contains(page as Page))
               Platform.CreateRenderers(e.Element, context);
            Changed();
         };
         application.DescendantRemoved += (s, e) => Changed();
         application.PropertyChanged += (s, e) =>
         {
            if (e.PropertyName == nameof(Application.MainPage))
               Changed();
         };
         Update();
      }

      static void Add(Page page, List<Page> shown)
      {
         if (page == null)
            return;
         shown.Add(page);
         switch (page)
         {
            case FlyoutPage flyout:
               Add(flyout.Flyout, shown);
               Add(flyout.Detail, shown);
               break;
            case IPageContainer<Page> container:
               Add(container.CurrentPage, shown);
               break;
         }
      }
   }
}
