using System;
using System.IO;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinCustomRenderers;
using XamarinCustomRenderers.Droid;
using Xunit;
using AColor = Android.Graphics.Color;
using FormsPlatform = Xamarin.Forms.Platform.Android.Platform;

namespace DrameTo.Tests.Renderers
{
   public class CustomRendererTests
   {
      static readonly Context Context = new Context();

      static CustomRendererTests() => Forms.Init(Context, null);

      static TRenderer Render<TRenderer>(VisualElement element) => (TRenderer)FormsPlatform.CreateRendererWithContext(element, Context);

      static AColor Filter(Drawable drawable) => ((Android.Graphics.PorterDuffColorFilter)drawable.ColorFilter).Color;

      [Fact]
      public void SwitchTintsTrackAndThumbForOnOffAndDisabled()
      {
         var element = new SwitchExtended { IsToggled = true, CheckedColor = Color.Lime, UnCheckedColor = Color.Red, ThumbColor = Color.Blue };
         bool? toggled = null;
         element.Toggled += (s, e) => toggled = e.Value;
         var native = Render<SwitchExtendedDroid>(element).Control;
         Assert.True(native.Checked);
         Assert.Equal(AColor.Argb(255, 0, 255, 0), Filter(native.TrackDrawable));
         Assert.Equal(AColor.Argb(255, 0, 0, 255), Filter(native.ThumbDrawable));

         native.Toggle();
         Assert.False(element.IsToggled);
         Assert.False(toggled);
         Assert.Equal(AColor.Argb(153, 255, 0, 0), Filter(native.TrackDrawable));

         element.IsEnabled = false;
         Assert.Equal(AColor.Argb(153, 255, 89, 89), Filter(native.TrackDrawable));
         Assert.Equal(AColor.Argb(255, 89, 89, 255), Filter(native.ThumbDrawable));

         element.IsToggled = true;
         Assert.True(native.Checked);
      }

      [Fact]
      public void ColoredTableViewFromXamlColoursSeparatorsTextAndSectionFont()
      {
         string assets = Directory.CreateTempSubdirectory().FullName;
         File.WriteAllBytes(Path.Combine(assets, "Font.ttf"), new byte[16]);
         var context = new Context { Assets = new AssetManager(assets) };
         var table = new ColoredTableView().LoadFromXaml(
            "<c:ColoredTableView xmlns='http://xamarin.com/schemas/2014/forms' xmlns:c='clr-namespace:XamarinCustomRenderers;assembly=XamarinCustomRenderers'"
            + " SeparatorColor='White' TableSectionFontFamily='Font.ttf#Family'><TableRoot>"
            + "<TableSection Title='Version' TextColor='Yellow'><TextCell Text='1.0' TextColor='Gray' /></TableSection>"
            + "<TableSection><ViewCell><Label Text='NFC' /></ViewCell></TableSection>"
            + "</TableRoot></c:ColoredTableView>");
         Assert.Equal(Color.White, table.SeparatorColor);

         var list = ((ColoredTableViewRenderer)FormsPlatform.CreateRendererWithContext(table, context)).Control;
         Assert.Equal(3, list.Adapter.Count);
         TextView Text(ViewGroup row) => (TextView)((ViewGroup)((ViewGroup)row.GetChildAt(0)).GetChildAt(1)).GetChildAt(0);
         AColor Separator(ViewGroup row) => ((ColorDrawable)row.GetChildAt(1).Background).Color;
         var rows = new ViewGroup[3];
         for (int i = 0; i < 3; i++)
         {
            rows[i] = (ViewGroup)list.Adapter.GetView(i, null, list);
            Assert.Equal(AColor.White, Separator(rows[i]));
         }
         Assert.Equal("Version", Text(rows[0]).Text);
         Assert.Equal("Font.ttf", Text(rows[0]).Typeface.AssetPath);
         Assert.Equal(AColor.Argb(255, 255, 255, 0), Text(rows[0]).CurrentTextColor);
         Assert.Null(Text(rows[1]).Typeface.AssetPath);
         Assert.Equal(AColor.Argb(255, 128, 128, 128), Text(rows[1]).CurrentTextColor);
      }

      [Fact]
      public void ListViewExtendedHidesThePressedHighlightAndRestoresIt()
      {
         var element = new ListViewExtended { EnableSelection = false };
         var native = Render<ListViewExtendedRenderer>(element).Control;
         Assert.Equal(AColor.Transparent, ((ColorDrawable)native.Selector).Color);
         Assert.Equal(0, native.CacheColorHint.A);

         element.EnableSelection = true;
         Assert.IsType<StateListDrawable>(native.Selector);
         Assert.Equal(AColor.Black, native.CacheColorHint);
      }

      [Fact]
      public void RoundBorderPickersDrawTheirBorderAndTakeTheWidthOfTheirText()
      {
         var date = new RoundBorderDatePicker { BorderWidth = 1.5, BorderColor = Color.Red, BorderRadius = 8, Format = "dd.MM.yy", Date = new DateTime(2024, 5, 12) };
         var time = new RoundBorderTimePicker { BorderWidth = 1.5, BorderColor = Color.Red, BorderRadius = 8, Format = "HH:mm", Time = new TimeSpan(9, 30, 0) };
         EditText[] natives = { Render<RoundBorderDatePickerRendererDroid>(date).Control, Render<RoundBorderTimePickerRendererDroid>(time).Control };
         foreach (var native in natives)
         {
            var border = (GradientDrawable)native.Background;
            Assert.Equal((2, AColor.Argb(255, 255, 0, 0), 8f), (border.StrokeWidth, border.StrokeColor, border.CornerRadius));
            Assert.True(native.IsSingleLine);
         }

         date.Date = new DateTime(2024, 5, 13);
         time.Time = new TimeSpan(9, 31, 0);
         double dateWidth = date.WidthRequest, timeWidth = time.WidthRequest;
         Assert.True(dateWidth > 0 && timeWidth > 0);
         date.Format = "dd MMMM yyyy";
         time.Format = "HH:mm:ss";
         Assert.True(date.WidthRequest > dateWidth && time.WidthRequest > timeWidth);

         date.BorderWidth = 3;
         Assert.Equal(6, ((GradientDrawable)natives[0].Background).StrokeWidth);
      }

      [Fact]
      public void CollectionViewExtendedLetsTheUserScrollOnlyWhenEnabled()
      {
         var element = new CollectionViewExtended { IsEnableTouchScrolling = false };
         var renderer = Render<CollectionViewExtendedRenderer>(element);
         var move = MotionEvent.Obtain(0, 0, MotionEventActions.Move, 10, 40, 0);
         Assert.False(renderer.OnInterceptTouchEvent(move) || renderer.OnTouchEvent(move));

         element.IsEnableTouchScrolling = true;
         Assert.True(renderer.OnInterceptTouchEvent(move) && renderer.OnTouchEvent(move));
      }
   }
}
