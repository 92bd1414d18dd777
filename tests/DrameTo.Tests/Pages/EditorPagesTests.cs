/*
 * Tests the three editor pages by saving them through their first toolbar item, which Save
 * activates. All walks the logical tree depth-first, so Find can locate the first control of a
 * type without knowing the page layout. Open pushes an editor onto a fresh NavigationPage, so
 * tests can tell whether saving popped it.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using XamarinLibraryTkls;
using XamarinLibraryTklsPages;
using Xunit;

namespace DrameTo.Tests.Pages
{
   public class EditorPagesTests
   {
      public EditorPagesTests() => Forms.Init(new Android.App.Activity(), null);

      static IEnumerable<Element> All(Element element) =>
         new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));

      static T Find<T>(Page page) where T : Element => All(page).OfType<T>().First();

      static void Save(Page page) => ((IMenuItemController)page.ToolbarItems[0]).Activate();

      static NavigationPage Open(Page editor)
      {
         var navigation = new NavigationPage(new ContentPage());
         navigation.PushAsync(editor).Wait();
         return navigation;
      }

      [Fact]
      public void EntryPageHandsTheTextOverAndClosesOnlyWhenAccepted()
      {
         var page = new EditEntryPage();
         var handed = new List<string>();
         // The handler's return value decides acceptance: only 4-character text is accepted.
         page.changeEntryItem += text => { handed.Add(text); return text.Length == 4; };
         page.Init("12", Keyboard.Numeric, Color.Gray, "", "PIN", maxLength: 4);
         var navigation = Open(page);
         var entry = Find<Entry>(page);

         entry.Text = "123";
         Save(page);
         Assert.Same(page, navigation.CurrentPage);
         // Rejected text turns red and the page stays open.
         Assert.Equal(Color.Red, entry.TextColor);

         // While disconnected, saving hands nothing over.
         page.UpdateConnect(false);
         entry.Text = "1234";
         Save(page);
         Assert.Equal(new[] { "123" }, handed);

         page.UpdateConnect(true);
         Save(page);
         Assert.Equal(new[] { "123", "1234" }, handed);
         // Accepted text closes the page.
         Assert.NotSame(page, navigation.CurrentPage);
      }

      [Fact]
      public void StepperPageKeepsTheValueInsideItsRange()
      {
         var page = new EditStepperPage();
         var handed = new List<int>();
         page.changeStepperItem = handed.Add;
         // The initial 150 is clamped to the maximum 99.
         page.Init(150, "Weight factor", 10, 99);
         var entry = Find<Entry>(page);
         Assert.Equal("99", entry.Text);

         // "3" is below the minimum 10 and is handed over as 10; the non-numeric "x" hands
         // nothing.
         entry.Text = "3";
         Save(page);
         entry.Text = "x";
         Save(page);
         Assert.Equal(new[] { 10 }, handed);
      }

      [Fact]
      public void CheckListPageWithoutAMarkedEntryChoosesNothing()
      {
         var page = new EditCheckListPage();
         NameCheck chosen = null;
         page.changeCheckItem += n => chosen = n;
         // Tag 7 matches no entry of the list, so nothing is marked.
         page.Init(TKLSStringConst.ArrayYesNo, 7, "PIN activation");
         var navigation = Open(page);

         // With nothing marked, saving neither calls the handler nor closes the page.
         Save(page);
         Assert.Null(chosen);
         Assert.Same(page, navigation.CurrentPage);
      }
   }
}
