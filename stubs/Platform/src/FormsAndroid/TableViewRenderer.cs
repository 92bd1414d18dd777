// Stand-in for TableViewRenderer and TableViewModelRenderer of Xamarin.Forms.Platform.Android (Android can't
// run here): a table is an Android ListView whose adapter makes one row per section title and per cell. A
// row is a vertical LinearLayout of the cell's view and a one-pixel separator; a text cell's view is
// [image slot, [text, detail]].
using System.Collections.Generic;
using AContext = global::Android.Content.Context;
using AView = global::Android.Views.View;
using AViewGroup = global::Android.Views.ViewGroup;
using AColor = global::Android.Graphics.Color;
using AListView = global::Android.Widget.ListView;
using ALinearLayout = global::Android.Widget.LinearLayout;
using ATextView = global::Android.Widget.TextView;
using AOrientation = global::Android.Widget.Orientation;
using AListAdapter = global::Android.Widget.IListAdapter;

namespace Xamarin.Forms.Platform.Android
{
   public class TableViewRenderer : ViewRenderer<TableView, AListView>
   {
      public TableViewRenderer(AContext context) : base(context)
      {
      }

      protected override void OnElementChanged(ElementChangedEventArgs<TableView> e)
      {
         if (e.NewElement != null)
         {
            if (Control == null)
            {
               SetNativeControl(new AListView(Context));
            }
            Control.Adapter = GetModelRenderer(Control, e.NewElement);
         }
         base.OnElementChanged(e);
      }

      protected virtual TableViewModelRenderer GetModelRenderer(AListView listView, TableView view) =>
         new TableViewModelRenderer(Context, listView, view);
   }

   public class TableViewModelRenderer : Java.Lang.Object, AListAdapter
   {
      static readonly AColor DividerColor = AColor.Argb(255, 0xD0, 0xD0, 0xD0);

      readonly AContext _context;
      readonly List<Cell> _rows = new List<Cell>();

      public TableViewModelRenderer(AContext context, AListView listView, TableView view)
      {
         _context = context;
         foreach (TableSection section in view.Root)
         {
            if (!string.IsNullOrEmpty(section.Title))
            {
               _rows.Add(new TextCell { Text = section.Title, TextColor = section.TextColor });
            }
            _rows.AddRange(section);
         }
      }

      public int Count => _rows.Count;

      /// <summary>
      /// The cell shown at a row: a section title is shown as a text cell.
      /// </summary>
      protected Cell GetCellForPosition(int position) => _rows[position];

      public virtual AView GetView(int position, AView convertView, AViewGroup parent)
      {
         var cell = GetCellForPosition(position);
         var row = new ALinearLayout(_context) { Orientation = AOrientation.Vertical };
         row.AddView(cell is TextCell textCell ? TextCellView(textCell) : new AViewGroup(_context));
         var separator = new AView(_context) { LayoutParameters = new AViewGroup.LayoutParams(AViewGroup.LayoutParams.MatchParent, 1) };
         separator.SetBackgroundColor(DividerColor);
         row.AddView(separator);
         return row;
      }

      AView TextCellView(TextCell cell)
      {
         var text = new ATextView(_context) { Text = cell.Text };
         if (!cell.TextColor.IsDefault)
         {
            text.SetTextColor(cell.TextColor.ToAndroid());
         }
         var detail = new ATextView(_context) { Text = cell.Detail };
         var texts = new ALinearLayout(_context) { Orientation = AOrientation.Vertical };
         texts.AddView(text);
         texts.AddView(detail);
         var view = new ALinearLayout(_context) { Orientation = AOrientation.Horizontal };
         view.AddView(new AView(_context));
         view.AddView(texts);
         return view;
      }
   }
}
