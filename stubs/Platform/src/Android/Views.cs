// Stand-in for Android.Views (Android can't run here): a view tree whose views keep what was set on
// them (layout, background, focus; no padding is ever set), with touch events as plain objects.
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
   [System.Flags]
   public enum GravityFlags
   {
      Left = 3,
      Center = 17
   }

   public enum MotionEventActions
   {
      Move = 2
   }

   public class MotionEvent : Java.Lang.Object
   {
      MotionEvent(MotionEventActions action)
      {
         Action = action;
      }

      /// <summary>
      /// Keeps only the action; Android's obtain also stores the times, position and meta state.
      /// </summary>
      public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
         new MotionEvent(action);

      public MotionEventActions Action { get; }
   }

   public class View : Java.Lang.Object
   {
      public View(Context context)
      {
         Context = context;
      }

      public Context Context { get; }

      public int Id { get; set; }

      public ViewGroup Parent { get; internal set; }

      public bool Focusable { get; set; }

      public bool FocusableInTouchMode { get; set; }

      public ViewGroup.LayoutParams LayoutParameters { get; set; }

      public Drawable Background { get; private set; }

      /// <summary>
      /// Always 0: this stub has no SetPadding, unlike Android.
      /// </summary>
      public int PaddingLeft { get; }
      public int PaddingRight { get; }

      public void SetBackground(Drawable background)
      {
         Background = background;
      }

      public void SetBackgroundColor(Color color)
      {
         Background = new ColorDrawable(color);
      }

      public virtual View FindViewById(int id) => Id == id ? this : null;

      /// <summary>
      /// Always false here; Android's returns true for a clickable view.
      /// </summary>
      public virtual bool OnTouchEvent(MotionEvent e) => false;
   }

   public class ViewGroup : View
   {
      readonly List<View> _children = new List<View>();

      public ViewGroup(Context context) : base(context)
      {
      }

      public int ChildCount => _children.Count;

      public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

      public void AddView(View child)
      {
         // Moves a child that has a parent; Android throws IllegalStateException instead.
         child.Parent?.RemoveView(child);
         _children.Add(child);
         child.Parent = this;
      }

      public void RemoveView(View child)
      {
         if (_children.Remove(child))
         {
            child.Parent = null;
         }
      }

      public override View FindViewById(int id)
      {
         if (Id == id)
         {
            return this;
         }
         foreach (var child in _children)
         {
            var found = child.FindViewById(id);
            if (found != null)
            {
               return found;
            }
         }
         return null;
      }

      public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

      public class LayoutParams : Java.Lang.Object
      {
         public const int MatchParent = -1;

         public LayoutParams(int width, int height)
         {
            Width = width;
            Height = height;
         }

         public int Width { get; set; }
         public int Height { get; set; }
      }
   }
}
