/*
 * A platform service that returns the installed app's version as a string.
 */
namespace XamarinLibrary.Dependency
{
    public interface IManagerVersion
    {
        string Version { get; }
    }
}
