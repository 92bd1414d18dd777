using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace XamarinLibrary
{
    /// <summary>
    /// Popup list to pick one item from; each row shows the item's property named displayMember. A tap on a
    /// row closes the popup and hands the item to resultItemSelect; the cancel button closes it without a pick.
    /// </summary>
    public class SelectPopupList<T> : PopupPage
    {
        public Action<T> resultItemSelect;

        public SelectPopupList(string title, Color titleColor, IList<T> items, string displayMember, string cancelText, T selectedItem = default)
        {
            BackgroundColor = new Color(0, 0, 0, 0.4);

            var template = new DataTemplate(typeof(TextCell));
            template.SetBinding(TextCell.TextProperty, displayMember);
            var listView = new ListView
            {
                ItemsSource = items,
                ItemTemplate = template,
                SelectedItem = selectedItem,
            };
            listView.ItemTapped += async (sender, e) =>
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
                resultItemSelect?.Invoke((T)e.Item);
            };

            var cancel = new AnimatedButton { TextButton = cancelText, HeightRequest = 40, Margin = new Thickness(4) };
            cancel.callback = () => PopupNavigation.Instance.RemovePageAsync(this);

            Content = new StackLayout
            {
                Margin = new Thickness(30, 60),
                BackgroundColor = Color.White,
                Children =
                {
                    new Label { Text = title, TextColor = titleColor, Margin = new Thickness(10), HorizontalTextAlignment = TextAlignment.Center },
                    listView,
                    cancel,
                },
            };
        }
    }
}
