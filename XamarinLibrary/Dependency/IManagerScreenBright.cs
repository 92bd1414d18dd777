namespace XamarinLibrary.Dependency
{
    public interface IManagerScreenBright
    {
        /// <summary>true lets the screen lock itself; false keeps it on.</summary>
        void SleepScreen(bool allowSleep);
    }
}
