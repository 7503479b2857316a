using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Rennonex.Common
{
    public class HttpUtil
    {
        /// <summary>
        /// The class holds no state, so this shared instance and a new one behave the same.
        /// </summary>
        public static HttpUtil Instance { get; } = new HttpUtil();

        /// <summary>
        /// This call blocks the calling thread. HTTP failures reach the caller as WebException,
        /// unlike GetData.
        /// </summary>
        public string GetDataSync(string url, string accept = null)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                if (accept != null)
                    client.Headers[HttpRequestHeader.Accept] = accept;
                return client.DownloadString(url);
            }
        }

        /// <summary>
        /// Posts the data as a form on the thread pool and hands the answer to the callback (an empty
        /// string when the request fails), on that thread.
        /// </summary>
        public void GetData(string url, Action<string> callback, string dataType, Dictionary<string, object> data)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // Null values become empty strings through Convert.ToString. data must not be
                // null: an exception here is thrown on a pool thread, and the callback never runs.
                string body = string.Join("&", data.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(Convert.ToString(p.Value))));
                string response;
                try
                {
                    using (var client = new WebClient { Encoding = Encoding.UTF8 })
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                        client.Headers[HttpRequestHeader.Accept] = "application/" + dataType;
                        response = client.UploadString(url, body);
                    }
                }
                catch (WebException)
                {
                    // Only a WebException becomes an empty string. Any other exception skips the
                    // callback.
                    response = string.Empty;
                }
                callback(response);
            });
        }
    }
}
