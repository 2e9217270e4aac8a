// Stand-in for the Facebook SDK's AccessToken: the signed-in person's token, which the stand-in
// never has (CurrentAccessToken stays null).
namespace Facebook.Unity
{
    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; private set; }

        public string UserId { get; private set; }

        public string TokenString { get; private set; }
    }
}
