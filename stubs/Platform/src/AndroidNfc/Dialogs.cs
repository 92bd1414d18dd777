// Stand-in for Android.App.Dialog and AlertDialog with the DialogInterface types (Android can't run here): a
// dialog shown is written to the console and kept in Dialog.Showing until dismissed; the simulated user taps a
// button through PerformClick.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Content
{
   public interface IDialogInterface
   {
      void Dismiss();
   }

   public interface IDialogInterfaceOnClickListener
   {
      void OnClick(IDialogInterface dialog, int which);
   }

   public enum DialogButtonType
   {
      Negative = -2
   }
}

namespace Android.App
{
   public class Dialog : Java.Lang.Object, IDialogInterface
   {
      static readonly List<Dialog> _showing = new List<Dialog>();

      /// <summary>
      /// The dialogs on the screen, oldest first.
      /// </summary>
      public static IReadOnlyList<Dialog> Showing
      {
         get
         {
            lock (_showing)
            {
               return _showing.ToArray();
            }
         }
      }

      public void Show()
      {
         lock (_showing)
         {
            if (!_showing.Contains(this))
            {
               _showing.Add(this);
            }
         }
         System.Console.WriteLine("[dialog] " + Text);
      }

      public void Dismiss()
      {
         lock (_showing)
         {
            _showing.Remove(this);
         }
      }

      /// <summary>
      /// What the dialog shows, as one line.
      /// </summary>
      public virtual string Text => GetType().Name;
   }

   public class AlertDialog : Dialog
   {
      View _view;
      string _negativeText;
      IDialogInterfaceOnClickListener _negativeListener;

      AlertDialog()
      {
      }

      /// <summary>
      /// The texts of the dialog's view, then its button in brackets.
      /// </summary>
      public override string Text =>
         string.Join(" ", Texts(_view).Concat(_negativeText != null ? new[] { $"[{_negativeText}]" } : new string[0]));

      static IEnumerable<string> Texts(View view)
      {
         if (view is TextView textView)
         {
            yield return textView.Text;
         }
         if (view is ViewGroup group)
         {
            for (int i = 0; i < group.ChildCount; i++)
            {
               foreach (string text in Texts(group.GetChildAt(i)))
               {
                  yield return text;
               }
            }
         }
      }

      /// <summary>
      /// The simulated user taps a button: its listener hears it, then the dialog closes.
      /// </summary>
      public void PerformClick(DialogButtonType which)
      {
         if (which == DialogButtonType.Negative)
         {
            _negativeListener?.OnClick(this, (int)which);
         }
         Dismiss();
      }

      public class Builder : Java.Lang.Object
      {
         readonly AlertDialog _dialog = new AlertDialog();

         public Builder(Context context)
         {
         }

         /// <summary>
         /// Whether back or a touch outside closes it; the simulated user does neither.
         /// </summary>
         public Builder SetCancelable(bool cancelable) => this;

         public Builder SetView(View view)
         {
            _dialog._view = view;
            return this;
         }

         public Builder SetNegativeButton(int textId, IDialogInterfaceOnClickListener listener)
         {
            _dialog._negativeText = Platform.AndroidNfc.AndroidResources.GetString(textId);
            _dialog._negativeListener = listener;
            return this;
         }

         public AlertDialog Create() => _dialog;
      }
   }
}
