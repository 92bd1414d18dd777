namespace XamarinLibrary.Logs
{
    /// <summary>What the comment of a navigation line holds: an error message (the default) or the result of the operation.</summary>
    public enum LogCommentType
    {
        Error,
        ResultOperations,
    }
}
