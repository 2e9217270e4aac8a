// Stand-in for the Google Play Games plugin's platform: activation and sign-out are accepted and
// dropped; no account is ever signed in.
namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static readonly PlayGamesPlatform s_Instance = new PlayGamesPlatform();

        public static PlayGamesPlatform Instance
        {
            get { return s_Instance; }
        }

        public static PlayGamesPlatform Activate()
        {
            return s_Instance;
        }

        public void SignOut()
        {
        }
    }
}
