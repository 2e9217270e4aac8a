using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using EvneDor;
using EvneDor.CloudDocument;
using EvneDor.CloudDocument.CloudDocumentManager;
using EvneDor.CloudDocument.Core;

public abstract class UserBase<T> : SingletonMonoBehaviour<T> where T:UserBase<T>
{
    public class CloudPref
    {
        public string m_Key;
        public Type m_DataType;

        public CloudPref()
        {
           
        }

        public override string ToString()
        {
            return string.Format("{{{0}:{1}}}", m_Key, m_DataType.Name);
        }
    }

    
    //===================================================================
    //
    //                          Variables
    //
    //===================================================================
    #region variables

    //Used to minimize on calls to save state
    private bool m_LocalSavePending                     = false;
    private bool m_CloudSavePending                     = false;
    private IPlayerPrefsAdaptor m_PlayerPrefsAdaptor    = null;

    private ILogHandler m_Logger                                                = null;
    private List<CloudPref> m_ValidateCloudKeys                                 = null;
    private List<CloudPref> m_InternalValidateCloudKeys                         = new List<CloudPref>()
    {
        new CloudPref() {m_Key = "User.PreviousServer", m_DataType = typeof(string)},
    };

    [SerializeField]
    private eCloudActionRequired m_CloudActionRequired                          = eCloudActionRequired.None;
    #endregion variables
    
    //===================================================================
    //
    //                          Properties
    //
    //===================================================================
    #region properties

    public bool CloudKeyValidationEnabled       { get { return m_ValidateCloudKeys != null; }            }
    public bool ServerTypeHasChanged            { get; private set; }

    #endregion properties
    
    //===================================================================
    //
    //                          Functions
    //
    //===================================================================
    #region functions

    protected void Initialise(ILogHandler lLogger, IPlayerPrefsAdaptor lPlayerPrefsAdaptor, List<CloudPref> lValidateCloudKeys = null)
    {
        m_Logger             = lLogger;
        m_PlayerPrefsAdaptor = lPlayerPrefsAdaptor;

        //Setup Sanity keys
        if (lValidateCloudKeys != null)
        {
            //Assign the m_ValidateCloudKeys
            m_ValidateCloudKeys = new List<CloudPref>();
            for (int i = 0; i < m_InternalValidateCloudKeys.Count; i++)
            {
                AddCloudKeyValidation(m_InternalValidateCloudKeys[i]);
            }
            for (int i = 0; i < lValidateCloudKeys.Count; i++)
            {
                AddCloudKeyValidation(lValidateCloudKeys[i]);
            }
        }
        else
        {
            m_ValidateCloudKeys = null;
        }


        ServerTypeHasChanged = false;
        //Check if server has changed
        string lPreviousServerType;
        if (GetSetting("User.PreviousServer", out lPreviousServerType) )
        {
            if (lPreviousServerType != SelnoRelterManager.Instance.ServerType)
            {
                Debug.Log(string.Format("Detected server change! Deleted local data. Saved Data is from:{0} But client is currently pointing to :{1}", lPreviousServerType, SelnoRelterManager.Instance.ServerType));
                lPlayerPrefsAdaptor.DeleteAll();

                //If true, it is expected that the cloud should be overwritten by local data.
                ServerTypeHasChanged = true; 
            }
        }
        InitialiseCloud(CreateCloudDocumentManager());
        CloudSyncForce();

        SetSettingCloud("User.PreviousServer",SelnoRelterManager.Instance.ServerType);

        //Check for first install and if the version has changed
        int lAccountVersion = 0;
        if (GetSetting("AccountVersion", out lAccountVersion))
        {
            if (lAccountVersion != LocalDataStructureVersion)
            {
                //Upgrade Account
                OnLoadedNewLocalDataStructureVersion(lAccountVersion);
            }
        }
        else
        {
            OnLoadedFreshInstall();
        }

        SetSetting("AccountVersion", LocalDataStructureVersion);

        TrySaveChanges(true);
    }

    public void AddCloudKeyValidation(CloudPref lSanityCloudKey)
    {
        if (CloudKeyValidationEnabled)
        {
            if (m_ValidateCloudKeys.FindIndex(lPref => lPref.m_Key == lSanityCloudKey.m_Key) == -1)
            {
                m_ValidateCloudKeys.Add(lSanityCloudKey);
            }
            else
            {
                Debug.LogError("[User] Did not expect duplicate key:" + lSanityCloudKey.m_Key);
            }
        }
    }

    /// <summary>
    /// Create the cloud document manager.
    /// </summary>
    /// <returns></returns>
    public CloudDocumentManager CreateCloudDocumentManager()
    {
        return new CloudDocumentManager("UserBase", CloudDataStructureVersion, SelnoRelterManager.Instance.GetSelnoRelter(), new CloudStorageAdapter(m_PlayerPrefsAdaptor));
    }

#region update

