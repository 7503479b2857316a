namespace Rennonex
{
    /// <summary>
    /// FEATURE_BROWSER_EMULATION values: the Internet Explorer version a WebBrowser control renders as.
    /// </summary>
    public enum BrowserEmulationVersion
    {
        Default = 0,
        Version7 = 7000,
        Version8 = 8000,
        Version9 = 9000,
        Version10 = 10000,
        Version11 = 11000
    }
}
