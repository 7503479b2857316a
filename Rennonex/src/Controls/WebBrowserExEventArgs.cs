/*
 * Event data for browser navigation and new-window notifications. Each class receives the values
 * from the browser callback through its constructor and exposes them as settable properties.
 * Cancel starts at the value the browser supplied.
 */
namespace Rennonex.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Threading;
    using Microsoft.VisualBasic;

    public class WebBrowserExBeforeNavigate2EventArgs : EventArgs
    {
        public WebBrowserExBeforeNavigate2EventArgs(string url, object flags, string targetFrameName, string postData, object headers, bool cancel)
        {
            Url = url;
            Flags = flags;
            TargetFrameName = targetFrameName;
            PostData = postData;
            Headers = headers;
            Cancel = cancel;
        }

        /// <summary>
        /// Starts at the constructor's cancel argument, and handlers may change it.
        /// </summary>
        public bool Cancel { get; set; }
        public string Url { get; set; }
        public string TargetFrameName { get; set; }
        public string PostData { get; set; }
        public object Flags { get; set; }
        public object Headers { get; set; }
    }

    public class WebBrowserExNewWindow3EventArgs : EventArgs
    {
        public WebBrowserExNewWindow3EventArgs(string url, uint flags, string urlContext, bool cancel)
        {
            Url = url;
            Flags = flags;
            UrlContext = urlContext;
            Cancel = cancel;
        }

        /// <summary>
        /// WebBrowserEx's sink reads this back after handlers run, and setting it to true cancels
        /// the new window.
        /// </summary>
        public bool Cancel { get; set; }
        public uint Flags { get; set; }
        public string Url { get; set; }
        public string UrlContext { get; set; }
    }
}