    public class CloudStorageAdapter : CloudDocumentManager.StorageAdaptor
    {
        public IPlayerPrefsAdaptor m_PlayerPrefsAdaptor;
        public CloudStorageAdapter(IPlayerPrefsAdaptor playerPrefsAdaptor)
        {
            m_PlayerPrefsAdaptor = playerPrefsAdaptor;
        }
        protected override string GetString(string lName)
        {
            return m_PlayerPrefsAdaptor.GetString(lName, string.Empty);
        }

        protected override void SetString(string lName, string lValue)
        {
            m_PlayerPrefsAdaptor.SetString(lName, lValue);
        }

        protected override void Save()
        {
            m_PlayerPrefsAdaptor.Save();
        }
    }
    public virtual void Start()
    {

    }

    public virtual void LateUpdate()
    {
        TrySaveChanges(false);          //Attempt to save if a change is pending (provided savings enabled)
    }

    #endregion update

#region checks

    public bool IsKeyInCloudDocument(string lKey)
    {
        if (m_CloudDocumentManager != null)
        {
            foreach (var lCloudKey in m_CloudDocumentManager.ListAllCloudKeys())
            {
                if (lCloudKey.Equals(lKey))
                {
                    return true;
                }
            }
        }
        return false;
    }

#endregion checks


#region saving and loading

    //If forced, the saved values will be commited to disk despite dynamic disabled event (like looking at AD)
    public virtual void TrySaveChanges(bool lForce)
    {
        if(m_LocalSavePending)
        {
            if(lForce || IsSavingEnabled())
            {
                m_LocalSavePending = false;
                m_PlayerPrefsAdaptor.Save();      //Commit current state to the phone
            }
        }

        if(lForce || IsSavingEnabled())
        {
           TryCloudSync();
        }

    }


    public void DeleteKey(string lKey)
    {
        m_LocalSavePending = true;
        m_PlayerPrefsAdaptor.DeleteKey(lKey);

        //Report when a cloud key is deleted, as the cloud copy is not removed
        if (m_ValidateCloudKeys != null &&  m_ValidateCloudKeys.FindIndex(x => x.m_Key == lKey) != -1)
        {
            LogError("NotImplemented! TODO delete cloud data. Waiting on issue: ARN-1213 Add delete function to cloud data");
        }
    }
    
    /// <summary>
    /// Deletes all settings including system level.
    /// </summary>
    public void DeleteKeyAll()
    {
        m_LocalSavePending = true;
        m_PlayerPrefsAdaptor.DeleteAll();
        LogError("NotImplemented! TODO delete cloud data. Waiting on issue: ARN-1213 Add delete function to cloud data");
    }

    /// <summary>
    /// Returns false if setting does not exist
    /// </summary>
    /// <returns></returns>
    public bool GetSetting(string lKey, out int lValue)
    {
        if (m_PlayerPrefsAdaptor.HasKey(lKey))
        {
            lValue = m_PlayerPrefsAdaptor.GetInt(lKey);
            return true;
        }
        
        lValue = 0;
        return false;
    }

    /// <summary>
    /// Returns false if setting does not exist
    /// </summary>
    /// <returns></returns>
    public bool GetSetting(string lKey, out string lValue)
    {
        if (m_PlayerPrefsAdaptor.HasKey(lKey))
        {
            lValue = m_PlayerPrefsAdaptor.GetString(lKey);
            return true;
        }
        
        lValue = "";
        return false;
    }

    /// <summary>
    /// Returns false if setting does not exist
    /// </summary>
    /// <returns></returns>
    public bool GetSetting(string lKey, out float lValue)
    {
        if (m_PlayerPrefsAdaptor.HasKey(lKey))
        {
            lValue = m_PlayerPrefsAdaptor.GetFloat(lKey);
            return true;
        }

        lValue = 0;
        return false;
    }

    public bool GetSetting(string lKey, out bool lValue)
    {
        if (m_PlayerPrefsAdaptor.HasKey(lKey))
        {
            lValue = m_PlayerPrefsAdaptor.GetBool(lKey);
            return true;
        }

        lValue = false;
        return false;
    }

    /// <summary>
    /// Returns false if setting does not exist
    /// </summary>
    /// <returns></returns>
    public bool GetSetting(string lKey, out long lValue)
    {
        if (m_PlayerPrefsAdaptor.HasKey(lKey))
        {
            lValue = m_PlayerPrefsAdaptor.GetLong(lKey);
            return true;
        }

        lValue = -1;
        return false;
    }



