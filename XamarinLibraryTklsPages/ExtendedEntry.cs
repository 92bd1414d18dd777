using Xamarin.Forms;

namespace XamarinLibraryTklsPages
{
    /// <summary>
    /// An Entry that the Android head draws with its own renderer (centred text).
    /// </summary>
    public class ExtendedEntry : Entry
    {
    }
}
