/*
 * Helpers for posting work to a form's UI thread and switching the current thread's culture.
 */
using System.Windows.Forms;
using System.Globalization;
using System.Threading;

namespace Rennonex {
    public static class ThreadHelper {
        public static void ExecuteOnUiThread(this Form form, System.Action action) {
            // BeginInvoke queues the action without waiting, and before the handle exists the
            // action is dropped.
            if (form.IsHandleCreated) form.BeginInvoke(action);
        }

        public static void SetCultureInfoForThread(string languageCode) {
            // An exact name match skips the rebuild. Both cultures change for this thread only.
            if (Thread.CurrentThread.CurrentCulture.Name.Equals(languageCode)) return;
            CultureInfo culture = new CultureInfo(languageCode);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }
    }
}
