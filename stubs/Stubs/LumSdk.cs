// Stand-in for the Bright Data (Luminati) lum_sdk ad-removal SDK: no prompt is shown and the choice stays "not chosen" (0) unless a test sets it.
using System;

namespace lum_sdk
{
    public static class api
    {
        /// <summary>0 not chosen, 1 accepted, 2 declined. Only tests set it.</summary>
        public static int choice { get; set; }

        public static string app_name { get; set; }
        public static string benefit_txt { get; set; }
        public static int peer_txt { get; set; }
        public static int not_peer_txt { get; set; }
        public static string btn_color { get; set; }
        public static string tos_link { get; set; }
        public static string logo_link { get; set; }
        public static string txt_culture { get; set; }
        public static Action choice_change_cb { get; set; }

        /// <summary>Shows nothing, so no choice is made and the callback is not called.</summary>
        public static void init_ui(string mode) { }

        public static void clear_choice() => choice = 0;

        public static void uninit() => choice_change_cb = null;
    }
}
