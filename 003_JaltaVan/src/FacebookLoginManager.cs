using UnityEngine;
using System.Collections;
using EvneDor;
using EvneDor.Facebook.SignIn;
using EvneDor.Facebook;
using System.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;

public class FacebookLoginManager : MonoBehaviour
{
    public delegate void FacebookLoginCancelledHandler();
    public delegate void FacebookLoginCompleteHandler(ConnectFacebook request);
    public delegate void FacebookLoginPreviousAccountConflictHandler(Action<bool> continueWithFacebookLogin);

    public enum eLoginResult
    {
        Failed,
        Cancelled,
        Success
    }

    [SerializeField]
    private string[] permissions;
    
    /// <summary>
    /// The user's facebook ID, populated after a successful ConnectFacebook request
    /// </summary>
    [NonSerialized]
    public string facebookConnectedUserId = string.Empty;
    
    /// <summary>
    /// The user's access token, as returned by a successful ConnectFacebook request.
    /// </summary>
    [NonSerialized]
    public string facebookConnectedAuthToken = string.Empty;
    
    //======================================================

    /// <summary>
    /// Be sure to set a FB app id in the Scenes/Setup file
    /// </summary>
    public string facebookAppId = string.Empty;
    
    private BasicSelnoRelter _fuzznet;
    private UI.WaitBackButtonPressedDelegate cancelButtonCallback;
    
    //==========================
    // Human assisted behaviour
    //==========================
    
    /// <summary>
    /// Raised inside FBLoginCallback when a different Facebook account was previously signed in.
    /// Handle this event if you want to ask the player whether they really want to change accounts.
    /// Pass true for continueWithFacebookLogin to continue with the login,
    /// pass false if you want to abort the login process.
    /// </summary>
    public event FacebookLoginPreviousAccountConflictHandler FacebookLoginPreviousAccountConflict;
    
    public event FacebookLoginCompleteHandler FacebookLoginComplete;
    public event FacebookLoginCancelledHandler FacebookLoginCancelled;

    private void Awake()
    {
        if (!UnityEngine.Application.isEditor)
        {
            facebookConnectedUserId = null;      
            facebookConnectedAuthToken = null;
        }
        //else ... persist these in editor play mode
    }

    private void Start()
    {
        Activate();

        MoonBug.AddFunction(-1, "Test GetAppLink",
            new MoonBug.CustomFunctionCallback(delegate
            {
                FB.GetAppLink(_AppLinkCallback);
            }));
        MoonBug.AddFunction(-1, "Test FetchDeferredAppLinkData",
            new MoonBug.CustomFunctionCallback(delegate
            {
                FB.Mobile.FetchDeferredAppLinkData(_DeferredAppLinkCallback);
            }));
    }

    public void OnApplicationPause(bool pause) {
        //Check the pauseStatus to see if we are in the foreground
        // or background
        if ( Time.frameCount == 0 ) {
        } else {
            if ( ! pause ) {
                //app resume
                Activate();
            }
        }
    }

    private void Activate()
    {
        if (FB.IsInitialized) {
            UnityEngine.Debug.Log("[Facebook] Activated");
            FB.ActivateApp();
            
        } 
        else {
            FB.Init(() =>
                    {
                        UnityEngine.Debug.Log("[Facebook] Activated");
                        FB.ActivateApp();
                    });
        }
    }
    
    public bool IsLoggedIn()
    {
        return !string.IsNullOrEmpty(facebookConnectedAuthToken);
    }
    
    /// <summary>
    /// Returns the Facebook SDK's IsInitialized flag.
    /// FB.Init() isn't instant and may fail.
    /// </summary>
    /// <returns><c>true</c>, if the SDK is initialized, <c>false</c> otherwise.</returns>
    public static bool IsInitialized()
    {
        return Facebook.Unity.FB.IsInitialized;
    }
    
    public bool HasFacebookAccount()
    {
        string ID = PlayerPrefs.GetString("FacebookUserId", null);
        return !string.IsNullOrEmpty(ID) && ID != "none";
    }

    private string GetPermisssionsAsString()
    {
        StringBuilder sbPermissions = new StringBuilder();
        
        for (int i = 0; i < permissions.Length; ++i)
        {
            if (i > 0)
            {
                sbPermissions.Append(",");
            }
            
            sbPermissions.Append(permissions[i]);
        }
        
        return sbPermissions.ToString();
    }

