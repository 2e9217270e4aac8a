// Stand-in for the Facebook SDK's result types: what a callback receives. The stand-in's results
// are logins (cancelled while no one is signed in) and failed shares and app-link look-ups.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IShareResult : IResult
    {
    }

    public interface IAppLinkResult : IResult
    {
        string Url { get; }
        string TargetUrl { get; }
        IDictionary<string, object> Extras { get; }
    }

    /// <summary>
    /// Error is always null and Cancelled only follows whether someone is signed in, where the
    /// SDK's login result carries the dialog's own response.
    /// </summary>
    internal class LoginResult : ILoginResult
    {
        public string Error
        {
            get { return null; }
        }

        public bool Cancelled
        {
            get { return !FB.IsLoggedIn; }
        }
    }

    internal class ShareResult : IShareResult
    {
        public string Error
        {
            get { return "Not logged in"; }
        }

        public bool Cancelled
        {
            get { return false; }
        }
    }

    internal class AppLinkResult : IAppLinkResult
    {
        public string Error
        {
            get { return "No app link data"; }
        }

        public bool Cancelled
        {
            get { return false; }
        }

        public string Url
        {
            get { return string.Empty; }
        }

        public string TargetUrl
        {
            get { return string.Empty; }
        }

        public IDictionary<string, object> Extras
        {
            get { return new Dictionary<string, object>(); }
        }
    }
}
