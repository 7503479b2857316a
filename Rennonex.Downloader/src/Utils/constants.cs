namespace Rennonex.Downloader
{
    // Placeholder for hidden strings: each member returns a marker made from its name.
    internal static class constants
    {
        internal static class strings
        {
            internal static string index_html => "constants.strings.index_html";
        }
    }
}