    public void Login(BasicSelnoRelter fuzznet)
    {
        UI.Instance.DisplayWaitPanelWithCancelButton(true);
        if (cancelButtonCallback == null)
        {
            cancelButtonCallback = () =>
                {
                    Debug.Log("Running FacebookLoginManager.cancelButtonCallback");
                    UI.Instance.DisplayWaitPanelWithCancelButton(false);
                    UI.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
                    CancelFacebookLogin();
                };
        }
        UI.Instance.OnWaitBackButtonPressed += cancelButtonCallback;

        _fuzznet = fuzznet;
        
        if (FB.IsLoggedIn)
        {
            MoonBug.Log("[Facebook] FB.Login called - signed in to SDK, calling callback directly.");
        
            FBLoginCallback(); // already signed into FB? redirection might not come back, so we need to simulate it.                                             
        } 
        else 
        {
            MoonBug.Log("[Facebook] FB.Login called - not signed in yet, invoking login");
            
            FB.LogInWithReadPermissions(permissions, FBLoginCallback);
        }
    }
    
    private void FBLoginCallback(ILoginResult result = null)
    {
        if (FacebookLoginPreviousAccountConflict == null)
        {
            Debug.LogError("[Facebook] Expected FacebookLoginPreviousAccountConflict to have a delegate assigned. We won't be able to handle account switching without one.");
        }
    
        UnityEngine.Debug.Log("[Facebook] FBLoginCallback");

        if (result != null && result.Error != null)
        {
		
            UnityEngine.Debug.Log("[Facebook] FB.LoginCallback, error has occurred.");

            UI.Instance.DisplayWaitPanelWithCancelButton(false);
            UI.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;

            string error = ("FacebookLoginManager error: " + result.Error);

            ConnectFacebook loginRequest = new ConnectFacebook(null, null);
            loginRequest.fuzznetError = new FuzzNetError(){message = error};
            FireFacebookLoginComplete(loginRequest);
        } 
        else if (!FB.IsLoggedIn)
        {
            UnityEngine.Debug.Log("[Facebook] FB.LoginCallback, IsLoggedIn is false, likely canceled.");
            CancelFacebookLogin();
        } 
        else 
        {
            UnityEngine.Debug.Log("[Facebook] FB.LoginCallback, success, continue with login flow.");
            string FBPreviousUseID = PlayerPrefs.GetString("PreviousFacebookUserId", "none");

            // Faster flow. No need to check for account change if no previous account or picking the same account.
            if (FBPreviousUseID == "none" || FBPreviousUseID == AccessToken.CurrentAccessToken.UserId)
            {
                LoginToFacebookWithAuthToken(AccessToken.CurrentAccessToken.UserId, AccessToken.CurrentAccessToken.TokenString);
            }
            else if(FacebookLoginPreviousAccountConflict != null)
            {
                FacebookLoginPreviousAccountConflict(delegate(bool shouldContinue) 
                {
                    if (shouldContinue)
                    {
                        EvneDor.AnonymousIdentifierManager.OnSocialNetworkLogout(() =>
                        {
                            LoginToFacebookWithAuthToken(AccessToken.CurrentAccessToken.UserId, AccessToken.CurrentAccessToken.TokenString);
                        });
                    }
                    else
                    {
                        FB.LogOut();
                        CancelFacebookLogin();
                    }
                });
            }
            else
            {
                UnityEngine.Debug.LogError("[Facebook] YOU MUST ASSIGN A LISTENER FOR FacebookLoginAccountConflict EVENTS! Facebook Login flow terminated.");
            }
        }
    }
    
    /// <summary>
    /// If the SDK already holds a logged in session, the stored access token is used
    /// to sign in to the server again, so we can move straight on to the game start flow.
    /// </summary>
    /// <param name="fuzznet">Authenticated instance of FuzzNet to use until the 'account management' task takes over.</param>
    /// <param name="callback">Parameter's on passed to callback are: new EvneDor.Facebook.ConnectFacebook request, or null if restoration failed.</param>
    public void RestoreFacebookSession(AuthenticatedSelnoRelter fuzznet, Action<ConnectFacebook> callback)
    {
        _fuzznet = fuzznet;
        
        UnityEngine.Debug.Log("[Facebook] RestoreFacebookSession called");
		
        // If init has been called
        if (FB.IsInitialized)
        {  
            string previousFacebookUID = PlayerPrefs.GetString("FacebookUserId","none");
        
            // we are authenticated
            if (FB.IsLoggedIn)
            {   
                // Scenario where a previous, guest-user, Fb login has been terminated without overwriting FacebookUserId
                if(previousFacebookUID == "none")
                {
                    previousFacebookUID = AccessToken.CurrentAccessToken.UserId;
                }                                        
                UnityEngine.Debug.Log("[Facebook] Session is restorable, begin restoration. Existing Fbuid: " + previousFacebookUID);
                
                LoginToFacebookWithAuthToken(AccessToken.CurrentAccessToken.UserId, AccessToken.CurrentAccessToken.TokenString, callback); // restoration
            }
            else 
            {                        
                UnityEngine.Debug.Log("[Facebook] Session is not to be restored. FB.IsLoggedIn: " + FB.IsLoggedIn + " FacebookUserId: " + previousFacebookUID);                                        
                callback(null);  // We will need to deal with failed FB restorations anyway, but this could be used for "newly logged out user" identification no need to persist the identifiers if no one logged in
            }
        } 
        else 
        {
            // The restoration can be requested before Fb has finished initialising,
            // so initialise first and try again.
            Debug.Log("[Facebook] FB.Init not complete, deferring session restoration.");
            FB.Init(delegate()
            {
                Activate();
                RestoreFacebookSession(fuzznet, callback);
            });
        }
    }
    
