namespace Rennonex
{
    public static class LocalizationHandler
    {
        /// <summary>
        /// Returns the same English text whatever the current language.
        /// </summary>
        public static string NotYetImplementedErrorString => "This feature is not implemented yet.";
    }
}
