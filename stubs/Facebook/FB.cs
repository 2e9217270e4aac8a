// Stand-in for the Facebook SDK's FB entry point: initialises at once and never signs in; every
// request answers its callback straight away with a cancelled or error result.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public static class FB
    {
        private static bool s_IsInitialized;

        public static bool IsInitialized
        {
            get { return s_IsInitialized; }
        }

        /// <summary>Always false: there is no account to sign in to.</summary>
        public static bool IsLoggedIn
        {
            get { return false; }
        }

        public static void Init(InitDelegate onInitComplete = null)
        {
            s_IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
        }

        /// <summary>Answers as if the person closed the sign-in dialog.</summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            if (callback != null)
            {
                callback(new LoginResult());
            }
        }

        public static void LogOut()
        {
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
