using Xamarin.Forms;

namespace XamarinLibrary.Logs
{
    /// <summary>
    /// Navigation log of the library's pages, written to the app's log given to Init. A line with an error
    /// comment goes to Error, every other line to Info. Before Init nothing is logged.
    /// </summary>
    public static class LogUtility
    {
        static ILoggingService _loggingService;

        public static void Init(ILoggingService loggingService)
        {
            _loggingService = loggingService;
        }

        public static void NavigationLogging(string pageName, Page owner, ChangeUiActionType changeUiActionType,
            string comment = null, LogCommentType logCommentType = LogCommentType.Error)
        {
            ILoggingService loggingService = _loggingService;
            if (loggingService == null)
            {
                return;
            }
            string line = $"{changeUiActionType}: {pageName} (from {owner?.GetType().Name})";
            if (comment == null)
            {
                loggingService.Info(line);
            }
            else if (logCommentType == LogCommentType.Error)
            {
                loggingService.Error($"{line}. Error: {comment}");
            }
            else
            {
                loggingService.Info($"{line}. {logCommentType}: {comment}");
            }
        }
    }
}
