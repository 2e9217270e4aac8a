/*
 * Runs one Facebook login as a state machine that the caller polls through Update. The first
 * Update starts the login: it subscribes three handlers to the FacebookLoginManager events and
 * calls its Login. Each outcome goes through FinaliseFacebookLogin. A success forces a cloud sync,
 * after which Update waits for any required cloud action to be resolved and for the Facebook
 * reward screen. Finish then invokes the caller's handler, and from that point Update returns
 * false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvneDor;
using EvneDor.Facebook;
using EvneDor.Facebook.SignIn;

public class FacebookLoginOperation
{
    /// <summary>
    /// Receives true when the Facebook login succeeded, even if the cloud sync that follows it
    /// failed, and false on cancel or error.
    /// </summary>
    public delegate void LoginCompleteHandler (bool lSuccess);

    private enum eResult
    {
        Success,
        Error,
        Cancelled
    }
    
    public enum eState
    {
        None,
        FacebookLogin,
        FacebookAccountConflict,
        WaitForSync,
        WaitForCloudActions,
        WaitForFacebookReward,
        Completed
    }

    private FacebookLoginManager m_FacebookLoginMgr;
    private Action m_OnWaitingForCloudActionsHint;
    private LoginCompleteHandler m_ExternalCompleteHandler;

    /// <summary>
    /// Time of the last "waiting" log, used to limit it to one line every five seconds. It starts
    /// at 0.
    /// </summary>
    private float m_LastLoggedWaitingState;
    
    public FacebookLoginOperation(FacebookLoginManager lFacebookLoginMgr, LoginCompleteHandler lCompleteHandler = null, Action lOnWaitingForCloudActionsHint = null)
    {
        m_FacebookLoginMgr = lFacebookLoginMgr;
        m_ExternalCompleteHandler = lCompleteHandler;
        m_OnWaitingForCloudActionsHint = lOnWaitingForCloudActionsHint;
        // Leaving the state at None means Start does not run until the first Update call.
        State = eState.None;
    }

    public eState State
    {
        get;
        private set;
    }
    
    /// <summary>
    /// Called only from Update while the state is None. It moves the state to FacebookLogin at
    /// once, so a second Update cannot start another login.
    /// </summary>
    private void Start()
    {
        State = eState.FacebookLogin;
        MetricsManager.LogEventWithParameters("Facebook", new Dictionary<string, string>() { { "Login", "1" } }, false);

        // Declared up front so each handler can detach all of them.
        FacebookLoginManager.FacebookLoginCompleteHandler lInternalCompleteHandler = null;
        FacebookLoginManager.FacebookLoginCancelledHandler lInternalCancelledHandler = null;
        FacebookLoginManager.FacebookLoginPreviousAccountConflictHandler lInternalConflictHandler = null;

        // The manager raises this when the stored previous Facebook user ID differs from the
        // current token's user. Switching the state to FacebookAccountConflict makes the complete
        // handler ignore the login result, because the final outcome comes from the cloud sync
        // callback instead.
        lInternalConflictHandler = (lContinueWithFacebookLogin) =>
        {
            State = eState.FacebookAccountConflict;
            UISingletonScreen<Message>.Instance.DisplayYesNoMessage(
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.FacebookAccountChangeTitle.ToString()),
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.FacebookAccountChange.ToString()),
                () => //YES
                {
                    // The first callback resumes the manager's paused login. The bool callback
                    // reports the overall outcome of the account switch, which is mapped to
                    // Success or Error.
                    SingletonMonoBehaviour<GameController>.Instance.StartCloudSync(new CloudSyncScreens.SyncSwitchFacebookAccountsState(m_FacebookLoginMgr, () =>
                    {
                        lContinueWithFacebookLogin(true);
                    }, delegate (bool lSuccess)
                    {
                        if (lSuccess)
                        {
                            FinaliseFacebookLogin(eResult.Success);
                        }
                        else
                        {
                            FinaliseFacebookLogin(eResult.Error);
                        }
                    }));
                },
                () => //NO
                {
                // Cancel will terminate Login Account Conflict
                lContinueWithFacebookLogin(false);
                    
                    // Detach completion handlers which are watching the results of our login attempt as it's no longer relevant
                m_FacebookLoginMgr.FacebookLoginComplete -= lInternalCompleteHandler;
                    // Detaches all three handlers so that later events from the manager no longer
                    // reach this finished operation.
                    m_FacebookLoginMgr.FacebookLoginCancelled -= lInternalCancelledHandler;
                    m_FacebookLoginMgr.FacebookLoginPreviousAccountConflict -= lInternalConflictHandler;
                    FinaliseFacebookLogin(eResult.Cancelled);
                });
        };

        lInternalCompleteHandler = (lConnectFacebookRequest) =>
        {
            // Each handler detaches all three, so only the first terminal event for this attempt
            // is handled.
            m_FacebookLoginMgr.FacebookLoginComplete -= lInternalCompleteHandler;
            m_FacebookLoginMgr.FacebookLoginCancelled -= lInternalCancelledHandler;
            m_FacebookLoginMgr.FacebookLoginPreviousAccountConflict -= lInternalConflictHandler;

            // Only a plain login is finalised here, with the result taken from fuzznetError.
            // During an account conflict the result arrives through the sync callback above.
            if (State == eState.FacebookLogin)
            {
                FinaliseFacebookLogin(lConnectFacebookRequest.fuzznetError == null ? eResult.Success : eResult.Error);
            }
            else if (State == eState.FacebookAccountConflict)
            {
                // Wait until account management has been resolved, then continue with this path depending on result
            }
        };

        // The manager fires this for an SDK-side cancel, the cancel button on the wait panel, or a
        // declined account switch.
        lInternalCancelledHandler = delegate
        {
            m_FacebookLoginMgr.FacebookLoginComplete -= lInternalCompleteHandler;
            m_FacebookLoginMgr.FacebookLoginCancelled -= lInternalCancelledHandler;
            m_FacebookLoginMgr.FacebookLoginPreviousAccountConflict -= lInternalConflictHandler;
            FinaliseFacebookLogin(eResult.Cancelled);
        };
        
        // The handlers must be attached before Login. When the SDK is already logged in, Login
        // calls its callback at once, so these events can fire before Login returns.
        m_FacebookLoginMgr.FacebookLoginComplete += lInternalCompleteHandler;
        m_FacebookLoginMgr.FacebookLoginCancelled += lInternalCancelledHandler;
        m_FacebookLoginMgr.FacebookLoginPreviousAccountConflict += lInternalConflictHandler;

        m_FacebookLoginMgr.Login(SingletonMonoBehaviour<GameController>.Instance.fuzzNetter);
    }

    /// <summary>
    /// Cancelled finishes silently with false. Error shows a message and finishes with false only
    /// after the player dismisses it. Success does not finish yet: it hands over to the cloud sync
    /// and to Update's wait states.
    /// </summary>
    private void FinaliseFacebookLogin(eResult lResult)
    {
        // Was the login attempt user cancelled?
        if (lResult == eResult.Cancelled)
        {
            Finish(false);
        }
        // ... or no, what we should tell the player something went wrong.
        else if (lResult == eResult.Error)
        {
            UnityEngine.Debug.Log("[Facebook] ConnectFacebookRequest failed.");
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
                        SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),
                        SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Facebook.ToString()),
                        () =>
                        {
                            Finish(false);
                        });
        }
        else
        {
            // Make sure the cloud data has synced before we begin recommending cloud file match choices.
            SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Wait", true);
            State = eState.WaitForSync;
            // If the sync fails, the operation still finishes with true, because the Facebook
            // login itself has succeeded.
            SingletonMonoBehaviour<User>.Instance.CloudSyncForce(delegate(bool lSyncSuccess)
            {
                if (lSyncSuccess)
                {
                    State = eState.WaitForCloudActions;
                }
                else
                {
                    UnityEngine.Debug.LogError("Facebook Login Operation: Facebook logged in, but Cloud sync failed. Cloud sync will occur again later, but may trigger conflicts");
                    Finish(true);
                }
            }
            );
        }
    }

    /// <summary>
    /// The state is set to Completed before the handler runs, so Update reports the operation as
    /// done even if the handler starts new work.
    /// </summary>
    private void Finish(bool lSuccess)
    {
        SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Wait", false);
        State = eState.Completed;
        // Invoke the delegate last in case some class is waiting on operation chain to complete before changing screens
        // and we don't want this operation cancelled accidentally.
        if (m_ExternalCompleteHandler != null)
            m_ExternalCompleteHandler(lSuccess);
    }

    /// <summary>
    /// Returns true while the operation is running, so the caller should keep calling it every
    /// frame until it returns false. The wait panel is hidden whenever the game controller is cloud
    /// syncing.
    /// </summary>
    public bool Update()
    {
        if(SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.CloudSyncing)
        {
            SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Wait", false);
        }
        switch (State)
        {
            case eState.None:
                Start();
                break;
            case eState.FacebookLogin:
                break;
            case eState.FacebookAccountConflict:
                break;
            // If a cloud action is already required, the state moves straight to
            // WaitForCloudActions. Otherwise it stays in WaitForSync until the CloudSyncForce
            // callback moves it on.
            case eState.WaitForSync:
                // If cloud sync was triggered by Facebook login, now resolve the required cloud action if something was set
                if (SingletonMonoBehaviour<User>.Instance.CloudActionRequired != eCloudActionRequired.None)
                {
                    UnityEngine.Debug.Log("[User] Waiting for User.CloudActionRequired to be resolved by game code: " + SingletonMonoBehaviour<User>.Instance.CloudActionRequired);
                    // Game code should dispatch a handler for this event to display a message and resolve User.CloudActionRequired in a screen of their choice.
                    if (m_OnWaitingForCloudActionsHint != null)
                    {
                        m_OnWaitingForCloudActionsHint();
                        // Cleared after use so the hint runs at most once, whichever wait state
                        // triggers it.
                        m_OnWaitingForCloudActionsHint = null;
                    }
                    State = eState.WaitForCloudActions;
                }
                break;
            case eState.WaitForCloudActions:
                // We don't want to award the Facebook reward if we are still waiting for the player resolve CloudActionRequired
                if (SingletonMonoBehaviour<User>.Instance.CloudActionRequired == eCloudActionRequired.None)
                {
                    // We're ready to handle the FacebookReward if the player hasn't yet.
                    if(UISingletonScreen<FacebookReward>.Instance.RewardReceived == false)
                    {
                        // Shows the reward screen once. WaitForFacebookReward then polls
                        // RewardReceived until the reward is taken.
                        State = eState.WaitForFacebookReward;
                        UISingletonScreen<FacebookReward>.Instance.ShowMenu();
                    }
                    else
                    {                    
                        Finish(true);
                    }
                }
                else
                {
                    // Example: with timeSinceLevelLoad at 12.3 and the last log at 6.0, the gap is
                    // 6.3, which is over 5, so a line is logged and 12.3 is stored.
                    if (Time.timeSinceLevelLoad - m_LastLoggedWaitingState > 5)
                    {
                        UnityEngine.Debug.Log("[User] Waiting for User.CloudActionRequired to be resolved by game code: " + SingletonMonoBehaviour<User>.Instance.CloudActionRequired);
                        m_LastLoggedWaitingState = Time.timeSinceLevelLoad;
                    }
                    if (m_OnWaitingForCloudActionsHint != null)
                    {
                        m_OnWaitingForCloudActionsHint.Invoke();
                        m_OnWaitingForCloudActionsHint = null;
                    }
                }
                break;
            case eState.WaitForFacebookReward:
                if(UISingletonScreen<FacebookReward>.Instance.RewardReceived == true)
                {
                    Finish(true);
                }
                break;
        }
        // This is false only after Finish has run.
        return State != eState.Completed;
    }
}
