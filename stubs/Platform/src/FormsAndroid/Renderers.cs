// Stand-in for the renderer base classes of Xamarin.Forms.Platform.Android (Android can't run here): a
// renderer is an Android view group that, once an element is set, builds its native control, calls
// OnElementChanged and then OnElementPropertyChanged on every change of the element.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using AContext = global::Android.Content.Context;
using AView = global::Android.Views.View;
using AViewGroup = global::Android.Views.ViewGroup;
using AColor = global::Android.Graphics.Color;
using AEditText = global::Android.Widget.EditText;
using AListView = global::Android.Widget.ListView;
using AMotionEvent = global::Android.Views.MotionEvent;

namespace Xamarin.Forms
{
   /// <summary>
   /// Names the renderer Android uses for a Forms control.
   /// </summary>
   [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
   public sealed class ExportRendererAttribute : HandlerAttribute
   {
      public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
      {
      }
   }
}

namespace Xamarin.Forms.Platform.Android
{
   public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
   {
      public ElementChangedEventArgs(TElement oldElement, TElement newElement)
      {
         OldElement = oldElement;
         NewElement = newElement;
      }

      public TElement OldElement { get; }

      public TElement NewElement { get; }
   }

   public interface IVisualElementRenderer : IRegisterable, IDisposable
   {
      VisualElement Element { get; }

      AView View { get; }

      void SetElement(VisualElement element);
   }

   public static class ColorExtensions
   {
      /// <summary>
      /// The Android colour of a Forms colour; Color.Default (components -1) gives transparent.
      /// </summary>
      public static AColor ToAndroid(this Color self) =>
         AColor.Argb(Channel(self.A), Channel(self.R), Channel(self.G), Channel(self.B));

      static int Channel(double value) => (int)Math.Round(Math.Clamp(value, 0, 1) * 255);
   }

   public abstract class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer where TElement : VisualElement
   {
      protected VisualElementRenderer(AContext context) : base(context)
      {
      }

      public TElement Element { get; private set; }

      VisualElement IVisualElementRenderer.Element => Element;

      public AView View => this;

      void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

      /// <summary>
      /// Unlike Xamarin.Forms, setting an element here makes no renderers for its children and
      /// raises no ElementChanged event. Only OnElementChanged runs, and it runs before the new
      /// element's PropertyChanged is subscribed.
      /// </summary>
      public void SetElement(TElement element)
      {
         TElement oldElement = Element;
         if (oldElement != null)
         {
            oldElement.PropertyChanged -= OnElementPropertyChanged;
         }
         Element = element;
         OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
         if (element != null)
         {
            element.PropertyChanged += OnElementPropertyChanged;
         }
      }

      protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
      {
      }

      protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && Element != null)
         {
            Element.PropertyChanged -= OnElementPropertyChanged;
         }
         base.Dispose(disposing);
      }
   }

   public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
   {
      protected ViewRenderer(AContext context) : base(context)
      {
      }

      public TNativeView Control { get; private set; }

      protected void SetNativeControl(TNativeView control)
      {
         if (Control != null)
         {
            RemoveView(Control);
         }
         Control = control;
         AddView(control);
      }
   }

   public class EntryRenderer : ViewRenderer<Entry, AEditText>
   {
      public EntryRenderer(AContext context) : base(context)
      {
      }

      protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
      {
         base.OnElementChanged(e);
         if (e.NewElement != null)
         {
            if (Control == null)
            {
               SetNativeControl(new AEditText(Context));
            }
            // Only the text is copied, and only one way. Unlike Xamarin.Forms, edits in the native
            // field are not written back to Entry.Text, and placeholder, colour and font are not
            // applied.
            Control.Text = e.NewElement.Text;
         }
      }

      protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         base.OnElementPropertyChanged(sender, e);
         if (e.PropertyName == Entry.TextProperty.PropertyName)
         {
            Control.Text = Element.Text;
         }
      }
   }

   /// <summary>
   /// Shows the element's date in a text field, in the element's format.
   /// </summary>
   public class DatePickerRenderer : ViewRenderer<DatePicker, AEditText>
   {
      public DatePickerRenderer(AContext context) : base(context)
      {
      }

      protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
      {
         base.OnElementChanged(e);
         if (e.NewElement != null)
         {
            if (Control == null)
            {
               // Unlike Xamarin.Forms, which opens a date dialog when this field is tapped,
               // nothing opens here, so the date changes only through the element.
               SetNativeControl(new AEditText(Context) { Focusable = false });
            }
            Control.Text = e.NewElement.Date.ToString(e.NewElement.Format);
         }
      }

      protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         base.OnElementPropertyChanged(sender, e);
         if (e.PropertyName == DatePicker.DateProperty.PropertyName || e.PropertyName == DatePicker.FormatProperty.PropertyName)
         {
            Control.Text = Element.Date.ToString(Element.Format);
         }
      }
   }

   /// <summary>
   /// Shows the element's time in a text field, in the element's format.
   /// </summary>
   public class TimePickerRenderer : ViewRenderer<TimePicker, AEditText>
   {
      public TimePickerRenderer(AContext context) : base(context)
      {
      }

      string Shown => DateTime.Today.Add(Element.Time).ToString(Element.Format);

      protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
      {
         base.OnElementChanged(e);
         if (e.NewElement != null)
         {
            if (Control == null)
            {
               // As with dates, no time dialog opens on a tap here, unlike in Xamarin.Forms.
               SetNativeControl(new AEditText(Context) { Focusable = false });
            }
            Control.Text = Shown;
         }
      }

      protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         base.OnElementPropertyChanged(sender, e);
         if (e.PropertyName == TimePicker.TimeProperty.PropertyName || e.PropertyName == TimePicker.FormatProperty.PropertyName)
         {
            Control.Text = Shown;
         }
      }
   }

   /// <summary>
   /// The whole list is on the screen: each row's cell is made, with the renderers of its elements, when the
   /// list is set and, at the next turn of the UI thread, after its rows change.
   /// </summary>
   public class ListViewRenderer : ViewRenderer<ListView, AListView>
   {
      public ListViewRenderer(AContext context) : base(context)
      {
      }

      protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
      {
         if (e.NewElement != null && Control == null)
         {
            SetNativeControl(new AListView(Context));
            ((INotifyCollectionChanged)((ITemplatedItemsView<Cell>)e.NewElement).TemplatedItems).CollectionChanged += (s, a) => Device.BeginInvokeOnMainThread(ShowRows);
            ShowRows();
         }
         base.OnElementChanged(e);
      }

      void ShowRows()
      {
         foreach (Cell cell in ((ITemplatedItemsView<Cell>)Element).TemplatedItems)
         {
            Platform.CreateRenderers(cell, Context);
         }
      }
   }

   /// <summary>
   /// A scrolling list of items: it takes a moving touch as a scroll.
   /// </summary>
   public class CollectionViewRenderer : VisualElementRenderer<ItemsView>
   {
      public CollectionViewRenderer(AContext context) : base(context)
      {
      }

      /// <summary>
      /// Unlike Xamarin.Forms, whose renderer is a RecyclerView showing the items, no view is made
      /// for any item here; this renderer only takes touches.
      /// </summary>
      public override bool OnInterceptTouchEvent(AMotionEvent ev) => ev.Action == global::Android.Views.MotionEventActions.Move;

      public override bool OnTouchEvent(AMotionEvent e) => true;
   }
}
