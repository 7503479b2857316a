// Stand-in for wyDay's TurboActivate licensing library: the licence server here always refuses, nothing is ever activated.
namespace wyDay.TurboActivate
{
    [System.Flags]
    public enum TA_Flags : uint { TA_SYSTEM = 1, TA_USER = 2, TA_VERIFIED_TRIAL = 32 }

    public enum IsGenuineResult { Genuine, GenuineFeaturesChanged, NotGenuine, InternetError }

    public class TurboActivate
    {
        public TurboActivate(string versionGuid, string pdetsFilename = null) { }

        public bool IsActivated() => false;

        public IsGenuineResult IsGenuine(uint daysBetweenChecks, uint graceDaysOnInetErr, bool skipOffline = false, bool offlineShowInetErr = false) => IsGenuineResult.NotGenuine;

        /// <summary>No key is ever accepted, so none is saved.</summary>
        public bool CheckAndSavePKey(string productKey, TA_Flags flags = TA_Flags.TA_USER) => false;

        public void Activate(string extraData = null) => throw new InvalidProductKeyException();

        public void Deactivate(bool eraseProductKey = false) => throw new NotActivatedException();

        public void UseTrial(TA_Flags flags = TA_Flags.TA_VERIFIED_TRIAL | TA_Flags.TA_USER, string extraData = null) => throw new TrialExpiredException();

        public uint TrialDaysRemaining(TA_Flags useTrialFlags = TA_Flags.TA_VERIFIED_TRIAL | TA_Flags.TA_USER) => 0;

        /// <summary>Without an activation there are no feature values: the default is returned.</summary>
        public string GetFeatureValue(string featureName, string defaultValue = null) => defaultValue;
    }
}
