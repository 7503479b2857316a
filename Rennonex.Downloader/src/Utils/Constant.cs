using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace Rennonex.Downloader
{
    public static class Constant
    {
        /// <summary>Base address of the signature service (appSettings "OnlineSubtitleDomain").</summary>
        public static string OnlineSubtitleDomain { get; set; } = ConfigurationManager.AppSettings["OnlineSubtitleDomain"] ?? "http://127.0.0.1:8765/";
    }

    public static class Authorization
    {
        /// <summary>A short-lived token for the online services: the current Unix time and its hash.</summary>
        public static string GenerateToken()
        {
            string time = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            using (var sha = SHA256.Create())
            {
                string hash = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(time))).Replace("-", "").ToLowerInvariant();
                return time + "." + hash.Substring(0, 16);
            }
        }
    }
}
