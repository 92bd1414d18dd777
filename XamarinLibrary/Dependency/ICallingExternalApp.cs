/*
 * A platform service that opens a map at a coordinate or a Skype chat with a user.
 */
namespace XamarinLibrary.Dependency
{
    public interface ICallingExternalApp
    {
        void CallAppleMaps(double latitude, double longitude);

        void CallGoogleMaps(double latitude, double longitude);

        void CallSkype(string user);
    }
}