    public void SetSetting(string lKey, string lValue)
    {
        CloudPrefSanity(lKey,lValue.GetType(),false);
        m_LocalSavePending = true;
        m_PlayerPrefsAdaptor.SetString(lKey, lValue);
    }

    public void SetSetting(string lKey, int lValue)
    {
        CloudPrefSanity(lKey, lValue.GetType(), false);
        m_LocalSavePending = true;
        m_PlayerPrefsAdaptor.SetInt(lKey, lValue); 
    }

    public void SetSetting(string lKey, float lValue)
    {
        CloudPrefSanity(lKey, lValue.GetType(), false);
        m_LocalSavePending = true;
        m_PlayerPrefsAdaptor.SetFloat(lKey, lValue); 
    }

    public void SetSetting(string lKey, bool lValue)
    {
        CloudPrefSanity(lKey, lValue.GetType(), false);
        m_LocalSavePending = true;
        m_PlayerPrefsAdaptor.SetBool(lKey, lValue); 
    }

    public void SetSetting(string lKey, long lValue)
    {
        CloudPrefSanity(lKey, lValue.GetType(), false);
        m_LocalSavePending = true;
        m_PlayerPrefsAdaptor.SetLong(lKey, lValue); 
    }

    public void SetSetting(string lKey, object lValue)
    {
        if (lValue is int)
        {
            SetSetting(lKey, (int)lValue);
        }
        else if (lValue is bool)
        {
            SetSetting(lKey, (bool)lValue);
        }
        else if (lValue is string)
        {
            SetSetting(lKey, (string)lValue);
        }
        else if (lValue is float)
        {
            SetSetting(lKey, (float)lValue);
        }
        else if (lValue is long)
        {
            SetSetting(lKey, (long)lValue);
        }
        else
        {
            LogError("[UserBase] Unsupported type for SetSetting(object overload): " + lValue.GetType());
        }
    }

    //Versions of set to additionally set the clouds version
    public void SetSettingCloud(string lKey, string lValue)
    {
        m_LocalSavePending = true;
        m_PlayerPrefsAdaptor.SetString(lKey, lValue);
        SetCloudDocumentValue(lKey, lValue);
    }

    public void SetSettingCloud(string lKey, int lValue)
    {
        m_LocalSavePending = true;
        m_PlayerPrefsAdaptor.SetInt(lKey, lValue);
        SetCloudDocumentValue(lKey, lValue);
    }

    public void SetSettingCloud(string lKey, float lValue)
    {
        m_LocalSavePending = true;
        m_PlayerPrefsAdaptor.SetFloat(lKey, lValue);
        SetCloudDocumentValue(lKey, lValue);
    }

    public void SetSettingCloud(string lKey, bool lValue)
    {
        m_LocalSavePending = true;
        m_PlayerPrefsAdaptor.SetBool(lKey, lValue);
        SetCloudDocumentValue(lKey, lValue);
    }

    public void SetSettingCloud(string lKey, long lValue)
    {
        m_LocalSavePending = true;
        m_PlayerPrefsAdaptor.SetLong(lKey, lValue);
        SetCloudDocumentValue(lKey, lValue);
    }

    public void SetSettingCloud(string lKey, object lValue)
    {
        var lCloudKeyValidation = m_ValidateCloudKeys;
        m_ValidateCloudKeys = null; //cloud key is validated by SetCloudDocumentValue below
        try
        {
            SetSetting(lKey, lValue);
        }
        finally
        {
            m_ValidateCloudKeys = lCloudKeyValidation;
        }
        SetCloudDocumentValue(lKey, lValue);
    }

    protected void SetCloudDocumentValue(string lKey, object lValue)
    {
        CloudPrefSanity(lKey, lValue.GetType(), true);

        if (m_CloudDocumentManager != null)
        {
            if (CloudActionRequired == eCloudActionRequired.ProcessingDownloadedData || CloudActionRequired == eCloudActionRequired.DownloadedDataReady)
            {
                Debug.LogError("Did not expect to do any cloud writes during state: " + CloudActionRequired + " as the changes will be overwritten when processing finishes! Ignoring Key:" + lKey + " Value:" + lValue);
                return;
            }

            object lTestValue = null;
            bool tryGet = m_CloudDocumentManager.TryGet(lKey, out lTestValue);
            if (tryGet == false || !lTestValue.Equals(lValue))
            {
                m_CloudSavePending = true;
                m_CloudDocumentManager.Set(lKey, lValue);
            }
        }
    }

