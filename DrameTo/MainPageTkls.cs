/*
 * Builds the root flyout layout: the menu page becomes the flyout, and a navigation stack starting
 * at the BLE device list becomes the detail, with bar colours taken from application resources.
 * The menu page receives this page, and the list page receives the menu page.
 */
using DrameTo.Resource;
using Xamarin.Forms;

namespace DrameTo
{
    /// <summary>
    /// Главная страница с боковым меню
    /// </summary>
    public class MainPageTkls : FlyoutPage
    {
        public MainPageTkls()
        {
            MainMenuPage menuPage = new MainMenuPage(this);
            NavigationPage navigationPage = new NavigationPage(new ListBleDevicesPage(menuPage));
            navigationPage.BarBackgroundColor = (Color)Application.Current.Resources["BarBackgroundColor"];
            navigationPage.BarTextColor = (Color)Application.Current.Resources["BarTextColor"];
            menuPage.Title = AGResources.StringMenu;
            Flyout = menuPage;
            Detail = navigationPage;
            // On tablets the menu is forced to open as an overlay over the detail instead of the
            // platform's default layout.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover;
            }
        }
    }
}