    public void DisconnectFacebook(AuthenticatedSelnoRelter fuzznet, Action<bool> callback)
    {
        DisconnectFacebook disconnectFBRequest = new DisconnectFacebook();
        disconnectFBRequest.UserId = facebookConnectedUserId;
        disconnectFBRequest.fuzznetRequestCompleteCallback = (FuzzNetRequest req) =>
        {
            if (req.fuzznetError == null || (req.fuzznetError != null && req.fuzznetError is FacebookRequiresLogin))
            {
                Debug.Log("[Facebook] Logged out successfully");
                PlayerPrefs.SetString("PreviousFacebookUserId", facebookConnectedUserId);
                
                PlayerPrefs.SetString("FacebookUserId", "none"); 
                PlayerPrefs.Save();
                
                facebookConnectedAuthToken = null;
                facebookConnectedUserId = null;
                callback(true);
            }
            else
            {
                Debug.LogError("[Facebook] Failed to log out with error: " + req.fuzznetError.message);
                callback(false);
            }
        };
        fuzznet.Send(disconnectFBRequest);
        
        // Log the user out client side at the same time as logging out server side.
        // If the user is not logged out client side, the client still has access to the user and can still use the game. 
        FB.LogOut();
    }
    
    // Shared logic path.
    public void LoginToFacebookWithAuthToken(string facebookUserId, string facebookAccessToken, Action<ConnectFacebook> onComplete = null)
    {
        ConnectFacebook connectFacebook = new ConnectFacebook(facebookUserId, facebookAccessToken);
        connectFacebook.fuzznetRequestCompleteCallback = (FuzzNetRequest req) => 
            {                
                CompleteFacebookLogin((ConnectFacebook)req, onComplete); 
            };

        _fuzznet.Send(connectFacebook);
    }
    
    protected void CompleteFacebookLogin(ConnectFacebook connectFacebook, Action<ConnectFacebook> onComplete)
    {
        if (connectFacebook.fuzznetResponse != null && connectFacebook.fuzznetResponse is ConnectFacebookResponse)
        {
            UnityEngine.Debug.Log("[Facebook] Success, storing facebook details in PlayerPrefs"); 
            
            PlayerPrefs.SetString("FacebookUserId", connectFacebook.UserId);       
            PlayerPrefs.SetString("FacebookName", ((ConnectFacebookResponse)connectFacebook.fuzznetResponse).DisplayName);
            
            PlayerPrefs.Save();
            UnityEngine.Debug.Log("[Facebook] PlayerPrefs saved.");
            
            facebookConnectedUserId = connectFacebook.UserId;
            facebookConnectedAuthToken = ((ConnectFacebookResponse)connectFacebook.fuzznetResponse).NewAccessToken;

            UnityEngine.Debug.Log("[Facebook] Updating IdentifierManager");
            EvneDor.AnonymousIdentifierManager.OnSocialNetworkLogin(((ConnectFacebookResponse)connectFacebook.fuzznetResponse).ExistingIdentifier, ()=>
                {
                    UI.Instance.DisplayWaitPanelWithCancelButton(false);
                    UI.Instance.OnWaitBackButtonPressed -= cancelButtonCallback; 
                    
                    FireFacebookLoginComplete(connectFacebook);
                    
                    if (onComplete != null)
                    {
                        onComplete(connectFacebook);
                    }
                });
        } 
        else
        {
            UI.Instance.DisplayWaitPanelWithCancelButton(false);
            UI.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;

            FireFacebookLoginComplete(connectFacebook);
            
            if (onComplete != null)
            {
                onComplete(connectFacebook);
            }
        }
    }
    
