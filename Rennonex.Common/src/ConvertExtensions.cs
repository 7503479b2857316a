using System;

namespace Rennonex.Common
{
    public static class ConvertExtensions
    {
        private static readonly string[] SizeUnits = { "B", "KB", "MB", "GB", "TB" };

        /// <summary>Formats a byte count with a 1024-based unit, e.g. "1.5 MB" (or "2 MB" without decimals).</summary>
        public static string ToFileSize(this long bytes, bool withDecimals)
        {
            double size = bytes;
            var unit = 0;
            while (Math.Abs(size) >= 1024 && unit < SizeUnits.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return size.ToString(withDecimals && unit > 0 ? "0.##" : "0") + " " + SizeUnits[unit];
        }

        /// <summary>Formats seconds as "m:ss", or "h:mm:ss" from one hour on.</summary>
        public static string FormatSeconds(this int seconds)
        {
            var time = TimeSpan.FromSeconds(seconds);
            return time.TotalHours >= 1 ? $"{(int)time.TotalHours}:{time:mm\\:ss}" : time.ToString("m\\:ss");
        }
    }
}
