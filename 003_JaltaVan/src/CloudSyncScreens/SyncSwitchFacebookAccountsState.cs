/*
 * A cloud-sync job that switches the linked Facebook account. Start builds the iterator, and each
 * Update pumps User.Instance.HandleCloudAction before advancing it. Update returns false once the
 * job has finished. The iterator starts BeginSwitchFacebookAccount and then yields every frame
 * until the completion callback clears m_WaitingForReset. That callback reports true to the caller
 * on success, or false on any error.
 */
using System;
using System.Collections;
using UnityEngine;
using EvneDor;
using EvneDor.FuzzyFullInspector;

namespace CloudSyncScreens
{
    public class SyncSwitchFacebookAccountsState : ISyncJob
    {
        private Action m_ContinueWithFacebookLoginAction;
        private FacebookLoginManager m_FacebookLoginManager;
        private IEnumerator m_Job;
        private bool m_WaitingForReset;
        private int m_RetryCount;
        private Action<bool> m_OnCompleteCallback;

        public SyncSwitchFacebookAccountsState(FacebookLoginManager lFacebookLoginManager,Action lContinueWithFacebookLoginAction, Action<bool> lOnCompleteCallback)
        {
            m_ContinueWithFacebookLoginAction = lContinueWithFacebookLoginAction;
            m_OnCompleteCallback = lOnCompleteCallback;
            m_FacebookLoginManager = lFacebookLoginManager;
        }

        IEnumerator Job()
        {
            // Set before the switch begins, so a callback that fires synchronously inside
            // BeginSwitchFacebookAccount is not overwritten.
            m_WaitingForReset = true;
            User.Instance.BeginSwitchFacebookAccount(m_FacebookLoginManager,m_ContinueWithFacebookLoginAction,OnResetOperationComplete);
            while (m_WaitingForReset)
            {
                yield return null;
            }
        }

        void OnResetOperationComplete(FuzzNetError lError)
        {
            if (lError == null)
            {
                m_WaitingForReset = false;
                m_OnCompleteCallback(true);
            }
            else
            {
                Debug.LogError("Attempted reset operation failed... continuing anyway with a blank account, the user should try and log in again. Error:" + lError.message);
                // The error branch also clears the flag, so the job ends either way and the caller
                // decides what to do with the blank account.
                m_WaitingForReset = false;
                // Something went wrong...but we are unlikely to get any other success results at this point..
                m_OnCompleteCallback(false);
            }
        }

        public void Start()
        {
            m_Job = Job();
        }

        public bool Update()
        {
            User.Instance.HandleCloudAction();
            // Start must have been called first, because m_Job is only created there.
            return m_Job.MoveNext();
        }
    }
}