    protected void ForceSettingCloud(List<CloudPref> lCloudKeys)
    {
        int lTestInt        = 0;
        string lTestString  = "";
        long lTestLong      = 0;
        bool lTestBool      = false;
        float lTestFloat    = 0;

        for (int i = 0; i < lCloudKeys.Count; i++)
        {
            if (lCloudKeys[i].m_DataType == typeof(int))
            {
                if (GetSetting(lCloudKeys[i].m_Key, out lTestInt) == true)
                {
                    SetCloudDocumentValue(lCloudKeys[i].m_Key, lTestInt);
                }
            }
            else if (lCloudKeys[i].m_DataType == typeof(string))
            {
                if (GetSetting(lCloudKeys[i].m_Key, out lTestString) == true)
                {
                    SetCloudDocumentValue(lCloudKeys[i].m_Key, lTestString);
                }
            }
            else if (lCloudKeys[i].m_DataType == typeof(bool))
            {
                if (GetSetting(lCloudKeys[i].m_Key, out lTestBool) == true)
                {
                    SetCloudDocumentValue(lCloudKeys[i].m_Key, lTestBool);
                }
            }
            else if (lCloudKeys[i].m_DataType == typeof(long))
            {
                if (GetSetting(lCloudKeys[i].m_Key, out lTestLong) == true)
                {
                    SetCloudDocumentValue(lCloudKeys[i].m_Key, lTestLong);
                }
            }
            else if (lCloudKeys[i].m_DataType == typeof(float))
            {
                if (GetSetting(lCloudKeys[i].m_Key, out lTestFloat) == true)
                {
                    SetCloudDocumentValue(lCloudKeys[i].m_Key, lTestFloat);
                }
            }
            else
            {
                LogError(string.Format("ForceSettingCloud Unexpected type of cloud key:{0} of type:{1}", lCloudKeys[i].m_Key, lCloudKeys[i].m_DataType.ToString()) );
            }
        }
    }

    public int IncrementSetting(string lKey, int lValue)
    {
        int lCurrentValue = 0;
        GetSetting(lKey, out lCurrentValue);        //Make sure its loaded
        lCurrentValue += lValue;
        SetSetting(lKey, lCurrentValue);            //Write it back
        return lCurrentValue;
    }

    public int DecrementSetting(string lKey, int lValue)
    {
        int lCurrentValue = 0;
        GetSetting(lKey, out lCurrentValue);        //Make sure its loaded
        lCurrentValue -= lValue;
        if (lCurrentValue >= 0)
        {
            SetSetting(lKey, lCurrentValue);            //Write it back
            return lCurrentValue;
        }

        return -1;  //Underflow error
    }

    


    public virtual int IncrementSettingCloud(string lKey, int lValue)
    {
        int lCurrentValue = 0;
        GetSetting(lKey, out lCurrentValue);        //Make sure its loaded
        lCurrentValue += lValue;
        SetSettingCloud(lKey, lCurrentValue);            //Write it back
        return lCurrentValue;
    }

    public virtual int DecrementSettingCloud(string lKey, int lValue)
    {
        int lCurrentValue = 0;
        GetSetting(lKey, out lCurrentValue);        //Make sure its loaded
        lCurrentValue -= lValue;
        if (lCurrentValue >= 0)
        {
            SetSettingCloud(lKey, lCurrentValue);            //Write it back
            return lCurrentValue;
        }

         return -1;  //Underflow error
    }


#endregion saving and loading



#region conversion

    public string ColorToString(Color lColor) { return ((Color32)lColor).ToString(); }
    public Color StringToColor(string lString)
    {
        string strippedColor    = lString.Replace("RGBA(", "").Replace(")", "").Replace(" ", "");
        string[] lColors        = strippedColor.Split(',');

        Color color             = Color.white;
        Color32 color32         = color;

        color32.r = (byte)int.Parse(lColors[0]);
        color32.g = (byte)int.Parse(lColors[1]);
        color32.b = (byte)int.Parse(lColors[2]);
        color32.a = (byte)int.Parse(lColors[3]);

        return color32;
    }
#endregion conversion

    #endregion functions
    
    //===================================================================
    //
    //                          Abstract
    //
    //===================================================================
    #region abstract

    // storage
    protected abstract void OnLoadedNewLocalDataStructureVersion(int lPreviousVersion);
    protected abstract void OnLoadedFreshInstall();
    protected abstract bool IsSavingEnabled();

    /// <summary>
    /// Return the current data version code for local storage
    /// </summary>
    protected abstract int LocalDataStructureVersion { get; }


    // timing
    /// <summary>
    /// This is the version code for the cloud data (Saved in the cloud)
    /// </summary>
    public abstract int CloudDataStructureVersion { get; }

    /// <summary>
    /// Duration to wait between calling cloud sync calls
    /// </summary>
    public abstract float CloudSyncPeriod { get; }

    // documents
    /// <summary>
    /// Called after cloud data has been downloaded and the settings have been saved locally for them to be loaded.
    /// This is called after the SaveFromCloud;
    /// </summary>
    protected abstract void Cloud_OnDataDownloaded();

