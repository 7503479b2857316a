using System;
using System.Diagnostics;
using Rennonex.Common;
using Rennonex.Debug;

namespace Rennonex.Downloader
{
    public class YouTubeSignatureDecipher
    {
        /// <summary>
        /// Asks the online service to decipher signature s for the given player script and returns
        /// the service's answer, retrying once when the first answer is empty or equals s.
        /// </summary>
        public static string DecryptFromWebSide(string s, string jsPlayer, string baseUrl = "")
        {
            Debug.Log.Debug("jsPlayer: " + (string.IsNullOrEmpty(jsPlayer) ? "null" : jsPlayer));
            if (string.IsNullOrEmpty(jsPlayer))
            {
                throw new ArgumentNullException(null, nameof(jsPlayer));
            }

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // The player path must be absolute before it is sent: "//" paths only need a scheme,
            // anything else is treated as a host-relative path.
            jsPlayer = jsPlayer.Replace("ESCAPED_SEPARATOR", "SEPARATOR");
            if (jsPlayer.StartsWith("//"))
            {
                jsPlayer = "https:" + jsPlayer;
            }
            else
            {
                jsPlayer = "https://player-host.example" + jsPlayer;
            }
            string url = string.Format(Constant.OnlineSubtitleDomain + "decipher?s={0}&jsPlayer={1}&token={2}", s, jsPlayer, Authorization.GenerateToken());

            string reply = HttpUtil.Instance.GetDataSync(url);

            stopwatch.Stop();

            // An expired token is raised as an authentication error carrying the reply, the
            // signature and the full player URL in Data.
            if (reply.Contains("Token Expired"))
            {
                var ex = new System.Security.Authentication.AuthenticationException("Token Expired")
                {
                    Data = {{"url", reply}}
                };

                ex.Data.Add("s", s);
                ex.Data.Add("jsPlayer", jsPlayer);
                throw ex;
            }

            // An empty reply or an unchanged signature counts as a failed decipher; the retry
            // builds a new URL so it carries a freshly generated token.
            if (reply == string.Empty || (reply == s && !string.IsNullOrEmpty(jsPlayer)))
            {
                url = string.Format(Constant.OnlineSubtitleDomain + "decipher?s={0}&jsPlayer={1}&token={2}", s, jsPlayer, Authorization.GenerateToken());
                reply = HttpUtil.Instance.GetDataSync(url);
            }

            // The stopwatch stopped before the retry, so this time covers only the first request.
            Debug.Log.Debug($"online decode sig cost {stopwatch.ElapsedMilliseconds}ms");

            return reply;
        }
    }
}
