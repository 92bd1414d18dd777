namespace XamarinCustomRenderers
{
    /// <summary>
    /// Kind of error a page load of a HybridWebView reports.
    /// </summary>
    public enum TypeWebError
    {
        General,
        Http,
        Ssl
    }
}
