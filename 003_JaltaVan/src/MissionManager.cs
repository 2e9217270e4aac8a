/*
 * Keeps three mission groups whose top missions track the player's progress. Replacements are
 * drawn from a pool built from level-gated lists. Groups, score, level and a list of completed but
 * unscored missions are stored as user settings. LoadActiveMissionGroups must run first, because
 * the game-event methods return early while m_MissionGroups is null. Game code reports progress
 * through IncrementMissionScore, UsedPickup and the timed-mission calls, and CheckForComplete then
 * swaps each finished top mission for a fresh one, keeps a clone and saves. PostGameComplete later
 * turns those clones into score and bonuses, and crossing the curve threshold raises the level and
 * rebuilds the pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissionManager : SingletonMonoBehaviour<MissionManager>
{
    /// <summary>
    /// Number of groups loaded and saved; each group's JSON is stored under MISSION_GROUP_KEY
    /// followed by its index, so the keys end in 0, 1 and 2.
    /// </summary>
    private const int MISSION_GROUP_COUNT = 3;

    private const string MISSION_GROUP_KEY = "MissionGroup_";
    private const string LEVEL_KEY = "MissionLevel";
    private const string SCORE_KEY = "MissionManager_CurrentScore";
    private const string COMPLETE_COUNT_KEY = "MissionManager_CompleteCount";
    /// <summary>
    /// Holds a JSON array of strings, each of which is itself the JSON of one completed mission's
    /// parameters; "[]" stands for an empty list.
    /// </summary>
    private const string COMPLETE_LIST_KEY = "MissionManager_Outstanding";


    private const string SPEED_LEVEL_KEY = "MissionSpeedLevel";


    [SerializeField] 
    private AnimationCurve m_ScoreThresholdCurve;
    /// <summary>
    /// -1 means not yet read from settings; the CurrentScore and CurrentLevel getters fill these
    /// lazily, and OnCloudDataDownloaded sets them back to -1 to force a reread.
    /// </summary>
    int m_CurrentScore   = -1;
    int m_CurrentLevel   = -1;
     
    /// <summary>
    /// Indexed by the integer value of Mission.EMissionType in SkipCost; types beyond the end of
    /// the array cost 1.
    /// </summary>
    [SerializeField] int[] m_SkipTypeCost;

    /// <summary>
    /// Maps the mission level to the speed level the player may reach; see UpdateUserLevel.
    /// </summary>
    [SerializeField] AnimationCurve m_LevelThresholdCurve;

    #region Speed level data
    /// <summary>
    /// Ordered speed levels; the stored speed index is capped at the last entry.
    /// </summary>
    [SerializeField] SpeedLevel[]   m_LevelSettings;
    [System.Serializable]
    public class SpeedLevel
    {
        [UILocalisation]
        public string m_Name;
        public int    m_SpeedIncrease;
    }
    #endregion


    [SerializeField]
    private List<LevelPool> m_LevelPools = new List<LevelPool>();

    [System.Serializable]
    public class LevelPool
    {
        public int m_AddThreshold;
        public int m_RemoveThreshold;
        public List<Mission> m_LevelPools;
    }

    /// <summary>
    /// Missions that can currently be drawn; missions on the group stacks are kept out of it, and
    /// RepoolMission puts them back after a reset.
    /// </summary>
    List<Mission> m_MissionPool      = new List<Mission>();
    /// <summary>
    /// Null until LoadActiveMissionGroups runs; most methods check for null and do nothing before
    /// then.
    /// </summary>
    MissionGroup[] m_MissionGroups   = null;
    /// <summary>
    /// Clones of missions completed since the last ClearSessionList, mirrored to settings under
    /// COMPLETE_LIST_KEY so they survive a restart.
    /// </summary>
    List<Mission> m_CompletedThisRun = null;

    /// <summary>
    /// A drawn mission can become Rare only while the number of Rare missions across groups is at
    /// most this value; with 0, a rare is allowed only when none exists.
    /// </summary>
    [SerializeField] private int   m_MaxConcurrentRares = 0;
    /// <summary>
    /// Chance in percent, compared against Random.Range(0, 100).
    /// </summary>
    [SerializeField] private float m_RarePercent        = 10f;

    /// <summary>
    /// Setting this in the inspector makes the next Update force one save of all groups and then
    /// clear the flag.
    /// </summary>
    [SerializeField][Header("-- Debug --")] private bool m_TriggerSave = false; 
    [SerializeField][Multiline] private string m_SavedJson;

    /// <summary>
    /// One builder is reused for every serialisation and cleared before each use, so its ToString
    /// must be read before the next Clear.
    /// </summary>
    private JSONBuilder m_JsonBuilder = new JSONBuilder(8192);

    /// <summary>
    /// Raised with the completed mission and the mission that replaced it in the same group.
    /// </summary>
    public event System.Action<Mission, Mission> OnMissionComplete;

    /// <summary>
    /// Reads the stored score on first access and starts at 0 when nothing is stored.
    /// </summary>
    public int CurrentScore { get
    { 
        if (m_CurrentScore == -1)
        {
            if ( SingletonMonoBehaviour<User>.Instance.GetSetting(SCORE_KEY, out m_CurrentScore) == false )
            {
                m_CurrentScore = 0;
            }
        }
        return m_CurrentScore; 
    }}
    /// <summary>
    /// The level starts at 1 when nothing is stored.
    /// </summary>
    public int CurrentLevel { get 
    {
        if (m_CurrentLevel == -1)
        {
            if (SingletonMonoBehaviour<User>.Instance.GetSetting(LEVEL_KEY, out m_CurrentLevel) == false)
            {
                m_CurrentLevel = 1;
            }
        }
        return m_CurrentLevel;
    }}
    public int PointsForCurrentLevel { get { return (int)m_ScoreThresholdCurve.Evaluate(m_CurrentLevel); } }
    public int DifficultyLevels { get { return m_LevelPools.Count; } }

    /// <summary>
    /// Reads the stored speed level and caps it at the last index; for example, a stored 7 with
    /// five settings returns 4.
    /// </summary>
    public int SpeedLevelIndex
    { get {
        int _CurrentSpeedLevel = 0;
        SingletonMonoBehaviour<User>.Instance.GetSetting(SPEED_LEVEL_KEY, out _CurrentSpeedLevel);
        if ( _CurrentSpeedLevel >= m_LevelSettings.Length )
        {
            _CurrentSpeedLevel = m_LevelSettings.Length - 1;
        }
        return _CurrentSpeedLevel;
    } }
    public SpeedLevel SpeedLevelSettings { get { return m_LevelSettings[SpeedLevelIndex]; } }
    public int SpeedLevelIncrease { get
    { 
        SpeedLevel settings = SpeedLevelSettings;
        return settings != null ? settings.m_SpeedIncrease : 0;
    } }
    public string SpeedLevelName { get
    { 
        SpeedLevel settings = SpeedLevelSettings;
        return settings != null ? settings.m_Name : string.Empty;
    } }
    /// <summary>
    /// Name of the level below the current one, floored at index 0, so at the first level it
    /// returns that level's own name.
    /// </summary>
    public string SpeedLevelNamePrev { get
    {
        int _CurrentSpeedLevel = UnityEngine.Mathf.Max(SpeedLevelIndex - 1, 0);
        SpeedLevel settings = m_LevelSettings[_CurrentSpeedLevel];
        return settings != null ? settings.m_Name : string.Empty;
    } }

    /// <summary>
    /// Hooks game-state and cloud events, then repairs stored data.
    /// </summary>
    public void Start()
    {
        SingletonMonoBehaviour<GameController>.Instance.OnDidExitState += delegate(GameController.State pOldState, GameController.State pNewState)
        {
            if( pOldState == GameController.State.Endless )
            {
                // We want to save our missions if we're exiting endless to any other area
                // Because state is already changed at this point, we do not want to confirm in SaveActiveMissionGroups
                SaveActiveMissionGroups(true);
            }
        };

        SingletonMonoBehaviour<User>.Instance.OnCloudDataDownloaded += OnCloudDataDownloaded;
        SingletonMonoBehaviour<User>.Instance.OnResetCloudData += OnResetCloudData;

        FixBrokenData();
    }

    /// <summary>
    /// Rewrites a completed-list setting that exists but is empty as an empty JSON array, so later
    /// reads find valid JSON.
    /// </summary>
    private void FixBrokenData()
    {
        string _CompleteList;
        if( SingletonMonoBehaviour<User>.Instance.GetSetting(COMPLETE_LIST_KEY, out _CompleteList) == true )
        {
            // This might have been saved with no content at all.
            if( string.IsNullOrEmpty(_CompleteList) == true )
            {
                SingletonMonoBehaviour<User>.Instance.SetSettingCloud(COMPLETE_LIST_KEY, @"[]"); // This is not an empty string, it's the JSON object with no data
            }
        }
    }

    /// <summary>
    /// Entry point for reloading, also used after a cloud download.
    /// </summary>
    public void GetFromServer()
    {
        LoadActiveMissionGroups();
    }
    

    /// <summary>
    /// Removes and returns the first pooled mission whose name matches, or returns null when none
    /// does; used to keep missions already on group stacks out of a rebuilt pool.
    /// </summary>
    internal Mission GetMissionFromPool( string lMissionName )
    {
        for( int i = 0; i < m_MissionPool.Count; i++ )
        {
            if( m_MissionPool[i].m_Name.Equals( lMissionName ) )
            {
                Mission poolMission = m_MissionPool[i];
                m_MissionPool.RemoveAt( i );

                Debug.Log("Popped mission from pool: " + poolMission.m_Name);

                return poolMission;
            }
        }

        return null;
    }    

    /// <summary>
    /// Draws a random pooled mission and removes it from the pool, preferring one whose objective
    /// type differs from every group's first mission. For group 0 it further requires a Short or
    /// Medium mission when such a non-duplicate exists. Afterwards the drawn mission may be
    /// promoted to Rare.
    /// </summary>
    internal Mission PopRandomPooledMission( int lGroupIndex )
    {
        Mission poolMission = null;

        int randomIndex = 0;
        // With no mission of a new objective in the pool, any mission will do
        bool anyNew = m_MissionPool.Exists(m => CheckForDuplicate(m) != null);

        while (poolMission == null)
        {
            randomIndex = Random.Range(0, m_MissionPool.Count);
            poolMission = anyNew ? CheckForDuplicate(m_MissionPool[randomIndex]) : m_MissionPool[randomIndex];
        }

        // The Exists check makes sure a Short or Medium non-duplicate is present before the loop
        // retries random indices looking for one.
        if (lGroupIndex == 0 && m_MissionPool.Exists(m => CheckForDuplicate(m) != null && (m.m_MissionType == Mission.EMissionType.Short || m.m_MissionType == Mission.EMissionType.Medium)))
        {
            while (poolMission == null || (poolMission.m_MissionType != Mission.EMissionType.Short && poolMission.m_MissionType != Mission.EMissionType.Medium))
            {
                randomIndex = Random.Range(0, m_MissionPool.Count);
                poolMission = CheckForDuplicate(m_MissionPool[randomIndex]);
            }
        }
            
        // randomIndex still points at the chosen mission, because the pool has not changed since
        // the draw.
        m_MissionPool.RemoveAt( randomIndex );

        // Counts Rare missions across all groups so the cap in m_MaxConcurrentRares can be applied
        // before promoting this one.
        int currRares = 0;
        for( int i = 0; i < m_MissionGroups.Length; i++ )
        {
            if( m_MissionGroups[i] != null && m_MissionGroups[i].Missions != null )
            {
                for( int j = 0; j < m_MissionGroups[i].Missions.Length; j++ )
                {
                    if( m_MissionGroups[i].Missions[j] != null && m_MissionGroups[i].Missions[j].m_MissionType == Mission.EMissionType.Rare )
                    {
                        currRares++;
                    }
                }
            }
        }

        if( currRares <= m_MaxConcurrentRares && Random.Range( 0f, 100f ) <= m_RarePercent )
        {
            // Promotion changes the type on the drawn mission object itself.
            poolMission.m_MissionType = Mission.EMissionType.Rare;
        }

        return poolMission;
    }

    /// <summary>
    /// Returns the mission unchanged when no group's element 0 in m_missions shares its objective
    /// type; otherwise returns null. A null input also gives null.
    /// </summary>
    private Mission CheckForDuplicate(Mission lNewMission)
    {
        if (lNewMission == null)
        {
            return null;
        }
        //go through current missions
        for (int i = 0; i < m_MissionGroups.Length; i++)
        {
            //if a current mission is the same as the one passed in, return null
            if (m_MissionGroups[i] != null && m_MissionGroups[i].m_missions != null && m_MissionGroups[i].m_missions.Length > 0 &&
                m_MissionGroups[i].m_missions[0] != null && m_MissionGroups[i].m_missions[0].m_ObjectiveType == lNewMission.m_ObjectiveType)
            {
                return null;
            }
        }
        return lNewMission;
    }

    /// <summary>
    /// Resets progress and returns the mission to the pool so it can be drawn again.
    /// </summary>
    internal void RepoolMission( Mission lMission )
    {
        lMission.ResetMission();
        m_MissionPool.Add( lMission );
    }

    /// <summary>
    /// Each frame advances the timed state of every group's top mission and runs CheckForComplete
    /// when one is done. It relies on LoadActiveMissionGroups having filled every slot, because
    /// entries are not null-checked here.
    /// </summary>
    public void Update()
    {
        if( m_MissionGroups == null )
        {
            return;
        }

        for( int i = 0; i < m_MissionGroups.Length; i++ )
        {
            m_MissionGroups[i].TopMission.UpdateTimedMission();
            if( m_MissionGroups[i].TopMission.IsComplete() )
            {
                // CheckForComplete scans all groups, so one call handles every completion in this
                // frame.
                CheckForComplete();
            }
        }

        if( m_TriggerSave )
        {
            m_TriggerSave = false;
            SaveActiveMissionGroups(true);
        }
    }

    /// <summary>
    /// Builds the pool for the current level and loads each group from settings. Missing or
    /// unreadable groups are replaced with a new group holding one random mission, and the groups
    /// are saved if any were generated. Completed missions left in settings from an earlier session
    /// are then scored.
    /// </summary>
    public void LoadActiveMissionGroups()
    {
        for( int i = 0; i < m_LevelPools.Count; i++ )
        {
            // For example, with pools covering [1,5) and [3,10), level 4 adds both and level 5
            // adds only the second.
            if( CurrentLevel < m_LevelPools[i].m_RemoveThreshold && CurrentLevel >= m_LevelPools[i].m_AddThreshold )
            {
                m_MissionPool.AddRange( m_LevelPools[i].m_LevelPools );
            }
        }

        // Load existing data
        m_MissionGroups = new MissionGroup[MISSION_GROUP_COUNT];
        for( int i = 0; i < MISSION_GROUP_COUNT; i++ )
        {
            string missionGroupJson;
            if( SingletonMonoBehaviour<User>.Instance.GetSetting( MISSION_GROUP_KEY + i.ToString(), out missionGroupJson ) )
            {
                // If we successfully LOAD the group, check to see if the data was saved correctly... if it's just trash, it'll be null
                m_MissionGroups[i] = new MissionGroup();
                if( m_MissionGroups[i].FromJSON( missionGroupJson ) == false )
                {
                    // Mission data was just hard trash, delete it, create a new one, and save it
                    m_MissionGroups[i] = null;
                }
            }
            else
            {
                m_MissionGroups[i] = null;
            }
        }

        bool bNeedsSave = false;

        // Check to see if we loaded into nulls
        for( int i = 0; i < m_MissionGroups.Length; i++ )
        {
            if( m_MissionGroups[i] == null )
            {
                // Warn!
                Debug.LogWarning( "Failed to load existing data for mission group " + i + " Generating new mission group" );
                // The j loop pushes exactly one mission; passing the group index lets group 0
                // prefer a Short or Medium mission.
                m_MissionGroups[i] = new MissionGroup();
                for( int j = 0; j < 1; j++ )
                {
                    m_MissionGroups[i].PushMission( PopRandomPooledMission(i) );
                }

                bNeedsSave = true;
            }

            // If there are any slots we can't fill, guarantee we have length slots
            m_MissionGroups[i].PopulateNulls();
        }

        if( bNeedsSave == true )
        {
            // Saved without forcing, so this save is skipped while in Endless.
            SaveActiveMissionGroups();
        }

        // Now load any completed, but not processed missions
        m_CompletedThisRun = LoadOutstandingCompletedMissions();
        // Missions completed but not yet scored are scored now, and their stored list is cleared.
        if( m_CompletedThisRun != null && m_CompletedThisRun.Count > 0 )
        {
            QuietlyProcessCompletedMissions();
        }
    }
    /// <summary>
    /// Writes each group's JSON to its own cloud setting. Unless forced, it does nothing during
    /// Endless; the state hook in Start and the debug trigger force it.
    /// </summary>
    public void SaveActiveMissionGroups( bool pForceInEndless=false)
    {
        if( m_MissionGroups == null )
        {
            return;
        }

        if (pForceInEndless == false && SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Endless)
        {
            return;
        }

        m_JsonBuilder.Clear();

        for( int i = 0; i < m_MissionGroups.Length; i++ )
        {
            // Cleared for each group, so each setting holds only that group's JSON.
            m_JsonBuilder.Clear();
            m_MissionGroups[i].ToJSON( m_JsonBuilder );
            SingletonMonoBehaviour<User>.Instance.SetSettingCloud( MISSION_GROUP_KEY + i.ToString(), m_JsonBuilder.ToString() );
        } 
    }

    /// <summary>
    /// Stores m_CompletedThisRun as a JSON array of per-mission JSON strings; it is skipped during
    /// Endless unless forced.
    /// </summary>
    private void SaveOutstandingCompletedList(bool pForceInEndless=false )
    {
        if (pForceInEndless == false && SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Endless)
        {
            return;
        }

        m_JsonBuilder.Clear();
        var jsonList = new List<string>();

        for( int i = 0; i < m_CompletedThisRun.Count; i++ )
        {
            m_JsonBuilder.Clear();
            m_CompletedThisRun[i].ParametersToJSON( m_JsonBuilder );
            jsonList.Add( m_JsonBuilder.ToString() );
        }

        SingletonMonoBehaviour<User>.Instance.SetSettingCloud(COMPLETE_LIST_KEY, MiniJSON.Json.Serialize(jsonList));
    }
    /// <summary>
    /// The outer JSON is an array of strings, and each string is parsed again into a dictionary for
    /// Mission.RestoreFromJSON. Returns an empty list when nothing is stored.
    /// </summary>
    public List<Mission> LoadOutstandingCompletedMissions()
    {
        List<Mission> completedList = new List<Mission>();

        string listJson = null;
        if (SingletonMonoBehaviour<User>.Instance.GetSetting(COMPLETE_LIST_KEY, out listJson))
        {
            if (string.IsNullOrEmpty(listJson) == false)
            {
                List<object> missionJsonList = MiniJSON.Json.Deserialize(listJson) as List<object>;
                for (int i = 0; i < missionJsonList.Count; i++)
                {
                    Mission m = new Mission();
                    m.RestoreFromJSON(MiniJSON.Json.Deserialize(missionJsonList[i] as string) as Dictionary<string, object>);
                    completedList.Add(m);
                }
            }
        }

        return completedList;
    }

    //mission completion is polled rather than triggered by a registered callback
    public bool IncrementMissionScore( Mission.EObjectiveType type, int inc)
    {
        if( m_MissionGroups == null || SingletonMonoBehaviour<GameController>.Instance.tutorialComplete == false )
        {
            return false;
        }

        bool active = false;
        for (int i=0; i < m_MissionGroups.Length; i++)
        {
            if (m_MissionGroups[i].TopMission.m_ObjectiveType == type)
            {
                m_MissionGroups[i].TopMission.IncrementMissionScore(inc);
                active = true;
            }
        }

        return active ? CheckForComplete() : false;
    }

    /// <summary>
    /// Passes pickupType and inc to each top mission with the specific-pickup objective, then
    /// checks for completion as above.
    /// </summary>
    public bool UsedPickup(ePickups pickupType, int inc)
    {
        if( m_MissionGroups == null || SingletonMonoBehaviour<GameController>.Instance.tutorialComplete == false )
        {
            return false;
        }

        bool active = false;
        for (int i = 0; i < m_MissionGroups.Length; i++)
        {
            if (m_MissionGroups[i].TopMission.m_ObjectiveType == Mission.EObjectiveType.k_collectSpeficicPickup)
            {
                m_MissionGroups[i].TopMission.UsedPickup(pickupType, inc);
                active = true;
            }
        }

        return active ? CheckForComplete() : false;
    }

    /// <summary>
    /// Resets progress on no-coins-distance top missions; it returns false because nothing can
    /// complete here.
    /// </summary>
    public bool FailNoGoldRun()
    {
        if( m_MissionGroups == null || SingletonMonoBehaviour<GameController>.Instance.tutorialComplete == false )
        {
            return false;
        }

        for (int i = 0; i < m_MissionGroups.Length; i++)
        {
            if (m_MissionGroups[i].TopMission.m_ObjectiveType == Mission.EObjectiveType.k_noCoinsDistance)
            {
                m_MissionGroups[i].TopMission.ResetProgress();
            }
        }
        return false;
    }

    /// <summary>
    /// The timed-mission controls forward to every top mission with the matching objective type,
    /// under the same load and tutorial guards.
    /// </summary>
    internal void StartTimedMission(Mission.EObjectiveType type)
    {
        if( m_MissionGroups == null || SingletonMonoBehaviour<GameController>.Instance.tutorialComplete == false )
        {
            return;
        }

        for (int i = 0; i < m_MissionGroups.Length; i++)
        {
            if (m_MissionGroups[i].TopMission.m_ObjectiveType == type)
            {
                m_MissionGroups[i].TopMission.StartTimedMission();
            }
        }
    }
    internal void StopTimedMission(Mission.EObjectiveType type)
    {
        if( m_MissionGroups == null || SingletonMonoBehaviour<GameController>.Instance.tutorialComplete == false )
        {
            return;
        }

        for (int i = 0; i < m_MissionGroups.Length; i++)
        {
            if (m_MissionGroups[i].TopMission.m_ObjectiveType == type)
            {
                m_MissionGroups[i].TopMission.StopTimedMission();
            }
        }
    }

    internal void ResetTimedMission(Mission.EObjectiveType type)
    {
        if( m_MissionGroups == null || SingletonMonoBehaviour<GameController>.Instance.tutorialComplete == false )
        {
            return;
        }

        for (int i = 0; i < m_MissionGroups.Length; i++)
        {
            if (m_MissionGroups[i].TopMission.m_ObjectiveType == type)
            {
                m_MissionGroups[i].TopMission.ResetTimedMission();
            }
        }
    }

    /// <summary>
    /// Asks every group's top mission to push its progress toast.
    /// </summary>
    public  void ToastCurrentProgress()
    {
        if( m_MissionGroups != null )
        {
            for (int i = 0; i < m_MissionGroups.Length; i++)
            {
                m_MissionGroups[i].TopMission.PushToast();
            }
        }
    }
 

    //returns false if nothing was completed
    private bool CheckForComplete()
    {
        bool b = false;
        if (m_MissionGroups != null)
        {
            for (int i = 0; i < m_MissionGroups.Length; i++)
            {
                if (m_MissionGroups[i].TopMission.IsComplete())
                {
                    b = true;

                    var Completed = m_MissionGroups[i].TopMission;
                    Completed.ForceComplete();

                    // Generate new mission
                    var NewMission = PopRandomPooledMission(i);

                    m_MissionGroups[i].PushMission(NewMission);

                    if (OnMissionComplete != null)
                    {
                        OnMissionComplete(Completed, NewMission);
                    }

                    if (m_CompletedThisRun == null)
                    {
                        m_CompletedThisRun = new List<Mission>();
                    }
                    // A clone is kept because the original is reset by RepoolMission a few steps
                    // later.
                    m_CompletedThisRun.Add(Completed.Clone());

                    m_MissionGroups[i].TopMission.PushToast();

                    // Both saves are unforced, so during Endless neither writes anything here.
                    SaveOutstandingCompletedList();
                    SaveActiveMissionGroups();

                    RepoolMission( Completed );

                    if( SingletonMonoBehaviour< GameController>.Instance.state == GameController.State.Endless
                     || SingletonMonoBehaviour< GameController>.Instance.state == GameController.State.Boss )
                    {
                        // If this replaces with a timed mission, start the timer
                        StartTimedMission(Mission.EObjectiveType.k_runInSameLane);
                    }

                    // Record complete!
                    SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud(COMPLETE_COUNT_KEY, 1);
                    
                    MetricsManager.LogEventWithParameters("Mission_Complete", new Dictionary<string, string>() { { "MissionType", Completed.m_MissionType.ToString() } }, false);
                    MetricsManager.LogGoogleEvent("NewMissionComplete", "MissionID", Completed.m_Name, 1);
                }
            }
        }
        return b;
    }
    
    /// <summary>
    /// Forwards the session reset to each group.
    /// </summary>
    public void ResetSessionProgress()
    {
        if( m_MissionGroups != null )
        {
            for (int i = 0; i < m_MissionGroups.Length; i++)
            {
                m_MissionGroups[i].ResetSessionProgress();
            }
        }
    }
    
    /// <summary>
    /// Scores a completed mission and pays any Rare bonus.
    /// </summary>
    public void PostGameComplete(Mission lMission)
    {
        IncreaseMissionScore(lMission.GetPoints());
        AwardBonus(lMission);
    }

    /// <summary>
    /// Only Rare missions pay a bonus; Coins and Gems add m_BonusCount to the matching currency
    /// setting, and other bonus kinds pay nothing.
    /// </summary>
    public void AwardBonus( Mission lMission )
    {
        if (lMission.m_MissionType == Mission.EMissionType.Rare)
        {
            switch (lMission.m_Bonus)
            {
                case Mission.EMissionBonus.Coins:
                    SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("Currency_Coins", lMission.m_BonusCount);
                    break;
                case Mission.EMissionBonus.Gems:
                    SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("Currency_Gems", lMission.m_BonusCount);
                    break;
            }
        }
    }

    /// <summary>
    /// Adds points and levels up at most once per call. When the score reaches the threshold, the
    /// level rises (capped by HugoController's m_maxScoreMultiplier), the threshold is subtracted,
    /// and the pool is rebuilt for the new level. For example, a score of 90 plus 30 against a
    /// threshold of 100 raises the level by one and leaves a score of 20.
    /// </summary>
    public void IncreaseMissionScore(int lValue)
    {
        m_CurrentScore = CurrentScore + lValue;

        int pointsForLevel = PointsForCurrentLevel;
        if (m_CurrentScore >= pointsForLevel)
        {
            Debug.Log("Level up triggered!");
            m_CurrentLevel = Mathf.Min(m_CurrentLevel + 1, SingletonMonoBehaviour<HugoController>.Instance.m_maxScoreMultiplier);
            m_CurrentScore -= pointsForLevel;

            SingletonMonoBehaviour<User>.Instance.SetSettingCloud(LEVEL_KEY, m_CurrentLevel);

            //refresh the pool a tad
            m_MissionPool.Clear();
            
            for( int i = 0; i < m_LevelPools.Count; i++ )
            {
                if( CurrentLevel < m_LevelPools[i].m_RemoveThreshold && CurrentLevel >= m_LevelPools[i].m_AddThreshold )
                {
                    m_MissionPool.AddRange( m_LevelPools[i].m_LevelPools );
                }
            }

            for( int i = 0; i < m_MissionGroups.Length; i++ )
            {
                if( m_MissionGroups[i] != null )
                {
                    for( int j = 0; j < 1; j++ )
                    {
                        // Pulls each group's mission at index 0 out of the rebuilt pool so it
                        // cannot be drawn again.
                        GetMissionFromPool( m_MissionGroups[i].m_missions[j].m_Name );
                    }
                }
            }
        }

        // The score is saved on every call; the level is saved only on level-up.
        SingletonMonoBehaviour<User>.Instance.SetSettingCloud(SCORE_KEY, m_CurrentScore);
    }

    /// <summary>
    /// Scores every stored completed mission, then clears the list and its setting.
    /// </summary>
    public void QuietlyProcessCompletedMissions()
    {
        if( m_CompletedThisRun != null )
        {
            for( int i = 0; i < m_CompletedThisRun.Count; i++ )
            {
                PostGameComplete( m_CompletedThisRun[i] );
            }
            ClearSessionList();
        }
    }

    /// <summary>
    /// Empties the list and writes "[]" to settings; if the list was null it is only created, and
    /// the setting is left unchanged.
    /// </summary>
    public void ClearSessionList()
    {
        if( m_CompletedThisRun != null )
        {
            m_CompletedThisRun.Clear();
            SingletonMonoBehaviour<User>.Instance.SetSettingCloud( COMPLETE_LIST_KEY, "[]" );
        }
        else
        {
            m_CompletedThisRun = new List<Mission>();
        }
    }

    /// <summary>
    /// Returns the live list rather than a copy, so a later ClearSessionList empties what callers
    /// hold.
    /// </summary>
    public List<Mission> GetCompletedLastRun()
    {
        if( m_CompletedThisRun == null )
        {
            return new List<Mission>();
        }

        return m_CompletedThisRun;
    }

    internal MissionGroup[] GetActiveMissions()
    {
        return m_MissionGroups;
    }

    /// <summary>
    /// Finds the group holding lMission by name and charges its skip cost in gems. On success it
    /// replaces the mission with a random pooled one, repools the skipped mission and saves. A
    /// negative remaining balance shows the gems popup with pRetryCallback and returns null. Null
    /// is also returned for a null mission or one found in no group.
    /// </summary>
    public Mission SkipMission( Mission lMission, System.Action pRetryCallback )
    {
        if( lMission == null )
        {
            return null;
        }

        for( int i = 0; i < m_MissionGroups.Length; i++ )
        {
            if( m_MissionGroups[i].GetMission( lMission.m_Name ) != null )
            {
                int remainingGems = SingletonMonoBehaviour<User>.Instance.DecrementSettingCloud( "Currency_Gems", lMission.GetSkipCost );

                if( remainingGems >= 0 )
                {
                    var newMission = PopRandomPooledMission( i );

                    m_MissionGroups[i].PushMission( newMission );
                    RepoolMission( lMission );
                    SaveActiveMissionGroups();

                    SingletonMonoBehaviour<UI>.Instance.RefreshCurrency("Shop", "Sprite ShopBG");

                    MetricsManager.LogEventWithParameters("Purchase", new Dictionary<string, string>() { { "MissionSkip", lMission.GetMissionText() } }, false);
                    return newMission;
                }

                UISingletonScreen<NeedMorePopup>.Instance.DisplayPanel( NeedMorePopup.ECurrencyType.Gems, lMission.GetSkipCost, pRetryCallback);
                return null; 
            }
        }

        Debug.LogError( "Something went very wrong, you're attempting to skip a mission that cannot be found in the active mission groups." );

        return null;
    }

    /// <summary>
    /// Total completions ever, kept as a counter that CheckForComplete increments.
    /// </summary>
    public int GetTotalCompleteMissions()
    {
        int completeCount = 0;
        SingletonMonoBehaviour<User>.Instance.GetSetting( MissionManager.COMPLETE_COUNT_KEY, out completeCount );
        return completeCount;
    }

    public void ForceCompleteActiveMissions()
    {
    }

    /// <summary>
    /// For example, with costs {1, 2, 5}, type value 2 costs 5 and type value 3 falls back to 1.
    /// </summary>
    public int SkipCost(Mission.EMissionType lType)
    {
        if( (int)lType < m_SkipTypeCost.Length )
        {
            return m_SkipTypeCost[(int)lType];
        }
        return 1;
    }
    
    /// <summary>
    /// Forgets the cached level and score so they are reread from the downloaded data, then reloads
    /// the groups and repairs the completed list.
    /// </summary>
    public void OnCloudDataDownloaded()
    {
        m_CurrentLevel = -1;
        m_CurrentScore = -1;

        GetFromServer();

        FixBrokenData();
    }

    public void OnResetCloudData()
    {

    }

    /// <summary>
    /// Raises the stored speed level by one when the curve value for the mission level exceeds the
    /// current speed index. For example, a curve value of 3 with index 1 moves the index to 2 and
    /// returns true, so one call moves at most one step.
    /// </summary>
    public bool UpdateUserLevel()
    {
        int targetLevel = (int)m_LevelThresholdCurve.Evaluate(m_CurrentLevel);
        if( targetLevel > SpeedLevelIndex )
        {
            // Allow leveling up through the speeds!
            SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud(SPEED_LEVEL_KEY, 1);
            return true;
        }

        return false;
    }
}
