// Stand-in for Android.Widget, Android.Text and AndroidX.AppCompat.Widget (Android can't run here): text
// views, lists, switches and toasts that keep what was set on them and raise their change events.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Text
{
   public class TextChangedEventArgs : EventArgs
   {
   }
}

namespace Android.Widget
{
   public class TextView : View
   {
      string _text = "";

      public TextView(Context context) : base(context)
      {
         // 14 sp, Android's default text size.
         Paint.TextSize = 14 * (context?.Resources.DisplayMetrics.ScaledDensity ?? 1f);
      }

      public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

      public Paint Paint { get; } = new Paint();

      public string Text
      {
         get => _text;
         set
         {
            string old = _text;
            _text = value ?? "";
            if (old != _text)
            {
               TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs());
            }
         }
      }

      public GravityFlags Gravity { get; set; } = GravityFlags.Left;

      public Color CurrentTextColor { get; private set; } = Color.Black;

      public Typeface Typeface => Paint.Typeface;

      public TypefaceStyle TypefaceStyle { get; private set; }

      public bool IsSingleLine { get; private set; }

      public void SetTextColor(Color color)
      {
         CurrentTextColor = color;
      }

      public void SetTypeface(Typeface typeface, TypefaceStyle style)
      {
         Paint.Typeface = typeface ?? Typeface.Default;
         TypefaceStyle = style;
      }

      public void SetLines(int lines)
      {
      }

      public void SetSingleLine(bool singleLine)
      {
         IsSingleLine = singleLine;
      }
   }

   public class EditText : TextView
   {
      public EditText(Context context) : base(context)
      {
         Focusable = true;
         FocusableInTouchMode = true;
      }
   }

   public class LinearLayout : ViewGroup
   {
      public LinearLayout(Context context) : base(context)
      {
      }

      public Orientation Orientation { get; set; }
   }

   public enum Orientation
   {
      Horizontal = 0,
      Vertical = 1
   }

   /// <summary>
   /// What a ListView shows: rows made on demand.
   /// </summary>
   public interface IListAdapter
   {
      int Count { get; }

      View GetView(int position, View convertView, ViewGroup parent);
   }

   public class ListView : ViewGroup
   {
      public ListView(Context context) : base(context)
      {
      }

      IListAdapter _adapter;

      /// <summary>
      /// What the list shows: it lays out a row per item (children of the list) as soon as it has it.
      /// </summary>
      public IListAdapter Adapter
      {
         get => _adapter;
         set
         {
            _adapter = value;
            while (ChildCount > 0)
            {
               RemoveView(GetChildAt(0));
            }
            for (int i = 0; i < (value?.Count ?? 0); i++)
            {
               AddView(value.GetView(i, null, this));
            }
         }
      }

      /// <summary>
      /// Drawable behind a pressed row; the platform's list selector at first.
      /// </summary>
      public Drawable Selector { get; set; } = new StateListDrawable();

      public Color CacheColorHint { get; set; } = Color.Black;

      /// <summary>
      /// Selector from a resource: a framework colour id gives a drawable of that colour.
      /// </summary>
      public void SetSelector(int resID)
      {
         Selector = resID == Android.Resource.Color.Transparent ? new ColorDrawable(Color.Transparent) : new Drawable();
      }
   }

   /// <summary>
   /// The platform's default list selector (a drawable per pressed/focused state).
   /// </summary>
   public class StateListDrawable : Drawable
   {
   }

   public class CompoundButton : View
   {
      bool _checked;

      public CompoundButton(Context context) : base(context)
      {
      }

      public event EventHandler<CheckedChangeEventArgs> CheckedChange;

      public bool Checked
      {
         get => _checked;
         set
         {
            if (_checked != value)
            {
               _checked = value;
               CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
         }
      }

      /// <summary>
      /// What a tap by the user does.
      /// </summary>
      public void Toggle()
      {
         Checked = !Checked;
      }

      public class CheckedChangeEventArgs : EventArgs
      {
         public CheckedChangeEventArgs(bool isChecked)
         {
            IsChecked = isChecked;
         }

         public bool IsChecked { get; }
      }
   }

   public enum ToastLength
   {
      Short = 0,
      Long = 1
   }

   /// <summary>
   /// A toast is written to the console when shown and kept in Shown.
   /// </summary>
   public class Toast : Java.Lang.Object
   {
      public static List<string> Shown { get; } = new List<string>();

      Toast(string text)
      {
         Text = text;
      }

      public string Text { get; }

      public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

      public void Show()
      {
         Shown.Add(Text);
         Console.WriteLine("[toast] " + Text);
      }
   }
}

namespace AndroidX.AppCompat.Widget
{
   public class SwitchCompat : Android.Widget.CompoundButton
   {
      public SwitchCompat(Context context) : base(context)
      {
      }

      public Drawable ThumbDrawable { get; private set; } = new Drawable();

      public Drawable TrackDrawable { get; } = new Drawable();

      public void SetThumbResource(int resId)
      {
         ThumbDrawable = new Drawable();
      }
   }
}
