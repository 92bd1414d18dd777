using System;
using System.Linq;
using Xamarin.Forms;
using XamarinLibraryTkls;

namespace XamarinLibraryTklsPages
{
    /// <summary>
    /// Picks one entry of a list. Each tap marks the entry and reports it to tappedItem (e.g. to
    /// play a sound); Save hands the marked entry to changeCheckItem and closes the page.
    /// </summary>
    public class EditCheckListPage : BaseEditPage
    {
        public Action<NameCheck> changeCheckItem;
        public Action<NameCheck> tappedItem;

        readonly ListView _listView = new ListView { BackgroundColor = Color.Transparent, HasUnevenRows = true };
        readonly Label _labelComment = new Label { TextColor = Color.White, Margin = new Thickness(10), IsVisible = false };

        public EditCheckListPage()
        {
            var itemTemplate = new DataTemplate(typeof(TextCell));
            itemTemplate.SetBinding(TextCell.TextProperty, nameof(NameCheck.Name));
            itemTemplate.SetValue(TextCell.TextColorProperty, Color.White);
            _listView.ItemTemplate = itemTemplate;
            _listView.ItemTapped += (s, e) => tappedItem?.Invoke(e.Item as NameCheck);
            Content = new StackLayout { Children = { _listView, _labelComment } };
            AddSaveItem();
        }

        /// <param name="checkedTag">the tag of the entry marked first</param>
        public void Init(NameCheck[] items, int checkedTag, string title, string comment = "")
        {
            Title = title;
            _listView.ItemsSource = items;
            _listView.SelectedItem = items.FirstOrDefault(item => item.Tag == checkedTag);
            _labelComment.Text = comment;
            _labelComment.IsVisible = !string.IsNullOrEmpty(comment);
        }

        /// <summary>
        /// Refused while no entry is marked.
        /// </summary>
        protected override bool Apply()
        {
            if (!(_listView.SelectedItem is NameCheck nameCheck))
            {
                return false;
            }
            changeCheckItem?.Invoke(nameCheck);
            return true;
        }
    }
}
