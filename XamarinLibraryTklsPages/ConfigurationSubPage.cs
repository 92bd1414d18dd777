/*
 * Shows settings rows in a recycling list and passes taps to the owner's ItemTapped handler, which
 * may open an editor through NavigationPushAsync. The tracked editor, _childEditPage, is the
 * shared state: while it is set, taps are ignored and connection changes are passed on to it. It
 * is disposed and cleared when this page appears again or is disposed. Init fills the rows; a
 * later value replaces its row through UpdateValueCell.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using XamarinLibraryTkls;

namespace XamarinLibraryTklsPages
{
    /// <summary>
    /// A further list of settings rows opened from a row of a settings page. A tapped row goes to
    /// ItemTapped, whose handler opens the row's editor through NavigationPushAsync; one editor at
    /// a time, released when the list shows again.
    /// </summary>
    public class ConfigurationSubPage : BaseEditPage
    {
        public Action<ConfigurationCellItem> ItemTapped;

        readonly ObservableCollection<ConfigurationCellItem> _listConfigurationCellItem = new ObservableCollection<ConfigurationCellItem>();
        BaseEditPage _childEditPage = null;

        public ConfigurationSubPage()
        {
            var listView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemTemplate = new ConfigurationTemplateSelector(),
                ItemsSource = _listConfigurationCellItem,
                HasUnevenRows = true,
                BackgroundColor = Color.Transparent,
                SeparatorColor = Color.FromHex("#666666")
            };
            listView.ItemTapped += (s, e) =>
            {
                // Clearing the selection leaves no row highlighted and lets the same row be tapped
                // again.
                listView.SelectedItem = null;
                // A second tap while an editor is tracked does nothing, so one row cannot open two
                // editors.
                if (_childEditPage == null && e.Item is ConfigurationCellItem item)
                {
                    ItemTapped?.Invoke(item);
                }
            };
            Content = listView;
        }

        public void Init(string title, List<ConfigurationCellItem> listConfigurationCellItem)
        {
            Title = title;
            // The rows are refilled in the collection the list is already bound to.
            _listConfigurationCellItem.Clear();
            foreach (var item in listConfigurationCellItem)
            {
                _listConfigurationCellItem.Add(item);
            }
        }

        /// <summary>
        /// ConfigurationCellItem.UpdateValueCell on this page's rows.
        /// </summary>
        public ConfigurationCellItem UpdateValueCell(ConfigurationCellItem configurationCell, string value)
        {
            return ConfigurationCellItem.UpdateValueCell(_listConfigurationCellItem, configurationCell, value);
        }

        public void NavigationPushAsync(Page page)
        {
            // The editor is recorded before the push; a page that is not a BaseEditPage leaves
            // nothing tracked, so taps stay open.
            _childEditPage = page as BaseEditPage;
            Navigation.PushAsync(page);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Coming back from an editor makes this page appear again, which releases that editor.
            ClearChildPage();
        }

        public override void UpdateConnect(bool isConnect)
        {
            base.UpdateConnect(isConnect);
            _childEditPage?.UpdateConnect(isConnect);
        }

        public override void Dispose()
        {
            base.Dispose();
            ClearChildPage();
        }

        void ClearChildPage()
        {
            _childEditPage?.Dispose();
            _childEditPage = null;
        }
    }
}
