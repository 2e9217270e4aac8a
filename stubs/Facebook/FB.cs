// Stand-in for the Facebook SDK's FB entry point: initialises at once, and a login signs in the
// account that the environment variable FACEBOOK_USER_ID names (with a token string made from it);
// without it a login answers as a closed dialog. As the SDK does, it keeps the signed-in account
// between starts (FacebookSession.txt in the saved-data folder, apart from PlayerPrefs): Init signs
// it in again, LogOut forgets it. Every request answers its callback straight away; shares and
// app-link look-ups fail.
using System;
using System.Collections.Generic;
using System.IO;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public static class FB
    {
        private static bool s_IsInitialized;

        private static string SessionPath
        {
            get { return Path.Combine(UnityEngine.Application.persistentDataPath, "FacebookSession.txt"); }
        }

        public static bool IsInitialized
        {
            get { return s_IsInitialized; }
        }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(InitDelegate onInitComplete = null)
        {
            s_IsInitialized = true;
            if (File.Exists(SessionPath))
            {
                string[] lSession = File.ReadAllLines(SessionPath);
                AccessToken.CurrentAccessToken = new AccessToken() { UserId = lSession[0], TokenString = lSession[1] };
            }
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
        }

        /// <summary>Signs in the account FACEBOOK_USER_ID names, else answers as a closed dialog.</summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            string lUserId = Environment.GetEnvironmentVariable("FACEBOOK_USER_ID");
            if (!string.IsNullOrEmpty(lUserId))
            {
                AccessToken.CurrentAccessToken = new AccessToken() { UserId = lUserId, TokenString = "stand-in-token-" + lUserId };
                File.WriteAllLines(SessionPath, new[] { lUserId, AccessToken.CurrentAccessToken.TokenString });
            }
            if (callback != null)
            {
                callback(new LoginResult());
            }
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            File.Delete(SessionPath);
        }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            if (callback != null)
            {
                callback(new ShareResult());
            }
        }

        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
        {
            if (callback != null)
            {
                callback(new AppLinkResult());
            }
        }

        public static class Mobile
        {
            public static void FetchDeferredAppLinkData(FacebookDelegate<IAppLinkResult> callback = null)
            {
                if (callback != null)
                {
                    callback(new AppLinkResult());
                }
            }
        }
    }
}
