using System;

namespace XamarinLibrary.Logs
{
    /// <summary>The app's log. Each method tells whether the line was written (its level is logged).</summary>
    public interface ILoggingService
    {
        bool Info(string message);

        bool Warn(string message);

        bool Error(string message);

        bool Fatal(Exception exception, string message);
    }
}
