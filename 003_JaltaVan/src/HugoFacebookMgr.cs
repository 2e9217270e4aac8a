/*
 * Sets up the game's Facebook sign-in on top of a required login manager component. It hooks
 * login, cancel and reconnect events for metrics, error messages and session restore. It also runs
 * queued login operations one at a time from Update. On a successful login it marks the user as
 * having logged in, submits the stored best score once per saved flag, refreshes push registration
 * and requests bulletins. Whether the user has ever logged in is read lazily from user settings,
 * cached, and written to the cloud when it changes.
 */
using System;
using System.Collections.Generic;
using EvneDor;
using EvneDor.Facebook.SignIn;
using EvneDor.MiderelTrollRace2.LeaderboardOverride;
using UnityEngine;
using SubmitScore = EvneDor.MiderelTrollRace2.LeaderboardOverride.SubmitScore;

/// <summary>
/// Guarantees the GetComponent call in Start finds a FacebookLoginManager on the same object.
/// </summary>
[RequireComponent(typeof(FacebookLoginManager))]
public class HugoFacebookMgr : SingletonMonoBehaviour<HugoFacebookMgr>, IGameFacebookManager
{
    private FacebookLoginManager m_LoginMgr = null;
    /// <summary>
    /// Treated as a FIFO queue: only the head operation is updated, and later ones wait until it
    /// finishes.
    /// </summary>
    private List<FacebookLoginOperation> m_RunningFacebookOperations = new List<FacebookLoginOperation>();
    /// <summary>
    /// A null value means the setting has not been read yet; the property getter fills it on first
    /// access.
    /// </summary>
    private bool? m_HasFBLoggedInEver = null;

    void Start()
    {
        m_LoginMgr = GetComponent<FacebookLoginManager>();
        InitialiseFacebook();
    }

    void Update()
    {
        UpdateFacebookOperations();
    }

