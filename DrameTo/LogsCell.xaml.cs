#pragma warning disable 1591

namespace DrameTo {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class LogsCell : global::Xamarin.Forms.ViewCell {
        
        public LogsCell() {
            this.InitializeComponent();
        }
    }
}
