// Stand-in for Rg.Plugins.Popup's PopupPage (not served here): a page shown over the current one by
// PopupNavigation. There is no screen, so no tap on its background is ever reported to OnBackgroundClicked.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
   public class PopupPage : ContentPage
   {
      /// <summary>Whether a tap on the background closes the popup.</summary>
      protected virtual bool OnBackgroundClicked() => true;

      /// <summary>The back button closes the popup unless an override returns true.</summary>
      protected override bool OnBackButtonPressed() => false;
   }
}
