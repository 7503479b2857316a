using System;
using System.Windows.Forms;
using Rennonex.Debug;
using wyDay.TurboActivate;

namespace Rennonex.License
{
    /// <summary>
    /// The licence state read from TurboActivate: a genuine (activated, unexpired) Pro key, or a
    /// trial started through the licence window. Without either the program runs in free mode.
    /// </summary>
    public static class LicenseHelper
    {
        // The product's TurboActivate version id; the licence server stand-in ignores it.
        private const string VersionGuid = "5f3a1d3e-rennonex-pro";
        private const TA_Flags TrialFlags = TA_Flags.TA_VERIFIED_TRIAL | TA_Flags.TA_USER;

        public static TurboActivate TurboActivate { get; } = new TurboActivate(VersionGuid);

        public static bool IsGenuine { get; private set; }

        /// <summary>An activated key whose subscription end date has passed.</summary>
        public static bool IsExpired { get; private set; }

        public static string LicensedTo { get; private set; }

        public static bool IsTrialActivated => Settings.Instance.TrialActivated && TrialDaysLeft > 0;

        public static bool IsTrialExpired => Settings.Instance.TrialActivated && TrialDaysLeft == 0;

        /// <summary>Null when no trial was ever started.</summary>
        public static uint? TrialDaysLeft
        {
            get
            {
                if (!Settings.Instance.TrialActivated)
                    return null;

                try
                {
                    return TurboActivate.TrialDaysRemaining(TrialFlags);
                }
                catch (TurboActivateException)
                {
                    return 0;
                }
            }
        }

        static LicenseHelper()
        {
            CheckGenuineness();
        }

        /// <summary>
        /// Reads the activation again. The subscription end date and the owner's name are feature
        /// values of the key.
        /// </summary>
        public static void CheckGenuineness()
        {
            bool activated;

            try
            {
                IsGenuineResult result = TurboActivate.IsGenuine(90, 14, true);
                activated = result == IsGenuineResult.Genuine || result == IsGenuineResult.GenuineFeaturesChanged
                    || (result == IsGenuineResult.InternetError && TurboActivate.IsActivated());
            }
            catch (TurboActivateException e)
            {
                Log.Error("Licence check failed: " + e.Message, e);
                activated = false;
            }

            IsExpired = activated && DateTime.TryParse(TurboActivate.GetFeatureValue("expires", null), out DateTime expires) && expires < DateTime.Now;
            IsGenuine = activated && !IsExpired;
            LicensedTo = IsGenuine ? TurboActivate.GetFeatureValue("name", null) : null;
        }

        public static void UseTrial()
        {
            TurboActivate.UseTrial(TrialFlags);
        }

        public static string GetAppTitle(bool withVersion)
        {
            string title = Application.ProductName + (IsGenuine ? " Pro" : IsTrialActivated ? " Pro (Trial)" : " Free");

            return withVersion ? title + " " + Application.ProductVersion : title;
        }
    }
}
