// Stand-in for Rg.Plugins.Popup's PopupNavigation, its extensions on INavigation and Popup.Init /
// SendBackPressed (not served here; no screen): a stack of shown popups, each hung under Application.Current
// (so that its resources resolve) and told that it appears and disappears.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
   public class PopupNavigation
   {
      readonly List<PopupPage> _stack = new List<PopupPage>();

      public static PopupNavigation Instance { get; } = new PopupNavigation();

      public IReadOnlyList<PopupPage> PopupStack
      {
         get { lock (_stack) return _stack.ToArray(); }
      }

      public Task PushAsync(PopupPage page, bool animate = true)
      {
         lock (_stack)
         {
            if (_stack.Contains(page))
               throw new InvalidOperationException("The page has been pushed already.");
            _stack.Add(page);
         }
         page.Parent = Application.Current;
         page.SendAppearing();
         return Task.CompletedTask;
      }

      public Task PopAsync(bool animate = true)
      {
         PopupPage page;
         lock (_stack)
         {
            if (_stack.Count == 0)
               throw new IndexOutOfRangeException("No popup page to pop.");
            page = _stack[_stack.Count - 1];
         }
         return RemovePageAsync(page, animate);
      }

      public Task RemovePageAsync(PopupPage page, bool animate = true)
      {
         lock (_stack)
         {
            if (!_stack.Remove(page))
               throw new InvalidOperationException("The page is not in the popup stack.");
         }
         page.SendDisappearing();
         page.Parent = null;
         return Task.CompletedTask;
      }
   }
}

namespace Rg.Plugins.Popup.Extensions
{
   public static class NavigationExtension
   {
      public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true) =>
         PopupNavigation.Instance.PushAsync(page, animate);
   }
}

namespace Rg.Plugins.Popup
{
   public static class Popup
   {
      public static void Init(Android.Content.Context context)
      {
      }

      /// <summary>Back pressed: closes the top popup (unless it keeps itself open); with none shown runs the handler.</summary>
      public static bool SendBackPressed(Action backPressedHandler = null)
      {
         var stack = PopupNavigation.Instance.PopupStack;
         if (stack.Count > 0)
         {
            var top = stack[stack.Count - 1];
            if (!top.SendBackButtonPressed())
               PopupNavigation.Instance.RemovePageAsync(top);
            return true;
         }
         backPressedHandler?.Invoke();
         return false;
      }
   }
}