    private void InitialiseFacebook()
    {
        // A cancelled login only records a metric.
        m_LoginMgr.FacebookLoginCancelled += delegate
        {
            // User has cancelled on login
            MetricsManager.LogEventWithParameters("Facebook", new Dictionary<string, string>
            {
                {"Cancelled Login", "1"},
            });
        };

        m_LoginMgr.FacebookLoginComplete += delegate(ConnectFacebook request)
        {
            // Only failed logins are handled here: a metric with the error message, then a
            // localised error dialog.
            if (request.fuzznetError != null)
            {
                // Facebook login errored            
                MetricsManager.LogEventWithParameters("Facebook", new Dictionary<string, string>
                    {
                        {
                            "Failed Login", request.fuzznetError.message
                        }
                    });

                UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
                    SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),
                    SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Facebook.ToString()));
            }
        };

        // Attempt Restore 
        ConnectivityMonitor.Primary.OnConnectionUp += delegate
        {
            m_LoginMgr.RestoreFacebookSession(GameController.Instance.fuzzNetter,
                delegate(ConnectFacebook facebookRequest)
                {
                    Debug.Log("[Facebook] RestoreFacebookSession callback was called.");
                });
        }
                                                         ;
    }

    public void BeginFacebookLogin(FacebookLoginOperation.LoginCompleteHandler lCompleteHandler = null, System.Action lOnWaitingForCloudActionsHint = null)
    {
        // Wraps the caller's handler so that FacebookConnected runs before the caller hears about
        // a successful login.
        FacebookLoginOperation.LoginCompleteHandler loginCompleteHandler = delegate(bool lSuccess)
                                                                           {
                                                                               if (lSuccess)
                                                                               {
                                                                                   FacebookConnected();
                                                                               }

                                                                               if (lCompleteHandler != null)
                                                                               {
                                                                                   lCompleteHandler(lSuccess);
                                                                               }
                                                                           };

        // Operations are queued rather than run here; UpdateFacebookOperations advances them from
        // Update.
        m_RunningFacebookOperations.Add(new FacebookLoginOperation(m_LoginMgr, loginCompleteHandler, lOnWaitingForCloudActionsHint));
    }

    private void UpdateFacebookOperations()
    {
        // For example, with queued A and B: if A's Update returns false, A is removed and B is
        // updated in the same frame. If B then returns true, the loop stops until the next frame.
        while (m_RunningFacebookOperations.Count > 0)
        {
            if (!m_RunningFacebookOperations[0].Update())
            {
                m_RunningFacebookOperations.RemoveAt(0);
            }
            else
            {
                break;
            }
        }
    }

    public bool HasFBLoggedInEver
    {
        get
        {
            if (!m_HasFBLoggedInEver.HasValue)
            {
                bool facebookLoggedIn = false;
        
                // A missing setting is cached as false, so the user settings are read at most
                // once.
                if (SingletonMonoBehaviour<User>.Instance.GetSetting("FacebookLoggedIn", out facebookLoggedIn))
                {
                    m_HasFBLoggedInEver = facebookLoggedIn;
                }
                else
                {
                    // Set locally so that we don't have to refetch it later
                    m_HasFBLoggedInEver = false;
                }
            }
            
            return m_HasFBLoggedInEver.Value;
        }
        set
        {
            // Compares against the nullable cache, so the first assignment always writes. After
            // that, only a change writes to the cloud.
            if (value != m_HasFBLoggedInEver)
            {
                m_HasFBLoggedInEver = value;
                SingletonMonoBehaviour<User>.Instance.SetSettingCloud("FacebookLoggedIn", value);
            }
        }
    }
    
    public void FacebookConnected()
    {
        MoonBug.Log("[Facebook] Connected");
        if (!HasFBLoggedInEver)
        {
            HasFBLoggedInEver = true;
        }

        // Record this in case we want to aggregate across F/B based and guest logins
        MetricsManager.LogEventWithParameters("Facebook", new Dictionary<string, string>
        {
            { "Logged In", "1" },
        });

        bool sentBestScoreUpdate = false;
        // The LoggedFacebookConnect flag gates the one-time best score submission.
        SingletonMonoBehaviour<User>.Instance.GetSetting("LoggedFacebookConnect", out sentBestScoreUpdate);
        if (!sentBestScoreUpdate)
        {
            // This is the first time we're logging in with this device, to check if the user has a BestScore stored
            // we just submit the BestScore in our save to the leaderboard
            // if they have a lower score than on the server, it won't save over it
            
            SingletonMonoBehaviour<User>.Instance.SetSettingCloud("LoggedFacebookConnect", true);
            
            // Record this in case we want to aggregate across F/B based and guest logins
            MetricsManager.LogEventWithParameters("Facebook", new Dictionary<string, string>
            {
                { "First Connect", "1" },
            });

            SubmitScore submitScoreRequest = new SubmitScore();
            // The saved BestScore goes to the ALLTIME leaderboard.
            submitScoreRequest.LeaderboardKey = LeaderboardType.ALLTIME.ToString();
            submitScoreRequest.Score = SingletonMonoBehaviour<User>.Instance.BestScore;
            submitScoreRequest.fuzznetRequestCompleteCallback = delegate(EvneDor.FuzzNetRequest lRequest)
            {
                if (lRequest.fuzznetError == null)
                {
                    Debug.Log("No error, BestScore posted to server for new facebook login");
                }
                else
                {
                    Debug.LogError("An error occurred posting the BestScore to the server for the first facebook login.");
                }
            };
            
            GameController.Instance.fuzzNetter.Send(submitScoreRequest);
        }
        
        // Record successful login and sync push tokens with UA (if there is a local reg ID)
        Debug.Log("[Facebook] ConnectFacebookRequest succeeded.");
        // These run after every successful connect, not only the first.
        GameController.Instance.StartCoroutine(GameController.Instance.UpdatePushNotificaitonRegistration());
        BulletinManager.Instance.RequestBulletins();
    }

    public bool IsLoggedIn()
    {
        return m_LoginMgr.IsLoggedIn();
    }

    public bool HasFacebookAccount()
    {
        return m_LoginMgr.HasFacebookAccount();
    }

    public void DisconnectFacebook(System.Action<bool> lCallback)
    {
        m_LoginMgr.DisconnectFacebook(GameController.Instance.fuzzNetter, lCallback);
    }
}
