/*
 * Switches the signed-in account by wiping local data, finishing a Facebook login and pulling the
 * account's cloud document. Start clears the cloud state and PlayerPrefs, subscribes to the
 * login-complete event, then runs the supplied login continuation. When login completes, a fresh
 * cloud document manager is created; on success it is synchronised, and on failure it is finalised
 * straight away. Sync completion, sync error and login error each end in FinaliseCloudManager and
 * one m_OnComplete call carrying the error or null.
 */
using System;
using System.Collections.Generic;
using EvneDor;
using EvneDor.CloudDocument.CloudDocumentManager;
using EvneDor.CloudDocument.Core;
using EvneDor.Facebook.SignIn;
using UnityEngine;

public class SwitchFacebookAccountOperation
{
    private FacebookLoginManager m_FacebookLoginMgr;
    private Action m_ContinueWithFacebookLoginAction;
    private CloudDocumentManager m_CloudDocumentMgr;
    private CloudDocumentManager.SynchronisationDataRequiresUpgradeDelegate m_DataRequiresUpgradeDelegate;
    private CloudDocumentManager.SynchronisationErrorDelegate m_ServerErrorDelegate;
    private int m_FailiureCount;
    private Action<FuzzNetError> m_OnComplete;

    public SwitchFacebookAccountOperation(
        FacebookLoginManager lFacebookLoginMgr, Action lFacebookLoginAction,
        CloudDocumentManager.SynchronisationDataRequiresUpgradeDelegate lDataRequiresUpgradeDelegate,
        CloudDocumentManager.SynchronisationErrorDelegate lServerErrorDelegate,
        Action<FuzzNetError> lOnComplete
        )
    {
        m_FacebookLoginMgr = lFacebookLoginMgr;
        m_ContinueWithFacebookLoginAction = lFacebookLoginAction;
        m_DataRequiresUpgradeDelegate = lDataRequiresUpgradeDelegate;
        m_ServerErrorDelegate = lServerErrorDelegate;
        m_OnComplete = lOnComplete;
    }

    public void Start()
    {
        Debug.Log("[User] Clearing player prefs and finishing facebook login.");
        User.Instance.DeinitialiseCloud();
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        // Subscribing before the continuation runs means a login that completes synchronously
        // still reaches OnFacebookLoginComplete.
        m_FacebookLoginMgr.FacebookLoginComplete += OnFacebookLoginComplete;

        m_ContinueWithFacebookLoginAction();
    }

    private void OnFacebookLoginComplete(ConnectFacebook request)
    {
        // Unsubscribing first keeps this one-shot handler from firing again on later logins.
        m_FacebookLoginMgr.FacebookLoginComplete -= OnFacebookLoginComplete;

        // This is created before the error check because FinaliseCloudManager on the error path
        // also needs a manager to hand to User.
        m_CloudDocumentMgr = User.Instance.CreateCloudDocumentManager();

        if (request.fuzznetError == null)
        {
            Debug.Log("[User] Facebook login complete");
            m_CloudDocumentMgr.OnConflictOccurred += OnConflict;
            m_CloudDocumentMgr.OnDataRequiresUpgrade += OnDataRequiresUpgrade;
            m_CloudDocumentMgr.OnSynchronisationComplete += OnSyncComplete;
            m_CloudDocumentMgr.OnSynchronisationError += OnSyncError;
            // The result of this sync arrives only through the handlers subscribed just above.
            m_CloudDocumentMgr.Synchronise(false, null);
            m_FailiureCount = 0;
        }
        else
        {
            Debug.Log("[User] Facebook login error:" + request.fuzznetError.message);
            FinaliseCloudManager();
            //Dispatch update
            m_OnComplete(request.fuzznetError);
        }
    }

    private void OnSyncComplete(bool hasChanges)
    {
        Debug.Log("[User] Account switch completed successfully");
        FinaliseCloudManager();
        //Dispatch update
        m_OnComplete(null);
    }

    private void OnDataRequiresUpgrade(int savedVersion, Dictionary<string, object> content, Action<Dictionary<string, object>> storeUpgradedDocument)
    {
        //Dispatch update
        m_DataRequiresUpgradeDelegate(savedVersion, content, storeUpgradedDocument);
    }

    private void OnConflict(CloudDocument local, CloudDocument remote, Action<CloudDocument> acceptState)
    {
        Debug.LogError("WARNING: ResetDataOperation did not expect a conflict since starting with a blank CloudDocument. Automatically accepting remote.");
        // A conflict is not expected after the data wipe, so the remote document is accepted as
        // is.
        acceptState(remote);
    }

    private void OnSyncError(FuzzNetError error)
    {
        Debug.Log("[User] Account switch Failed with sync error:" + error.message);
        FinaliseCloudManager();
        //Dispatch update
        m_ServerErrorDelegate(error);
        // The server error delegate is told before the completion callback, and both get the same
        // error.
        m_OnComplete(error);
    }

    /// <summary>
    /// Detaches all four handlers, hands the manager to User, drops the local reference and then
    /// applies the downloaded data.
    /// </summary>
    private void FinaliseCloudManager()
    {
        m_CloudDocumentMgr.OnConflictOccurred -= OnConflict;
        m_CloudDocumentMgr.OnDataRequiresUpgrade -= OnDataRequiresUpgrade;
        m_CloudDocumentMgr.OnSynchronisationComplete -= OnSyncComplete;
        m_CloudDocumentMgr.OnSynchronisationError -= OnSyncError;
        User.Instance.InitialiseCloud(m_CloudDocumentMgr);
        m_CloudDocumentMgr = null;
        User.Instance.ApplyDownloadedData();
    }
}
