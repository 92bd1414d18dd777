namespace XamarinLibrary.Logs
{
    /// <summary>What a page did with another page, as the navigation log names it.</summary>
    public enum ChangeUiActionType
    {
        NavigationPush,
        ClearChildPage,
    }
}
