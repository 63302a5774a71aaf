// Stand-in for Cryptlex's LexActivator licence client (not served; behind it a licence server).
// Only the members that the kiosk's LicenseStore calls. There is no licence server here, so it
// always refuses: nothing is genuine, and every activation fails.
using System;

namespace Cryptlex
{
    public static class LexStatusCodes
    {
        public const int LA_OK = 0;
        public const int LA_FAIL = 1;
        public const int LA_EXPIRED = 20;
        public const int LA_SUSPENDED = 21;
        public const int LA_GRACE_PERIOD_OVER = 22;
        public const int LA_TRIAL_EXPIRED = 25;
        public const int LA_E_SERVER = 50;
        public const int LA_E_NO_LICENSE = 51;
    }

    public class LexActivatorException : Exception
    {
        public int Code { get; }

        public LexActivatorException(int code) : base("LexActivator status " + code)
        {
            Code = code;
        }
    }

    public static class LexActivator
    {
        public enum PermissionFlags : uint
        {
            LA_USER = 1,
        }

        private static string productId;
        private static string licenseKey;

        public static void SetProductFile(string filePath) { }

        public static void SetProductId(string id, PermissionFlags flags) => productId = id;

        public static void SetLicenseKey(string key) => licenseKey = key;

        public static void SetActivationMetadata(string key, string value) { }

        public static void SetTrialActivationMetadata(string key, string value) { }

        /// <summary>No licence has ever been activated here.</summary>
        public static string GetLicenseKey() => throw new LexActivatorException(LexStatusCodes.LA_E_NO_LICENSE);

        public static string GetLicenseMetadata(string key) => throw new LexActivatorException(LexStatusCodes.LA_E_NO_LICENSE);

        public static int IsLicenseGenuine() => LexStatusCodes.LA_FAIL;

        public static int IsTrialGenuine() => LexStatusCodes.LA_FAIL;

        public static uint GetTrialExpiryDate() => 0;

        /// <summary>The licence server cannot be reached, so activation is refused.</summary>
        public static int ActivateLicense() => productId == null || licenseKey == null ? LexStatusCodes.LA_FAIL : LexStatusCodes.LA_E_SERVER;

        public static int ActivateTrial() => LexStatusCodes.LA_E_SERVER;
    }
}
