namespace XamarinLibrary.Dependency
{
    public interface IManagerFileSystem
    {
        /// <summary>Root folder of the app's private file storage.</summary>
        string LocalStoragePath { get; }
    }
}
