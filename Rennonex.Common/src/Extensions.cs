namespace Rennonex.Common
{
    public static class Extensions
    {
        /// <summary>
        /// This returns true for any string with at least one character, whitespace included.
        /// </summary>
        public static bool NotNullOrEmpty(string value) => !string.IsNullOrEmpty(value);
    }
}
