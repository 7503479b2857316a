namespace Rennonex
{
    internal static class Constants
    {
        /// <summary>
        /// Stands for a hardware value that could not be read.
        /// </summary>
        public const string NOT_AVAILABLE = "Not Available";
    }
}