    /// <summary>
    /// This is called when we have recieved cloud data, it call also be from from the local save data.
    /// </summary>
    /// <param name="local"></param>
    /// <param name="remote"></param>
    /// <param name="acceptState">this is a callback where you should return the cloud document you wanted to keep, otherwise the conflict will block forever. This may include an updated version of local/remote or something new depending on your needs if you need to do a server round trip to resolve.</param>
    /// <returns></returns>
    protected abstract void Cloud_OnConflictOccurred(CloudDocument local, CloudDocument remote, Action<CloudDocument> acceptState);

    /// <summary>
    /// This is called if the server has determined that the client save is too old, and the user must be informed that they need to update the application
    /// </summary>
    protected abstract void Cloud_OnClientUpgradeRequired();

    /// <summary>
    /// This function should manually update the document (to keep the logic out of the server so that we don't need to upgrade the app every time we make a tweak to clientside user logic) using the save version and the supplied content, and call storeUpgradedDocument when it knows
    /// it wants to store the result back to the server to start using it.
    /// </summary>
    protected abstract void Cloud_OnDataRequiresUpgrade(int savedVersion, Dictionary<string, object> content, Action<Dictionary<string, object>> storeUpgradedDocument);

    /// <summary>
    /// This is called if a cloud synchronization error occurred (other errors are handled by the specialised notification functions above when it refers to that thing)
    /// </summary>
    protected abstract void Cloud_OnSynchronisationError(EvneDor.FuzzNetError error);
    #endregion

    //===================================================================
    //
    //                          Cloud Data
    //
    //===================================================================
    #region Cloud Data

    private float lastSyncTime = 0.0f;
    private CloudDocumentManager m_CloudDocumentManager = null;
    private Action m_ResumeSynchronisationFunc = null;
    #endregion Cloud Data

    #region Cloud Functions

#region init and deinit
    /// <summary>
    /// Initialises the cloud services, cleaning up any previous cloud document manager first.
    /// Needs to be called by the deriving class when it is notified that the login is complete (or they no longer have to worry about things like having changed the local username
    /// </summary>
    public void InitialiseCloud(CloudDocumentManager lCloudDocumentManager)
    {
        //Cleanup 
        DeinitialiseCloud();

        m_CloudDocumentManager = lCloudDocumentManager;

        m_CloudDocumentManager.OnConflictOccurred += Cloud_OnConflictOccurredInternal;
        m_CloudDocumentManager.OnDataRequiresUpgrade += Cloud_OnDataRequiresUpgradeInternal;
        m_CloudDocumentManager.OnSynchronisationComplete += Cloud_OnSynchronisationCompleteInternal;
        m_CloudDocumentManager.OnSynchronisationError += Cloud_OnSynchronisationErrorInternal;
        m_CloudDocumentManager.OnSynchronisationPaused += Cloud_OnSynchronisationPaused;

        lastSyncTime = 0.0f;

        Log("CloudDocumentManager initialised with hash ID:" + m_CloudDocumentManager.GetHashCode());
        CloudActionRequired = eCloudActionRequired.None;
    }

    /// <summary>
    /// Performs an initialising sync to cloud
    /// </summary>
    public void CloudSyncForce(Action<bool> lSyncFinishedCallback = null)
    {
        CloudSync(lSyncFinishedCallback);
    }

    /// <summary>
    /// Starts a cloud sync unless cloud actions are still outstanding. The callback receives false when the sync is skipped.
    /// </summary>
    private void CloudSync(Action<bool> lSyncFinishedCallback)
    {
        if (m_CloudDocumentManager != null)
        {
            lastSyncTime = Time.realtimeSinceStartup;
            if (CloudActionRequired != eCloudActionRequired.None)
            {
                LogWarning("Skipping cloud sync until existing actions have been dealt with: " + CloudActionRequired);
                if (lSyncFinishedCallback != null)
                {
                    lSyncFinishedCallback(false);
                }
                return;
            }

            Log("Cloud syncing...");
            m_CloudDocumentManager.Synchronise(true, lSyncFinishedCallback);
            m_CloudSavePending = false;
        }
        else
        {
            Log("Cloud syncing skipped as cloud document is null");
            if (lSyncFinishedCallback != null)
            {
                lSyncFinishedCallback(false);
            }
        }
    }

    /// <summary>
    /// Calls CloudSync if a cloud save is pending or the cloud sync is overdue
    /// </summary>
    public virtual void TryCloudSync()
    {
        if (lastSyncTime == 0.0)
        {
            lastSyncTime = -CloudSyncPeriod + 5; //Basically wait 5 seconds after initialisation for the first sync
        }
        if (m_CloudDocumentManager != null)
        {
            if (m_CloudSavePending || Time.realtimeSinceStartup - lastSyncTime > CloudSyncPeriod)
            {
                CloudSync(null);
            }
        }
    }



