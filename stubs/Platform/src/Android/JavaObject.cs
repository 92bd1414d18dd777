// Stand-in for Java.Lang.Object of Xamarin.Android (Android can't run here): the members the project calls.
namespace Java.Lang
{
   public class Object : System.IDisposable
   {
      public virtual void Dispose()
      {
      }
   }
}
