// Stand-in for the Heyzap SDK's interstitial ads: no ad is ever available; a fetch reports
// "fetch_failed" and a show reports "failed" to the display listener.
namespace Heyzap
{
    public class HZInterstitialAd
    {
        private const string DefaultTag = "default";

        private static HeyzapAds.AdDisplayListener s_Listener;

        public static void SetDisplayListener(HeyzapAds.AdDisplayListener listener)
        {
            s_Listener = listener;
        }

        public static void Fetch()
        {
            Fetch(DefaultTag);
        }

        public static void Fetch(string tag)
        {
            HeyzapAds.Notify(s_Listener, "fetch_failed", tag);
        }

        public static bool IsAvailable(string tag)
        {
            return false;
        }

        public static void ShowWithOptions(HZShowOptions showOptions)
        {
            HeyzapAds.Notify(s_Listener, "failed", showOptions != null ? showOptions.Tag : DefaultTag);
        }
    }
}