    private void FireFacebookLoginComplete(ConnectFacebook connectFacebook)
    {
        if (FacebookLoginComplete != null)
        {
            UnityEngine.Debug.Log("[Facebook] Invoking FacebookLoginComplete delegate");
            FacebookLoginComplete(connectFacebook);
        } 
        else
        {
            UnityEngine.Debug.LogWarning("[Facebook] No callback assigned to FacebookLoginComplete delegate.");
        }
    }

    public void CancelFacebookLogin()
    {
        facebookConnectedAuthToken = null;
        facebookConnectedUserId = null;
        
        UI.Instance.DisplayWaitPanelWithCancelButton(false);
        UI.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
        
        if (FacebookLoginCancelled != null)
        {
            FacebookLoginCancelled();
        }
    }
    
    
    //=========================================
    // GUI / Coroutine methods
    //=========================================
    
    // NOTE: this is in FacebookLoginManager.cs just because it's a Coroutine, but this
    // is nothing to do with FB login.

    /// <summary>
    /// Important from: http://docs.unity3d.com/ScriptReference/WWW.html
    /// "Instead of allocating a new texture object for each downloaded image, 
    /// consider reusing the same Texture2D with 
    /// Texture2D.LoadImage() function (this avoids allocation overhead)."
    /// </summary>
    /// <returns>The social network profile picture async.</returns>
    /// <param name="url">URL.</param>
    /// <param name="texture">Texture to load the picture into.</param>
    /// <param name="OnProfilePictureReady">Called once the picture has been loaded.</param>
    /// <param name="lName">Prefix for the texture name.</param>
    public static IEnumerator LoadSocialNetworkProfilePictureAsync(string url, UITexture texture, Action OnProfilePictureReady, string lName)
    {
        if (url == null)
        {
            yield break;
        }
        
        WWW getImageWWW = new WWW(url);
        
        yield return getImageWWW;
        if (!string.IsNullOrEmpty(getImageWWW.error))
        {
            MoonBug.Log("[UI] Error downloading image at url:" + url + "  error: " + getImageWWW.error);
        } 
        else 
        {                                      
            texture.mainTexture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
            getImageWWW.LoadImageIntoTexture((Texture2D)texture.mainTexture);
            texture.mainTexture.name = lName + url.Replace("http://graph.facebook.com/", "_ProfilePic_").Split('?')[0];
            
            //Important: wait a frame so the GPU can be used to upload it:
            yield return null;
            
            if (OnProfilePictureReady != null)
            {
                OnProfilePictureReady();
            }
        }
        
        getImageWWW.Dispose();
        getImageWWW = null;
        
        yield break;
    } 
    
    public static void DeleteProfielPicture(UITexture lTexture)
    {
        if (lTexture != null && lTexture.mainTexture != null)
        {
            DestroyImmediate(lTexture.mainTexture);
            lTexture.mainTexture = null;
        }
    }

    public static void CheckForDeferredDeepLink(System.Action<IAppLinkResult> lCallback)
    {
        FacebookDelegate<IAppLinkResult> lAppLinkDelegate = (lResult) => 
        {
            _DeferredAppLinkCallback(lResult);
            lCallback(lResult);
        };
        FB.Mobile.FetchDeferredAppLinkData(lAppLinkDelegate);
    }

    public static void CheckForAppLinks(System.Action<IAppLinkResult> lCallback)
    {
        FacebookDelegate<IAppLinkResult> lAppLinkDelegate = (lResult) =>
        {
            _AppLinkCallback(lResult);
            lCallback(lResult);
        };
        FB.GetAppLink(lAppLinkDelegate);
    }

    private static void _DeferredAppLinkCallback(IAppLinkResult lAppLinkData)
    {
        if(string.IsNullOrEmpty(lAppLinkData.Error))
        {
            Debug.Log("_DeferredAppLinkCallback: Url = " + lAppLinkData.Url);
            Debug.Log("_DeferredAppLinkCallback: TargetUrl = " + lAppLinkData.TargetUrl);
            Debug.Log("_DeferredAppLinkCallback: Extras = " + lAppLinkData.Extras);
        }
        else
        {
            Debug.Log("_DeferredAppLinkCallback: Error = " + lAppLinkData.Error);
        }
    }

    private static void _AppLinkCallback(IAppLinkResult lAppLinkData)
    {
        if(string.IsNullOrEmpty(lAppLinkData.Error))
        {
            Debug.Log("_AppLinkCallback: Url = " + lAppLinkData.Url);
            Debug.Log("_AppLinkCallback: TargetUrl = " + lAppLinkData.TargetUrl);
            Debug.Log("_AppLinkCallback: Extras = " + lAppLinkData.Extras);
        }
        else
        {
            Debug.Log("_AppLinkCallback: Error = " + lAppLinkData.Error);
        }
    }
}
