using System;

namespace Rennonex.Downloader
{
    public static class ConvertUtil
    {
        /// <summary>0 when the text is not a number.</summary>
        public static long ToLong(string value)
        {
            long.TryParse(value, out long result);
            return result;
        }
    }

    public static class DateTimeUtil
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>An empty or invalid stamp gives DateTime.MinValue, i.e. already expired.</summary>
        public static DateTime UnixTimeStampToDateTime(string unixTimeStamp)
        {
            return long.TryParse(unixTimeStamp, out long seconds) ? seconds.ToDateTime() : DateTime.MinValue;
        }

        public static DateTime ToDateTime(this long unixTimeStamp)
        {
            return unixTimeStamp <= 0 ? DateTime.MinValue : Epoch.AddSeconds(unixTimeStamp).ToLocalTime();
        }
    }
}
