// Part of the host stand-in for the phone's screen: what the app shows, as text, read from the Forms page tree.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidHost
{
   static class Screen
   {
      /// <summary>
      /// The title of the page in front (a popup over the pages) and the rows of its list, each row as the lines its cell shows; a page
      /// without rows shows its text instead (e.g. what it is waiting for).
      /// </summary>
      public static string Text(Page root)
      {
         var text = new StringBuilder();
         Page page = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.LastOrDefault() ?? Front(root);
         if (page == null)
         {
            return "(no page)\n";
         }
         text.AppendLine(page.Title);
         int header = text.Length;
         var list = FindList(page);
         if (list is ListView listView)
         {
            var cells = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
            for (int i = 0; i < cells.Count; i++)
            {
               AppendRow(text, Lines(cells[i]));
            }
         }
         else if (list is ItemsView itemsView && itemsView.ItemsSource != null)
         {
            foreach (object item in itemsView.ItemsSource)
            {
               var template = itemsView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, itemsView) : itemsView.ItemTemplate;
               var content = template?.CreateContent() as BindableObject;
               if (content != null)
               {
                  content.BindingContext = item;
               }
               AppendRow(text, content is Element element ? Lines(element) : new List<string> { item?.ToString() });
            }
         }
         if (text.Length == header && page is ContentPage contentPage && contentPage.Content != null)
         {
            Lines(contentPage.Content).ForEach(line => text.Append("   ").AppendLine(line));
         }
         return text.ToString();
      }

      /// <summary>
      /// The page the user sees: the detail of a flyout, the top of a navigation stack or a modal one, the
      /// current child of a tabbed or carousel page.
      /// </summary>
      static Page Front(Page page)
      {
         if (page?.Navigation.ModalStack.Count > 0)
         {
            return Front(page.Navigation.ModalStack.Last());
         }
         return page switch
         {
            FlyoutPage flyout => Front(flyout.IsPresented ? flyout.Flyout : flyout.Detail),
            NavigationPage navigation => Front(navigation.CurrentPage),
            IPageContainer<Page> container => Front(container.CurrentPage) ?? page,
            _ => page
         };
      }

      /// <summary>
      /// The first shown ListView or CollectionView in the element.
      /// </summary>
      static VisualElement FindList(Element element)
      {
         if (element is VisualElement visual && !visual.IsVisible)
         {
            return null;
         }
         if (element is ListView || element is ItemsView)
         {
            return (VisualElement)element;
         }
         return ((IElementController)element).LogicalChildren.Select(FindList).FirstOrDefault(list => list != null);
      }

      static void AppendRow(StringBuilder text, List<string> lines)
      {
         for (int i = 0; i < lines.Count; i++)
         {
            text.Append(i == 0 ? " * " : "   ").AppendLine(lines[i]);
         }
      }

      /// <summary>
      /// The text an element shows, line by line: a grid row by row with its columns side by side, other layouts
      /// child after child; the text of labels (with their spans) and of text cells.
      /// </summary>
      static List<string> Lines(Element element)
      {
         switch (element)
         {
            case VisualElement visual when !visual.IsVisible:
               return new List<string>();
            case Label label:
               string shown = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
               return string.IsNullOrWhiteSpace(shown) ? new List<string>() : new List<string> { shown.Trim() };
            case TextCell cell:
               return new[] { cell.Text, cell.Detail }.Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
            case ViewCell cell:
               return cell.View == null ? new List<string>() : Lines(cell.View);
            case Grid grid:
               var lines = new List<string>();
               foreach (var row in grid.Children.GroupBy(Grid.GetRow).OrderBy(r => r.Key))
               {
                  var parts = row.OrderBy(Grid.GetColumn).Select(Lines).Where(l => l.Count > 0).ToList();
                  if (parts.All(l => l.Count == 1))
                  {
                     if (parts.Count > 0)
                     {
                        lines.Add(string.Join("  ", parts.Select(l => l[0])));
                     }
                  }
                  else
                  {
                     lines.AddRange(parts.SelectMany(l => l));
                  }
               }
               return lines;
            default:
               return ((IElementController)element).LogicalChildren.SelectMany(Lines).ToList();
         }
      }
   }
}
