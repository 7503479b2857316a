/*
 * Extends the WinForms WebBrowser so handlers can see and cancel requests to open a new window.
 * When the control creates its event sink, it also connects a private COM sink object to the
 * browser's DWebBrowserEvents2 connection point. That sink wraps each NewWindow3 callback in event
 * args and raises the public NewWindow3 event through the owning control. It then writes the
 * handler's Cancel value back to the browser. DetachSink breaks this connection before the base
 * sink is detached.
 */
namespace Rennonex.Controls
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// A WebBrowser that also reports NewWindow3, which carries the address of the window a page
    /// wants to open.
    /// </summary>
    public class WebBrowserEx : WebBrowser
    {
        /// <summary>
        /// Holds the connection to the browser's event source. It is null until CreateSink connects
        /// it, and again after DetachSink.
        /// </summary>
        private AxHost.ConnectionPointCookie _cookie;

        public event EventHandler<WebBrowserExNewWindow3EventArgs> NewWindow3;

        protected override void CreateSink()
        {
            base.CreateSink();

            // Only the Internet Explorer control has the COM events; other hosts give no instance.
            if (ActiveXInstance != null)
            {
                _cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, new WebBrowserExEvents(this), typeof(DWebBrowserEvents2));
            }
        }

        protected override void DetachSink()
        {
            _cookie?.Disconnect();
            _cookie = null;
            base.DetachSink();
        }

        private void OnNewWindow3(WebBrowserExNewWindow3EventArgs args)
        {
            NewWindow3?.Invoke(this, args);
        }

        [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        private interface DWebBrowserEvents2
        {
            [DispId(273)]
            void NewWindow3([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object ppDisp, [In, Out] ref bool cancel, [In] uint dwFlags,
                [In, MarshalAs(UnmanagedType.BStr)] string bstrUrlContext, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrl);
        }

        [ClassInterface(ClassInterfaceType.None)]
        private class WebBrowserExEvents : StandardOleMarshalObject, DWebBrowserEvents2
        {
            private readonly WebBrowserEx _browser;

            public WebBrowserExEvents(WebBrowserEx browser)
            {
                _browser = browser;
            }

            public void NewWindow3(ref object ppDisp, ref bool cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
            {
                WebBrowserExNewWindow3EventArgs args = new WebBrowserExNewWindow3EventArgs(bstrUrl, dwFlags, bstrUrlContext, cancel);
                _browser.OnNewWindow3(args);
                // Copying Cancel back through the ref parameter lets a handler that sets
                // args.Cancel to true stop the browser from opening the window.
                cancel = args.Cancel;
            }
        }
    }
}
