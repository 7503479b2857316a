namespace Rennonex.Downloader.SereneUtils
{
    public static class StringUtils
    {
        /// <summary>
        /// The value written after key (past any quote, backslash, colon or equals sign) up to end;
        /// null when the key is missing.
        /// </summary>
        public static string GetValue(this string text, string key, string end)
        {
            int start = text.IndexOf(key);
            if (start < 0)
                return null;
            start += key.Length;
            while (start < text.Length && "\"\\:= ".IndexOf(text[start]) >= 0)
                start++;
            int stop = text.IndexOf(end, start);
            return stop < 0 ? text.Substring(start) : text.Substring(start, stop - start);
        }

        /// <summary>The text between the first start and the next end; empty when either is missing.</summary>
        public static string SubstringBetween(this string text, string start, string end)
        {
            int from = text.IndexOf(start);
            if (from < 0)
                return string.Empty;
            from += start.Length;
            int to = text.IndexOf(end, from);
            return to < 0 ? string.Empty : text.Substring(from, to - from);
        }
    }
}
