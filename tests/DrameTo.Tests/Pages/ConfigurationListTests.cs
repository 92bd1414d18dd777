/*
 * Covers the configuration list pieces of XamarinLibraryTklsPages:
 * ConfigurationCellItem.UpdateValueCell, the template selector, the TKLSStringConst tag lookup,
 * and ConfigurationSubPage's editor handling. UpdateValueCell builds a new item with the given
 * value and swaps it into an ObservableCollection in place of the old one, so bound lists refresh
 * one row. The constructor initialises Forms before each test, as the views need it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using XamarinLibraryTkls;
using XamarinLibraryTklsPages;
using Xunit;

namespace DrameTo.Tests.Pages
{
   public class ConfigurationListTests
   {
      public ConfigurationListTests() => Forms.Init(new Android.App.Activity(), null);

      [Fact]
      public void UpdateValueCellPutsANewRowInTheOldOnesPlace()
      {
         // The single-argument constructor makes a header row.
         var header = new ConfigurationCellItem("GENERAL");
         var spacer = new ConfigurationCellItem("", "", 0, ConfigurationCellType.ReadonlyEmpty);
         var addr = new ConfigurationCellItem("Network address", "0", 0, ConfigurationCellType.SpinnerNetAddr);
         var list = new ObservableCollection<ConfigurationCellItem> { header, addr, spacer };
         var changes = new List<NotifyCollectionChangedAction>();
         // Records only the kind of each change, to prove a single Replace.
         list.CollectionChanged += (s, e) => changes.Add(e.Action);

         // The last argument false marks the new row invalid.
         var freq = ConfigurationCellItem.UpdateValueCell(list, addr, "5000", false);
         // One Replace rather than a Remove and an Insert, so a bound ListView updates the row
         // where it stands.
         Assert.Equal(new[] { NotifyCollectionChangedAction.Replace }, changes);
         // The new item sits at the old one's index; the neighbours are untouched.
         Assert.Equal(new[] { header, freq, spacer }, list);
         Assert.Equal(("Network address", "5000", ConfigurationCellType.SpinnerNetAddr, false),
            (freq.NameCell, freq.ValueCell, freq.configurationCellType, freq.IsValid));
         // Called without the flag, this row with this value also comes back invalid.
         Assert.False(ConfigurationCellItem.UpdateValueCell(list, freq, "6000").IsValid);

         // A row no longer in the list stays out of it.
         var stale = ConfigurationCellItem.UpdateValueCell(list, addr, "7");
         // The item is still built and returned with the value, though nothing in the list was
         // replaced.
         Assert.Equal("7", stale.ValueCell);
         Assert.DoesNotContain(stale, list);
         Assert.Equal(3, list.Count);
      }

      [Fact]
      public void TemplateSelectorPicksHeaderAndValueTemplates()
      {
         DataTemplateSelector selector = new ConfigurationTemplateSelector();
         var listView = new ListView();
         var header = selector.SelectTemplate(new ConfigurationCellItem("AUDIO"), listView);
         var row = selector.SelectTemplate(new ConfigurationCellItem("Sound", "On", 0, ConfigurationCellType.editCheckList), listView);
         // Headers and value rows get different templates; the tank row shares the value template.
         Assert.NotSame(header, row);
         Assert.Same(row, selector.SelectTemplate(new ConfigurationCellItem("Tank", "", 0, ConfigurationCellType.tank), listView));

         var headerCell = (ViewCell)header.CreateContent();
         var rowCell = (ViewCell)row.CreateContent();
         // With an empty collection, UpdateValueCell only builds the item, here an invalid one
         // with the value 5000.
         rowCell.BindingContext = ConfigurationCellItem.UpdateValueCell(new ObservableCollection<ConfigurationCellItem>(),
            new ConfigurationCellItem("Full tank frequency", "", 16, ConfigurationCellType.SpinnerFullTankFreq), "5000", false);
         var labels = ((Grid)rowCell.View).Children.Cast<Label>().ToArray();
         Assert.Equal(new[] { "Full tank frequency", "5000" }, labels.Select(l => l.Text));
         // An invalid value is shown in red.
         Assert.Equal(Color.Red, labels[1].TextColor);
         Assert.IsType<Label>(((ContentView)headerCell.View).Content);
      }

      [Fact]
      public void SearchByTagFindsTheNameOrNothing()
      {
         Assert.Equal("Yes", TKLSStringConst.SearchByTag(TKLSStringConst.ArrayYesNo, 1));
         // An absent tag gives an empty string, not null.
         Assert.Equal("", TKLSStringConst.SearchByTag(TKLSStringConst.ArrayYesNo, 2));
      }

      [Fact]
      public void SubPageOpensOneEditorAtATimeAndUpdatesItsOwnRows()
      {
         var level = new ConfigurationCellItem("Upper threshold", "10", 34, ConfigurationCellType.EditEntryItemOutRangeLevelUp);
         var page = new ConfigurationSubPage();
         page.Init("Out of range", new List<ConfigurationCellItem> { level });
         var navigation = new NavigationPage(new ContentPage());
         navigation.PushAsync(page).Wait();
         var listView = (ListView)page.Content;
         var editor = new EditEntryPage();
         var tapped = new List<ConfigurationCellItem>();
         // The handler pushes the editor, as a real tap handler would.
         page.ItemTapped += item => { tapped.Add(item); page.NavigationPushAsync(editor); };

         listView.NotifyRowTapped(0, null);
         // The second tap comes while the editor is open and must not reach the handler.
         listView.NotifyRowTapped(0, null);
         Assert.Equal(new[] { level }, tapped);
         Assert.Same(editor, navigation.CurrentPage);

         // A disconnect reaches the open editor.
         page.UpdateConnect(false);
         // The disconnect passed to the page disables the open editor's content.
         Assert.False(editor.Content.IsEnabled);

         var updated = page.UpdateValueCell(level, "20");
         // The page's own list now holds only the new row.
         Assert.Equal(new[] { updated }, listView.ItemsSource.Cast<ConfigurationCellItem>());
         // The row's bUpdate of 34 carries over to the new item.
         Assert.Equal(34, updated.bUpdate);
      }
   }
}
