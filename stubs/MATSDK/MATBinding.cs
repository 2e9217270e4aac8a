// Stand-in for the MAT (TUNE) attribution SDK: accepts its calls and measurements and drops them.
namespace MATSDK
{
    public static class MATBinding
    {
        public static void Init(string advertiserId, string conversionKey)
        {
        }

        public static void SetPackageName(string packageName)
        {
        }

        public static void SetUserId(string userId)
        {
        }

        public static void MeasureSession()
        {
        }

        public static void CheckForDeferredDeeplink()
        {
        }

        public static void AutomateIapEventMeasurement(bool automate)
        {
        }

        public static void SetDeepLink(string deepLinkUrl)
        {
        }

        public static void MeasureEvent(MATEvent matEvent)
        {
        }
    }
}
