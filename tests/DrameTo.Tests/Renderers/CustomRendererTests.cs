/*
 * Builds each custom control's Android renderer and checks the native view it produces: switch
 * tints, table separators and header fonts, list selectors, entry gravity, picker borders and
 * widths, and touch scrolling. Some renderers are built alone on a shared Context through Render;
 * others are reached inside the running app through AppDriver. Standalone tests either change the
 * Forms element and read the native control, or act on the native control and read the element, so
 * the binding is checked in both directions. The app-driven tests share BleFixture through the Ble
 * collection and open pages the way a user would.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using DrameTo.Droid;
using DrameTo.MainMenu;
using DrameTo.Tests.Ble;
using DrameTo.Tests.Jobs;
using Xamarin.Forms;
using XamarinCustomRenderers;
using XamarinCustomRenderers.Droid;
using XamarinLibraryTklsPages;
using Xunit;
using static DrameTo.Tests.Jobs.AppDriver;
using AColor = Android.Graphics.Color;
using ListView = Xamarin.Forms.ListView;
using FormsPlatform = Xamarin.Forms.Platform.Android.Platform;

namespace DrameTo.Tests.Renderers
{
   /// <summary>
   /// Joins the Ble collection so xUnit passes this class the same BleFixture that the
   /// AppDriver-based tests connect through.
   /// </summary>
   [Collection("Ble")]
   public class CustomRendererTests
   {
      static readonly Context Context = new Context();

      readonly BleFixture _ble;

      public CustomRendererTests(BleFixture ble) => _ble = ble;

      /// <summary>
      /// The static constructor runs before the first use of the class's statics, so Forms.Init
      /// runs once on the shared Context before any Render call.
      /// </summary>
      static CustomRendererTests() => Forms.Init(Context, null);

      /// <summary>
      /// The cast throws InvalidCastException if Forms creates a different renderer type for the
      /// element, so a wrong registration fails the test here.
      /// </summary>
      static TRenderer Render<TRenderer>(VisualElement element) => (TRenderer)FormsPlatform.CreateRendererWithContext(element, Context);

      /// <summary>
      /// Reads the colour a renderer tinted a drawable with; the cast assumes a
      /// PorterDuffColorFilter, and any other filter fails the test with an exception.
      /// </summary>
      static AColor Filter(Drawable drawable) => ((Android.Graphics.PorterDuffColorFilter)drawable.ColorFilter).Color;

      [Fact]
      public void SwitchTintsTrackAndThumbForOnOffAndDisabled()
      {
         // While toggled, Lime and Blue must show as opaque ARGB (255,0,255,0) on the track and
         // (255,0,0,255) on the thumb; the off track is expected at alpha 153 of 255, which is 60
         // percent.
         var element = new SwitchExtended { IsToggled = true, CheckedColor = Color.Lime, UnCheckedColor = Color.Red, ThumbColor = Color.Blue };
         bool? toggled = null;
         element.Toggled += (s, e) => toggled = e.Value;
         var renderer = Render<SwitchExtendedDroid>(element);
         var native = renderer.Control;
         Assert.True(native.Checked);
         Assert.Equal(AColor.Argb(255, 0, 255, 0), Filter(native.TrackDrawable));
         Assert.Equal(AColor.Argb(255, 0, 0, 255), Filter(native.ThumbDrawable));

         // Toggling the native switch must flow back to the element: IsToggled becomes false and
         // the Toggled event fires with false, recorded in toggled.
         native.Toggle();
         Assert.False(element.IsToggled);
         Assert.False(toggled);
         Assert.Equal(AColor.Argb(153, 255, 0, 0), Filter(native.TrackDrawable));

         // Disabling repaints both the track and the thumb in lighter colours, and setting
         // IsToggled afterwards must still reach the native control.
         element.IsEnabled = false;
         Assert.Equal(AColor.Argb(153, 255, 89, 89), Filter(native.TrackDrawable));
         Assert.Equal(AColor.Argb(255, 89, 89, 255), Filter(native.ThumbDrawable));

         element.IsToggled = true;
         Assert.True(native.Checked);

         // a recycled cell hands the renderer another switch
         var recycled = new SwitchExtended { CheckedColor = Color.Lime, UnCheckedColor = Color.Red, ThumbColor = Color.Red };
         // SetElement swaps the element under the same native switch; the switch must take the new
         // element's unchecked state and red thumb, and later native toggles must update recycled
         // rather than the first element.
         renderer.SetElement(recycled);
         Assert.Equal((false, AColor.Argb(255, 255, 0, 0)), (native.Checked, Filter(native.ThumbDrawable)));
         native.Toggle();
         Assert.True(recycled.IsToggled);
      }

      /// <summary>
      /// Assumes each table row is a ViewGroup whose second child is the separator view, painted
      /// with a ColorDrawable.
      /// </summary>
      static AColor Separator(ViewGroup list, int row) => ((ColorDrawable)((ViewGroup)list.GetChildAt(row)).GetChildAt(1).Background).Color;

      [Fact]
      public void SideMenuAndAboutTablesColourTheirSeparatorsAndTheAboutHeadersTakeTheirFont()
      {
         using var app = new AppDriver(_ble);
         // Every row of the flyout's table must draw a white separator.
         var menu = RendererOf<ColoredTableViewRenderer>(Find<ColoredTableView>(app.Main.Flyout)).Control;
         Assert.All(Enumerable.Range(0, menu.ChildCount), row => Assert.Equal(AColor.White, Separator(menu, row)));

         app.TapMenu("vctAbout");
         var about = RendererOf<ColoredTableViewRenderer>((VisualElement)app.WaitPage<AboutPage>().Content).Control;
         // The chain of child indexes walks from row 0 down to the section header's TextView, so
         // it follows the view layout the renderer builds for that row.
         var header = (TextView)((ViewGroup)((ViewGroup)((ViewGroup)about.GetChildAt(0)).GetChildAt(0)).GetChildAt(1)).GetChildAt(0);
         Assert.Equal(("RobotoCondensed-SK-Regular.ttf", AColor.Argb(255, 0xFF, 0xCB, 0x02)), (header.Typeface.AssetPath, header.CurrentTextColor));
         Assert.Equal(new[] { AColor.Argb(255, 0x66, 0x66, 0x66), AColor.Argb(255, 0x66, 0x66, 0x66) }, new[] { Separator(about, 0), Separator(about, 1) });
      }

      [Fact]
      public void SensorPageListHidesThePressedHighlightAndEditorsCentreTheirEntryOnlyWhenAsked()
      {
         using var app = new AppDriver(_ble);
         using var tkls = new SensorSession(app, "TKLS-100234");
         var list = Find<ListViewExtended>(tkls.Page);
         var native = RendererOf<ListViewExtendedRenderer>(list).Control;
         // By default the selector is a transparent ColorDrawable and the cache colour hint has
         // zero alpha, so a pressed row shows no highlight.
         Assert.Equal((AColor.Transparent, 0), (((ColorDrawable)native.Selector).Color, native.CacheColorHint.A));
         // EnableSelection is set on the UI thread; turning it on must give a StateListDrawable
         // selector and a black cache hint.
         OnUi(() => list.EnableSelection = true);
         Assert.Equal((true, AColor.Black), (native.Selector is StateListDrawable, native.CacheColorHint));

         Tap(tkls.OpenMenu<MenuSettingsPage>(app), "bConfiguration");
         var config = app.WaitPage<ConfigurationPage>();
         // Opens the editor page for one configuration row and returns its entry's gravity. It
         // first waits for the list to be filled; after reading, it goes back and waits for
         // ConfigurationPage so the next call starts from the same page.
         GravityFlags Gravity<TEditor>(ConfigurationCellType row) where TEditor : Page
         {
            WaitUntil(() => Find<ListView>(config).ItemsSource != null, "the configuration");
            TapRow(Find<ListView>(config), item => ((ConfigurationCellItem)item).configurationCellType == row);
            var entry = RendererOf<ExtendedEntryRenderer>(Find<Entry>(app.WaitPage<TEditor>())).Control;
            app.Back();
            app.WaitPage<ConfigurationPage>();
            return entry.Gravity;
         }
         // The address row opens a stepper page that centres its entry, while the full-tank
         // frequency row opens an entry page that stays left-aligned.
         Assert.Equal(GravityFlags.Center, Gravity<EditStepperPage>(ConfigurationCellType.SpinnerNetAddr));
         Assert.Equal(GravityFlags.Left, Gravity<EditEntryPage>(ConfigurationCellType.SpinnerFullTankFreq));
      }

      [Fact]
      public void RoundBorderPickersDrawTheirBorderAndTakeTheWidthOfTheirText()
      {
         var date = new RoundBorderDatePicker { BorderWidth = 1.5, BorderColor = Color.Red, BorderRadius = 8, Format = "dd.MM.yy", Date = new DateTime(2024, 5, 12) };
         var time = new RoundBorderTimePicker { BorderWidth = 1.5, BorderColor = Color.Red, BorderRadius = 8, Format = "HH:mm", Time = new TimeSpan(9, 30, 0) };
         // Both pickers render into EditText controls with a GradientDrawable border; the
         // assertions expect a BorderWidth of 1.5 to give a stroke of 2, and a radius of 8 to give
         // 8f.
         EditText[] natives = { Render<RoundBorderDatePickerRendererDroid>(date).Control, Render<RoundBorderTimePickerRendererDroid>(time).Control };
         foreach (var native in natives)
         {
            var border = (GradientDrawable)native.Background;
            Assert.Equal((2, AColor.Argb(255, 255, 0, 0), 8f), (border.StrokeWidth, border.StrokeColor, border.CornerRadius));
            Assert.True(native.IsSingleLine);
         }

         date.Date = new DateTime(2024, 5, 13);
         time.Time = new TimeSpan(9, 31, 0);
         // Widths are read once after a value change and again after switching to a longer format,
         // which must raise WidthRequest on both pickers.
         double dateWidth = date.WidthRequest, timeWidth = time.WidthRequest;
         Assert.True(dateWidth > 0 && timeWidth > 0);
         date.Format = "dd MMMM yyyy";
         time.Format = "HH:mm:ss";
         Assert.True(date.WidthRequest > dateWidth && time.WidthRequest > timeWidth);

         // Changing BorderWidth after rendering must rebuild the border, here expected as a stroke
         // of 6.
         date.BorderWidth = 3;
         Assert.Equal(6, ((GradientDrawable)natives[0].Background).StrokeWidth);

         // with the user's font scale at 1.3 the text is wider in pixels and so in dp
         var largeFont = new Context();
         largeFont.Resources.DisplayMetrics.ScaledDensity = 3.9f;
         var large = new RoundBorderDatePicker { Format = "dd MMMM yyyy", Date = new DateTime(2024, 5, 12) };
         FormsPlatform.CreateRendererWithContext(large, largeFont);
         large.Date = new DateTime(2024, 5, 13);
         // The large-font picker has the same format and date as date, so only the scaled density
         // differs; requiring more than 1.2 times the width leaves a margin below the 1.3 scale.
         Assert.True(large.WidthRequest > date.WidthRequest * 1.2);
      }

      [Fact]
      public void CollectionViewExtendedLetsTheUserScrollOnlyWhenEnabled()
      {
         var element = new CollectionViewExtended { IsEnableTouchScrolling = false };
         var renderer = Render<CollectionViewExtendedRenderer>(element);
         // One move event is fed to both touch handlers; with touch scrolling off, neither may
         // consume it, and once it is on, both must.
         var move = MotionEvent.Obtain(0, 0, MotionEventActions.Move, 10, 40, 0);
         Assert.False(renderer.OnInterceptTouchEvent(move) || renderer.OnTouchEvent(move));

         element.IsEnableTouchScrolling = true;
         Assert.True(renderer.OnInterceptTouchEvent(move) && renderer.OnTouchEvent(move));
      }
   }
}