    /// <summary>
    /// Cleans up all the cloud synching services. Call when we're about to log out etc. Be sure to call CloudSyncForce() first if you might in future want to log back in with the same account!
    /// </summary>
    public void DeinitialiseCloud()
    {
        Log("De-initialising cloud");
        if (m_CloudDocumentManager != null)
        {
            m_CloudDocumentManager.OnConflictOccurred -= Cloud_OnConflictOccurredInternal;
            m_CloudDocumentManager.OnDataRequiresUpgrade -= Cloud_OnDataRequiresUpgradeInternal;
            m_CloudDocumentManager.OnSynchronisationComplete -= Cloud_OnSynchronisationCompleteInternal;
            m_CloudDocumentManager.OnSynchronisationError -= Cloud_OnSynchronisationErrorInternal;
            m_CloudDocumentManager.OnSynchronisationPaused -= Cloud_OnSynchronisationPaused;
            m_CloudDocumentManager = null;
        }

        CloudActionRequired = eCloudActionRequired.None;

        m_ResumeSynchronisationFunc = null;
    }

#endregion init and deinit

#region sync
    
    /// <summary>
    /// Saves the data from cloud by calling SetSetting on each key in the cloud
    /// </summary>
    /// <returns></returns>
    private bool SaveFromCloud()
    {
        // After done with cloud data, save to device
        if (m_CloudDocumentManager != null)
        {
            string[] lKeys = m_CloudDocumentManager.ListAllCloudKeys();
            if (lKeys != null && lKeys.Length > 0)
            {
                Log("Cloud data downloaded and saved locally");
                var lCloudKeyValidation = m_ValidateCloudKeys;
                m_ValidateCloudKeys = null; //don't check this stuff - we're sure the data is okay!
                for (int i = 0; i < lKeys.Length; i++)
                {
                    if (lKeys[i] == "AccountVersion")
                    {
                        //Ignore writing this value, this is a local only setting
                        continue;
                    }

                    object lValue;

                    if (m_CloudDocumentManager.TryGet(lKeys[i], out lValue))
                    {
                        SetSetting(lKeys[i], lValue);
                    }
                    else
                    {
                        LogError("This should never happen. Missing Key:" + lKeys[i]);
                    }
                }
                m_ValidateCloudKeys = lCloudKeyValidation;

                return true;
            }
        }

        return false;
    }


    public enum eCloudActionRequired
    {
        None,
        ProcessDownloadedDataPending,
        ProcessingDownloadedData,
        DownloadedDataReady,
        ConflictResolution,

        NotifyClientUpdateRequired,
        // The names the game's screens use for the same states.
        NONE = None, kSettingsDownloaded = ProcessDownloadedDataPending, kSettingsDownloadedRequireNotify = DownloadedDataReady,
        kSettingsUploadFailedNeedClientUpdate = ConflictResolution, kSettingsRequireClientUpdate = NotifyClientUpdateRequired,
    }

    public eCloudActionRequired CloudActionRequired
    {
        get
        {
            return m_CloudActionRequired;
        }
        private set
        {
            if (m_CloudActionRequired != value)
            {
                Log(string.Format("CloudActionRequired changing: {0} -> {1}", m_CloudActionRequired, value));
                m_CloudActionRequired = value;
            }
        }
    }

#region conflict resolution

    /// <summary>
    /// This function gets called from the cloud save documents when a conflict has been detected.  I depends on your implementation whether the local or remote state will be kept and will be returned
    /// into the completion function.  Your implementation may require serverside processing if, for example, you need to keep the maximum of a couple of server-generated numbers, 
    /// in which case it needs to be passed back to the server and then stored.  
    /// </summary>
    private void Cloud_OnConflictOccurredInternal(CloudDocument local, CloudDocument remote, Action<CloudDocument> acceptState)
    {
        AssertLog(CloudActionRequired == eCloudActionRequired.ProcessingDownloadedData, "Did not expect to be calling cloud syncs while CloudActionRequired!= ProcessingDownloadedData. CloudActionRequired: " + CloudActionRequired);
        Log("Cloud_OnConflictOccurredInternal on frame: " + Time.frameCount);

        Action<CloudDocument> lResolveFunc = document =>
        {
            Log("Cloud_OnConflictOccurredInternal Accepting state");
            AssertLog(CloudActionRequired == eCloudActionRequired.ConflictResolution, "Expected CloudActionRequired state to be ConflictResolution");
            CloudActionRequired = eCloudActionRequired.ProcessingDownloadedData;
            acceptState(document);
        };

        CloudActionRequired = eCloudActionRequired.ConflictResolution;

        Cloud_OnConflictOccurred(local, remote, lResolveFunc);
    }
    #endregion//conflict resolution

#region upgrades
    /// <summary>
    /// This function should manually update the document (to keep the logic out of the server so that we don't need to upgrade the app every time we make a tweak to clientside user logic) using the save version and the supplied content, and call storeUpgradedDocument when it knows
    /// it wants to store the result back to the server to start using it.
    /// </summary>
    private void Cloud_OnDataRequiresUpgradeInternal(int savedVersion, Dictionary<string, object> content, Action<Dictionary<string, object>> storeUpgradedDocument)
    {
        //This occurs after a Download cloud data during sync
        Log("Cloud_OnDataRequiresUpgradeInternal()");
        if (CloudDataStructureVersion >= savedVersion)
            Cloud_OnDataRequiresUpgrade(savedVersion, content, storeUpgradedDocument);
        else
        {
            Log("*Local* cloud data has newer version than client - has an older version of the app been installed over the top of a newer one?");
            CloudActionRequired = eCloudActionRequired.NotifyClientUpdateRequired;
            this.Cloud_OnClientUpgradeRequired();
        }
    }

