// Stand-in for the Facebook SDK's AccessToken: the signed-in person's token, set by the FB
// stand-in's sign-in (null while no one is signed in).
namespace Facebook.Unity
{
    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; internal set; }

        public string TokenString { get; internal set; }
    }
}
