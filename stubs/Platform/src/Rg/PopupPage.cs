// Stand-in for Rg.Plugins.Popup's PopupPage (not served here): a page shown over the current one by
// PopupNavigation; a tap on its background closes it unless OnBackgroundClicked says no.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
   public class PopupPage : ContentPage
   {
      public bool CloseWhenBackgroundIsClicked { get; set; } = true;

      protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

      /// <summary>The back button closes the popup unless an override returns true.</summary>
      protected override bool OnBackButtonPressed() => false;

      /// <summary>A tap on the background, as the screen would report it.</summary>
      public void SendBackgroundClick()
      {
         if (OnBackgroundClicked())
            Services.PopupNavigation.Instance.RemovePageAsync(this);
      }
   }
}