    /// <summary>
    /// This is called after the user deals with the request for them to update to a newer client.  We don't want to be performing further server interactions so it's the responsibility of the
    /// game to deal with this.  It may terminate the process, start a webbrowser or whatever else it sees fit.  
    /// This function must be called after we've told the user they need to update to keep the control here, and so we may potentially do further syncs depending on the implementation
    /// </summary>
    protected void Cloud_OnRequireUpdateNotified()
    {
        AssertLog(CloudActionRequired == eCloudActionRequired.NotifyClientUpdateRequired, "Expected CloudActionRequired state to be NotifyUpdate ");
        Log("Cloud_OnRequireUpdateNotified()");
        CloudActionRequired = eCloudActionRequired.None;
    }

#endregion upgrades



/// <summary>
    /// This function gets called back when errors pertaining to cloudsaves arise (not including conflict resolution - that has a more specific notification callback function)
    /// </summary>
    protected void Cloud_OnSynchronisationErrorInternal(FuzzNetError error)
    {
        if(error is IncompatibleClientError)
        {
            Log("eCloudActionRequired.NotifyClientUpdateRequired()");
            CloudActionRequired = eCloudActionRequired.NotifyClientUpdateRequired;
            this.Cloud_OnClientUpgradeRequired();
        }
        else
        {
            LogError("Cloud synchronization error type:" + error.GetType().Name + " message: " + error.message);
            this.Cloud_OnSynchronisationError(error);
        }
    }

#region document changed
    private void Cloud_OnSynchronisationPaused(Action lResumeSynchronisation)
    {
        AssertLog(CloudActionRequired == eCloudActionRequired.None,"Expected CloudActionRequired to be None on Cloud_OnSynchronisationPaused call. Are there outstanding sync calls? There should only be one sync running at a time.");

        AssertLog(m_ResumeSynchronisationFunc == null,"Expected previous m_ResumeSynchronisationFunc to have been used and cleared");

        Log("Sync Paused");
        CloudActionRequired = eCloudActionRequired.ProcessDownloadedDataPending;
        m_ResumeSynchronisationFunc = lResumeSynchronisation;
    }

    /// <summary>
    /// This function gets called after the cloud function downloaded/dealt with conflicts/applied the changes locally (such that they're saved and ready for a SaveToPlayerPrefs call) but before the system decides to overwrite the local copy with these changes.
    /// After this function returns, you should do whatever it is you want to do with the new information (like continue execution so that they get saved).  You do not need to worry about the saving, this object itself will detect the change and either save it manually (if you called 
    /// yourself) or automatically next sync.
    /// </summary>
    public void ProcessDownloadedData()
    {
        AssertLog(CloudActionRequired == eCloudActionRequired.ProcessDownloadedDataPending,"ProcessDownloadedData() expected CloudActionRequired to be ProcessDownloadedDataPending");
        AssertLog(m_ResumeSynchronisationFunc != null, "Expected previous m_ResumeSynchronisationFunc to have been used and cleared");

        Log("ProcessDownloadedData on frame: " + Time.frameCount);
        if (m_ResumeSynchronisationFunc != null)
        {
            CloudActionRequired = eCloudActionRequired.ProcessingDownloadedData;
            m_ResumeSynchronisationFunc();
            m_ResumeSynchronisationFunc = null;
        }
    }
#endregion document changed


