using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrameTo
{
    /// <summary>
    /// The Cell used to display a row of a tare table.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TareCell : ViewCell
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DrameTo.TareCell"/> class.
        /// </summary>
        public TareCell()
        {
            // Builds the grid from the XAML; until this runs, the labelNumber, labelCurrentLevel
            // and labelValue fields are null.
            InitializeComponent();
        }

        #region Presenter methods
        /// <summary>
        /// Wired from the XAML. It is empty because the TwoWay bindings already write edits back to
        /// the row.
        /// </summary>
        void ViewCell_BindingContextChanged(object sender, EventArgs e)
        {
            

        }
        #endregion
    }
}
