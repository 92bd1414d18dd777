using System.Windows.Input;
using Xamarin.Forms;

namespace XamarinLibrary
{
    /// <summary>
    /// Table or list cell that runs Command when it is tapped (a disabled cell gets no taps).
    /// </summary>
    public class ViewCellTapped : ViewCell
    {
        public ICommand Command { get; set; }

        protected override void OnTapped()
        {
            base.OnTapped();
            if (Command != null && Command.CanExecute(null))
            {
                Command.Execute(null);
            }
        }
    }
}
