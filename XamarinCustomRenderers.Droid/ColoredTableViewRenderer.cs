/*
 * Registers an Android TableView renderer that recolors row separators and header text for
 * ColoredTableView. GetModelRenderer substitutes a nested model renderer. Its constructor walks
 * the sections once to record the flat list positions of section title rows. GetView lets the base
 * build each row, then reaches into the row's LinearLayout children to set the text color, an
 * optional asset font for title rows, and the separator color. Any exception while doing so is
 * swallowed, and the row is returned as the base built it, including changes made before the
 * exception.
 */
[assembly: Xamarin.Forms.ExportRenderer(typeof(XamarinCustomRenderers.ColoredTableView), typeof(XamarinCustomRenderers.Droid.ColoredTableViewRenderer))]
namespace XamarinCustomRenderers.Droid
{
    using Android.Content;
    using Android.Graphics;
    using Android.Widget;
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Xamarin.Forms.Platform.Android;
    using ColoredTableView = XamarinCustomRenderers.ColoredTableView;

    public class ColoredTableViewRenderer : TableViewRenderer
    {
        public ColoredTableViewRenderer(Context context) : base(context)
        {
        }

        public static void InitRenderer()
        {
        }
        
        protected override TableViewModelRenderer GetModelRenderer(Android.Widget.ListView listView, TableView view)

        {
            return new CustomHeaderTableViewModelRenderer(Context, listView, view);
        }

        #region Subclasses

        private class CustomHeaderTableViewModelRenderer : TableViewModelRenderer
        {
            private readonly ColoredTableView _coloredTableView;
            private readonly Context _context;
            /// <summary>
            /// Flat adapter positions of section title rows; filled only in the constructor.
            /// </summary>
            private readonly List<int> _listIdxHeaderSection = new List<int>();

            public CustomHeaderTableViewModelRenderer(Context context, Android.Widget.ListView listView, TableView view) : base(context, listView, view)
            {
                // Null when the given TableView is not a ColoredTableView.
                this._coloredTableView = view as ColoredTableView;
                this._context = context;

                // Example: a section titled A with 2 cells, an untitled one with 3 cells, then a
                // section titled B with 1 cell. Tracing the loop: A adds 0 and the count becomes
                // 3, the untitled section makes it 6, and B adds 6 and ends at 8. The list holds 0
                // and 6.
                int countItems = 0;
                foreach (TableSection tbs in view.Root)
                {
                    if (!string.IsNullOrEmpty(tbs.Title))
                    {
                        _listIdxHeaderSection.Add(countItems);
                        countItems++;
                    }
                    countItems += tbs.Count;
                }
            }

            public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
            {
                var view = base.GetView(position, convertView, parent);

                var cell = GetCellForPosition(position);

                switch (cell)
                {
                    case TextCell textCell:
                        try
                        {
                            // Expects the row to be a LinearLayout. Its first child holds, as its
                            // second child, a layout whose first child is the label TextView. The
                            // row's second child is the separator view. Any other shape throws a
                            // cast error and falls into the catch.
                            var cTv = (LinearLayout)view;
                            var tv = (TextView)((LinearLayout)((LinearLayout)cTv.GetChildAt(0)).GetChildAt(1)).GetChildAt(0);
                            var viewSeparator = cTv.GetChildAt(1);
                            tv.SetTextColor(textCell.TextColor.ToAndroid());

                            // Only positions recorded as section titles get the custom font. Other
                            // text rows keep the base typeface.
                            if (_listIdxHeaderSection.Contains(position))
                            {
                                string fontName = _coloredTableView.TableSectionFontFamily;
                                if (!string.IsNullOrEmpty(fontName))
                                {
                                    // Only the text before the first '#' is used as the asset
                                    // path; for example, "Fonts/A.ttf#A" becomes "Fonts/A.ttf".
                                    int idxHashTag = fontName.IndexOf("#");
                                    if (idxHashTag != -1)
                                    {
                                        fontName = fontName.Substring(0, idxHashTag);
                                    }
                                    // A typeface is created from assets each time a title row is
                                    // bound. If the asset is missing, this throws and the catch
                                    // skips the separator color for that row as well.
                                    Typeface type = Typeface.CreateFromAsset(_context.Assets, fontName);
                                    tv.SetTypeface(type, TypefaceStyle.Normal);
                                }
                            }

                            viewSeparator.SetBackgroundColor(_coloredTableView.SeparatorColor.ToAndroid());
                        }
                        catch (System.Exception)
                        {
                        }
                        break;

                    // Any other cell type only has its separator recolored.
                    case Cell _:
                        try
                        {
                            // Modify the separator color
                            var cView = (LinearLayout)view;
                            var viewSeparator = cView.GetChildAt(1);
                            viewSeparator.SetBackgroundColor(_coloredTableView.SeparatorColor.ToAndroid());
                        }
                        catch
                        {
                        }
                        break;

                }

                return view;
            }
            #endregion
        }
    }
}