    private void Cloud_OnSynchronisationCompleteInternal(bool hasChanges)
    {
        Log("Sync completed on frame: " + Time.frameCount);

        if (hasChanges)
        {
            AssertLog(CloudActionRequired == eCloudActionRequired.ProcessingDownloadedData, "Expected CloudActionRequired to be None on Cloud_OnSynchronisationPaused call. Are there outstanding sync calls? There should only be one sync running at a time.");
            CloudActionRequired = eCloudActionRequired.DownloadedDataReady;
        }
        else
        {
            // no changes, go back to idle
            if (CloudActionRequired == eCloudActionRequired.ProcessingDownloadedData)
            {
                //We expected to be handling conflicting changes, but the local data was kept
                Log("Assuming there was a Conflict, and it has been resolved with local data so nothing more to do apply");
                CloudActionRequired = eCloudActionRequired.None;
                return;
            }
            else
            {
                AssertLog(CloudActionRequired == eCloudActionRequired.None || CloudActionRequired == eCloudActionRequired.DownloadedDataReady, "Was not expecting a sync complete call to come through when cloudActionRequired is set. Ignoring SyncComplete call. Current CloudActionRequired: " + CloudActionRequired);
            }
        }
    }
    public void ApplyDownloadedData()
    {
        AssertLog(CloudActionRequired == eCloudActionRequired.DownloadedDataReady || CloudActionRequired == eCloudActionRequired.None, "Expected state to be eCloudActionRequired.DownloadedDataReady or None but it was: " + CloudActionRequired);
        Log("ApplyDownloadedData()");
        SaveFromCloud();
        switch (CloudActionRequired)
        {
            case eCloudActionRequired.None:
            case eCloudActionRequired.DownloadedDataReady:
                CloudActionRequired = eCloudActionRequired.None;
                break;

            // Fall throughs on error states
            case eCloudActionRequired.NotifyClientUpdateRequired:
            case eCloudActionRequired.ProcessDownloadedDataPending:
            case eCloudActionRequired.ProcessingDownloadedData:
            case eCloudActionRequired.ConflictResolution:
                Debug.LogError("Expected " + CloudActionRequired + " to be handled before calling this. Multiple sync requests been sent? or received out of order?");
                break;

        }

        Cloud_OnDataDownloaded();
    }

    #endregion sync

    public void CloudPrefSanity(string lKey, Type lType, bool lExpectCloud)
    {
        if (m_ValidateCloudKeys != null)
        {
            //Validate
            bool lIsCloudKey = false;
            for (int i = 0; i < m_ValidateCloudKeys.Count; i++)
            {
                if (m_ValidateCloudKeys[i].m_Key == lKey)
                {
                    if (m_ValidateCloudKeys[i].m_DataType != lType)
                    {
                        LogError(string.Format("CloudPrefSanity Type Does not match. Key: {0} Expected Type: {1} Found type: {2}", lKey, m_ValidateCloudKeys[i].m_DataType.Name, lType.Name));
                        return;
                    }

                    lIsCloudKey = true;

                    break;
                }
            }
            if (lExpectCloud == true && lIsCloudKey == false)
            {
                LogError("CloudPrefSanity using cloud function for non-cloud key: " + lKey);
                return;
            }
            else if (lExpectCloud == false && lIsCloudKey == true)
            {
                LogError("CloudPrefSanity using non-cloud function for cloud key: " + lKey);
            }
        }
    }


    #endregion Cloud Functions
    
    //===================================================================
    //
    //                          Logging
    //
    //===================================================================

    #region Logging
    protected void AssertLog(bool lCondition, string lMsg)
    {
        if (!lCondition)
        {
            lMsg = "[User] " + lMsg;
            if (m_Logger != null)
            {
                m_Logger.LogFormat(LogType.Assert, this.gameObject, lMsg);
            }
            else
            {
                Debug.LogError("[User] Expected UserBase.Initialise() to have been called from SubClass's awake function.");
            }
        }
    }
    protected void Log(string lMsg)
    {
        lMsg = "[User] " + lMsg;
        if (m_Logger != null)
        {
            m_Logger.LogFormat(LogType.Log, this.gameObject, lMsg);
        }
        else
        {
            Debug.LogError("[User] Expected UserBase.Initialise() to have been called from SubClass's awake function.");
        }
    }
    
    protected void LogWarning(string lMsg)
    {
        lMsg = "[User] " + lMsg;
        if (m_Logger != null)
        {
            m_Logger.LogFormat(LogType.Warning, this.gameObject, lMsg);
        }
        else
        {
            Debug.LogError("[User] Expected UserBase.Initialise() to have been called from SubClass's awake function.");
        }
    }

    protected void LogError(string lMsg)
    {
        lMsg = "[User] " + lMsg;
        if (m_Logger != null)
        {
            m_Logger.LogFormat(LogType.Error, this.gameObject, lMsg);
        }
        else
        {
            Debug.LogError("[User] Expected UserBase.Initialise() to have been called from SubClass's awake function.");
        }
    }
    #endregion//Logging

}
