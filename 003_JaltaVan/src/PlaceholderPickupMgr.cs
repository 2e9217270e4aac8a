using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;

/*****************************
 * Placeholder Pickup System
 * ==========================
 * This file contains PlaceholderPickupMgr responsible for placing pickups into the level to deliver appearances.
*****************************/
[System.Serializable]
public class Pickup
{
    [Header("~ Meta ~")]
    public string m_Name;
    public ePickups m_Type;
    [EnumFlags(typeof(eFlags))]
    public eFlags m_Flags;
    [Header("~ Gameplay ~")]
    public int m_Value;
    public bool m_Collect;
    public float m_Duration;
    public float m_UpgradeDuration;
    public float m_CoolDown;
    public bool m_AddTime;
    public PlaceholderPickupMgr.PickupData m_PlaceholderPickupData;
    [Header("~ Effects ~")]
    public bool m_PitchChange;
    public AudioPoolRandomClip m_AudioOnPickedUp;
    public AudioPoolClip m_AudioLoop;
    public GameObject m_EffectOnPickedUp;
    public GameObject m_EffectLooping;

    [System.Flags]
    public enum eFlags
    {
        PlaceholderPickup = (1 << 0),
        SkateboardPowerup = (1 << 1),
    }

    public bool HasFlags( eFlags lFlags )
    {
        return ( m_Flags & lFlags ) == lFlags;
    }
}

// Main Class for the Placeholder pickup system.
public class PlaceholderPickupMgr : SingletonMonoBehaviour<PlaceholderPickupMgr>
{
    public const int kDontUseFallbackPickup = -2;
    public const int kUseFallbackPickup = -1;
    public const string kPrefKey = "PickupData";
    public const int kDayCheckFrequencySeconds = 3 * 60;
   
    // Data
    PlaceholderPickupMgr.Data data;
    Dictionary<string, PlaceholderPickupMgr.Pickup> pickupModelDict;
    Dictionary<string, int> appearanceCounters = null;

    // local game pickup delegates - set up so other object can decide if a pickup shouldn't appear - for example the letter thing
    private List<IPickupSelectionDelegate> pickupDelegates = new List<IPickupSelectionDelegate>();
    
    // Meta
    Transform _transform;
    
    // Inspector
    [SerializeField, Tooltip("Enables logging of pickup information when placeholders have been selected. It will pause the editor. Does nto work on device builds.")]
    bool _debug;

    [Header("~ Internal ~")]
    // Data Details:
    [SerializeField]
    int pickupDay;              // The game remembers how many pickups were smashed on a certain day and only allows for that much
    [SerializeField]
    float globalPickupInterval; // Means overall variety, no matter what pickup is selected, we must achieve a certain distance between pickups
                      
    // List
    [SerializeField]
    List<PlaceholderPickupMgr.Pickup> pickupList;

    public bool debug { get { return false; } }

    int GetDayNow() { return (int)(System.DateTime.Now - new System.DateTime( 0 )).TotalDays; }

	/**
	 * Awake.
	 */
	public override void Awake()
	{
		base.Awake();
		this._transform = this.transform;
		this.pickupModelDict = new Dictionary<string, Pickup>();
        this.pickupList = new List<Pickup>();
	}

    // Add a delegate that gets sent a query about if a pickup is allowed to be placed during the placement stage
    public void AddPickupDelegate( IPickupSelectionDelegate lDelegate ){ pickupDelegates.Add( lDelegate ); }

    // remove one of those delegates
    public void RemovePickupDelegate( IPickupSelectionDelegate lDelegate ){ pickupDelegates.Remove( lDelegate ); }

    public void Initialise( PlaceholderPickupMgr.Data pData, IList<PickupData> pPickupData )
    {
        this.data = pData;

        GameController.Instance.OnDidExitState += delegate( GameController.State pOldState, GameController.State pNewState )
        {
			if( pOldState == GameController.State.Endless )
				Save();
        };
        
        GameController.Instance.OnRunWillReset += delegate
        {
            ResetRun();
            CheckForNewDay();
        };

        for( int i = 0; i < pPickupData.Count; i++ )
            AddPickupData( pPickupData[i] );
		
        Load(); 
    }

    /**
	*  Reset stuff for new run
    **/
    public void ResetRun()
    {
        globalPickupInterval = 0;

        for( int i = 0; i < pickupList.Count; i++ )
            pickupList[i].ResetRun();
    }

    void Update()
    {
        if ( GameController.Instance.state == GameController.State.Endless )
        {
            // Update global interval (pickups which are unaffected by interval aren't affected)
            globalPickupInterval += GameController.Instance.endlessTrackController.HugoDifficultyDistanceDelta;

            // Update interval for each
            for( int i = 0; i < pickupList.Count; i++ )
                if( pickupList[i].IsPaused == false )
                    pickupList[i].intervalDistance += GameController.Instance.endlessTrackController.HugoDifficultyDistanceDelta;
        }
    }
    
	#region Pick Up Stuff
    void AddPickupData( PickupData pData )
    {
        // never allow multiple pickup at once for now.
        if ( pData.type == ePickups.ScoreMultiplier )
            pData.enabled = false;

        if ( pData.intervalDailyPickupCount > 0 && pData.intervalCurve == null )
        {
            Debug.LogError( string.Format( "Placeholder Pickup Mgr Skipping pickup {0} as it has no intervalCurve BUT it does have a Modelpath - is this a mistake?", pData.type ) );
            return;
        }

        Pickup pickup = new Pickup();
        pickup.SetData( pData );
        pickupList.Add( pickup );
        pickupModelDict.Add( pickup.data.modelPath, pickup );

        PickupManager.Instance.AddPickupEventDelegate( pickup.data.type , delegate( ePickups pPickup, bool pEnabled )
        {
            pickup.OnStateChange( pEnabled, GameController.Instance.endlessTrackController.HugoDifficultyDistance );
        } );
    }

    void Save()
    {
        CheckForNewDay();

        // pickup stuff
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add( "pickupDay", GetDayNow().ToString() );
        User.Instance.SetSetting( kPrefKey, Json.Serialize( dict ) );

        for( int i = 0; i < pickupList.Count; i++ )
            pickupList[i].Save();
    }

    void Load()
    {
        string pickupStr = null;
        if( User.Instance.GetSetting( kPrefKey, out pickupStr ) )
        {
            var dict = (Dictionary<string, object>)Json.Deserialize( pickupStr );
            pickupDay = int.Parse( dict["pickupDay"].ToString() );
        }
        else
        {
            pickupDay = GetDayNow();
        }

        for( int i = 0; i < pickupList.Count; i++ )
            pickupList[i].Load();

        CheckForNewDay();
    }

    // Check if the day changed
    bool CheckForNewDay()
    {
        if( pickupDay == GetDayNow() )
            return false;
        
        for( int i = 0; i < pickupList.Count; i++ )
            pickupList[i].pickupsToday = 0;
  
        pickupDay = GetDayNow();
        return true;
    }

    public void OverrideMaxPickups( ePickups pType, int pNum )
    {
        for( int i = 0; i < pickupList.Count; i++ )
        {
            if ( pickupList[i].data.type == pType )
            {
                pickupList[i].data.maxPickupsPerRun = pNum;
                return;
            }
        }
    }

    public void AddDisabledDistanceRangeForPickup( ePickups pType, float pStartDistance, float pLength )
    {
        for( int i = 0; i < pickupList.Count; i++ )
        {
            if ( pickupList[i].data.type == pType )
            {
                pickupList[i].AddDisabledDistanceRange( pStartDistance, pLength );
                return;
            }
        }
    }
    #endregion
	
	#region Actual Spawning
    void SelectPickup( float pPickupDifficultyDistance, List<string> pValidPickupModels, bool pIgnoreGlobalPickupInterval, out int pChosenPickupIdx )
    {
        float actualDist = pPickupDifficultyDistance - GameController.Instance.endlessTrackController.HugoDifficultyDistance;

        // Debug
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        if ( debug )
            sb.AppendLine( "[Pickups] Pickup requested at " + pPickupDifficultyDistance + " " + actualDist + " ahead of hugo (Distance since last placeholder:" + globalPickupInterval + "). Considered Pickups:" );

        // Execute
        float[] pickupProbabilities = new float[ pValidPickupModels.Count ];
        float totalProbability = 0;
        for( int i = 0; i < pValidPickupModels.Count; i++ )
        {
            if ( string.IsNullOrEmpty( pValidPickupModels[i] ) ) continue; // Not actually "using" this placeholder pickup

            PlaceholderPickupMgr.Pickup pickup = pickupModelDict[ pValidPickupModels[i] ];

            // Filter out pickups
            if( pickup.data.enabled == false ) 
                continue;

            if( pickup.IsPaused )
                continue;

            if ( pickup.hasAppearancesRemaining == false )
                continue;

            if( pickup.data.unaffectedByGlobalInterval == false )
                if( pIgnoreGlobalPickupInterval == false && this.globalPickupInterval < this.data.globalMinimumPickupInterval ) continue;

            if ( pPickupDifficultyDistance < pickup.data.minDistance )
                continue;
            
            if( pickup.data.maxPickupsPerRun > 0 )
                if( pickup.pickupsThisRun >= pickup.data.maxPickupsPerRun )
                    continue;

            if( pickup.data.maxPickupsPerDay > 0 )
                if( pickup.pickupsToday >= pickup.data.maxPickupsPerDay )
                    continue;
			
            if ( SingletonMonoBehaviour<LetterPickupManager>.Instance.WordActive && UISingletonScreen<PurchaseTutorial>.Instance.IsTutorialComplete() )
            {
                if ( pickup.data.type == ePickups.MysteryBox || pickup.data.type == ePickups.GiftDice )
                    continue;
            }
            else
            {
                if ( pickup.data.type == ePickups.LetterPickup ) // we cant spawn letter pickups at all if a word isn't queued or the purchase tutorial otherwise not finished
                    continue;
            }
            
			// Respect any temporary distance range disables:
            if( pickup.IsDisabledAtDistance( pPickupDifficultyDistance, GameController.Instance.endlessTrackController.HugoDifficultyDistance ) )
                continue;
            
            // look for any delegates that might want to disallow placement - eg. something else is already handling whatever is in the delegate
            bool skipPickup = false;
            for( int delegateIndex = 0; delegateIndex < pickupDelegates.Count; delegateIndex++ )
            {
                if ( pickupDelegates[delegateIndex].BlockPickupPlacement( pickup.data.type ))
                {
                    skipPickup = true;
                    break;
                }
            }
            if ( skipPickup )
                continue;
            
            // Ok! its valid!
            float frequency = pickup.data.EvaluateFrequency( pickup.pickupsToday );
            if( pickup.intervalDistance + actualDist >= frequency )
            {
                pickupProbabilities[i] = 1f;
                totalProbability += pickupProbabilities[i];
            }

            if ( debug )
                sb.AppendLine( " Pickup: " + pickup.data.identifier + " Target Frequency: " + frequency + "m Actual Frequency (if selected): " + (pickup.intervalDistance + actualDist) + "m  Pickups Today:" + pickup.pickupsToday );
        }

        float s = UnityEngine.Random.Range( 0f, totalProbability );
        totalProbability = 0;

        pChosenPickupIdx = SingletonMonoBehaviour<LetterPickupManager>.Instance.WordActive ? kDontUseFallbackPickup : kUseFallbackPickup; // If theres an active word to spawn, dont use a fallback pickup (regular hoopy or such)

        for( int i = 0; i < pValidPickupModels.Count; i++ )
        {
            if ( pickupProbabilities[i] > 0 )
            {
                totalProbability += pickupProbabilities[i];
                if( totalProbability >= s )
                {
                    pChosenPickupIdx = i;
                    break;
                }
            }
        }

        if ( debug )
        {
            if ( pChosenPickupIdx >= 0 )
                sb.AppendLine( "Selected:" + pValidPickupModels[pChosenPickupIdx] );
            else
                sb.AppendLine( "None Valid" );

            Debug.Log( sb.ToString() );
            Debug.Break();
        }
    }
    
    /**
     * Selects and places a pickup for the given pDifficultyDistance and returns the index of the placeholder model that was chosen.
     * The parameter validPickupModels will contain a list of all the valid placeholder pickup models that could have been chosen without selecting,
     * this can allow you to check if the output model is not contained within the valid ones if you would like to place a 'normal' pickup instead.
     */
    public int SelectAndPlaceInTrack( float pDifficultyDistance, List<string> validPickupModels, bool ignoreGlobalPickupInterval = false )
    {
        int idx = -1;
        SelectPickup( pDifficultyDistance, validPickupModels, ignoreGlobalPickupInterval, out idx );
        
        if ( idx >= 0 ) // if it was 0 or above, a valid pickup was selected, otherwise it'll be -1, or -2.
        {
            PlaceholderPickupMgr.Pickup pickup = pickupModelDict[ validPickupModels[idx] ];
            pickup.OnPlace( pDifficultyDistance, GameController.Instance.endlessTrackController.HugoDifficultyDistance );

            if( pickup.data.unaffectedByGlobalInterval == false )
                if( ignoreGlobalPickupInterval == false )
                    globalPickupInterval = -(pDifficultyDistance - GameController.Instance.endlessTrackController.HugoDifficultyDistance);
        }
        
        return idx;
    }

    #endregion
    
    #region Data Definition
    [System.Serializable]
    public class PickupData
    {
        // Meta:
        public string identifier;
        public bool enabled;
        public ePickups type;
        [ResourceMan.ResManAsset("Prefabs/Models/Pickups/", ".prefab")]
        public string modelPath;                     // Path to prefab which goes in the ResourceCloud

        // Conditions:
        [Tooltip("Minimum distance from the start")]
        public int minDistance;
 
        // Interval based on Daily Pickup Count
        [Header("Interval based on daily pickup count")]
        public bool isIntervalPausedWhenPickupActive;
        public bool unaffectedByGlobalInterval;
        public int maxInterval;                      // Absolute maximum distance between pickups, this literally represents the 0'th pickup of the lifetime of a fresh game install.
        public int intervalDailyPickupCount;         // Daily count key includes the division grade reached * distance done.
        public int appearancesPerRunMin = -1;           // A range for the number of appearances(Spawn of a pickup prefab) we'll allow this pickup before disabling for a run. -1 means run based limitation doesn't apply.
        public int appearancesPerRunMax = -1;           // A range for the number of appearances(Spawn of a pickup prefab) we'll allow this pickup before disabling for a run. -1 means run based limitation doesn't apply.
        public int maxPickupsPerRun = -1;
        public int maxPickupsPerDay = -1;
        [Tooltip( "X axis = normalised intervalDailyPickupCount \nY axis = normalised maxInterval" )]
        public AnimationCurve intervalCurve = new AnimationCurve(new Keyframe(0,1),new Keyframe(1,1));


        public float EvaluateFrequency( int pPickupsToday )
        {
            if ( intervalDailyPickupCount <= 0 ) return maxInterval;
            return (maxInterval * intervalCurve.Evaluate( (float)pPickupsToday / intervalDailyPickupCount ));
        }
    }

    [System.Serializable]
    public class Data
    {
        public float globalMinimumPickupInterval;
    }
	#endregion
    
    struct DistanceRange
    {
        public float start;
        public float length;

        public float end { get { return this.start + this.length; } }

        public bool IsInRange( float pDistance )
        {
            return start <= pDistance && pDistance < start + length;
        }
    }
    
    [System.Serializable]
    class Pickup
    {
        [SerializeField]
        string editorName;
        public PlaceholderPickupMgr.PickupData data;
        public float intervalDistance;
        public int pickupsThisRun;
        public int pickupsToday;
        public float pausedDistance;
        public int   appearancesRemaining;

        List<DistanceRange> disabledDistances = new List<DistanceRange>();

        /* Accessors */
        public bool hasAppearancesRemaining { get{ return ( appearancesRemaining == -1 ) || appearancesRemaining > 0; }}
        public bool IsPaused { get{ return pausedDistance > 0;} }

        /* Key thats used to identify this pickup when saving and loading */
        string prefKey { get{return "PickupData:"+ data.identifier; } }

        public void SetData( PlaceholderPickupMgr.PickupData pData )
        {
            data = pData;
            editorName = data.identifier;
        }

        public void ResetRun()
        {
            if( data.appearancesPerRunMin != -1 )
                appearancesRemaining = UnityEngine.Random.Range(data.appearancesPerRunMin,data.appearancesPerRunMax);
            else
                appearancesRemaining = -1;
            
            pickupsThisRun = 0;
			
            ClearDisabledDistances();
        }
        
        public void OnPlace( float pPlacedDistance, float pPlayerDistance )
        {
            intervalDistance = -(pPlacedDistance - pPlayerDistance);
            if( appearancesRemaining > 0 )
                appearancesRemaining--;
        }

        /* State Changes */
        public void OnStateChange( bool pEnabled, float pPlayerDistance )
        {
            if( pEnabled )
            {
                this.pickupsToday++;
                this.pickupsThisRun++;
            }

            if( data.isIntervalPausedWhenPickupActive )
                SetPaused( pEnabled, pPlayerDistance );
        }

        public void SetPaused( bool pPause, float pPlayerDistance )
        {
            if ( this.IsPaused != pPause )
            {
                if (pPause)
                {
                    pausedDistance = pPlayerDistance;
                }
                else
                {
                    this.pausedDistance = 0;
                }
            }
        }
        
        // Save
        public void Save()
        {
            Dictionary<string, int> dict = new Dictionary<string, int>(8);
            dict.Add( "interval", (int)this.intervalDistance );
            dict.Add( "pickupsToday", this.pickupsToday );
            User.Instance.SetSetting( prefKey, Json.Serialize( dict ) );
        }

        // Load
        public void Load()
        {
            string pickupStr = null;
            if( User.Instance.GetSetting( prefKey, out pickupStr ) && !string.IsNullOrEmpty(pickupStr) )
            {
                var dict = (Dictionary<string, object>)Json.Deserialize( pickupStr );
                this.intervalDistance = int.Parse( dict["interval"].ToString() );
                if( dict.ContainsKey("pickupsToday") )
                    this.pickupsToday = int.Parse( dict["pickupsToday"].ToString() );
                else
                    this.pickupsToday = 0;

            }
            else
            {
                this.intervalDistance = this.data.maxInterval / 2;
            }
        }

        public bool IsDisabledAtDistance( float pPickupDistance, float pPlayerDistance )
        {
            int i = disabledDistances.Count;
            while( --i >= 0 )
            {
                if ( disabledDistances[i].end < pPlayerDistance )
                {
                    disabledDistances.RemoveAt(i);
                    continue;
                }
                
                if ( disabledDistances[i].IsInRange( pPickupDistance ) )
                    return true;
            }
            return false;
        }

        public void AddDisabledDistanceRange( float pStartDistance, float pLength )
        {
            DistanceRange range = new DistanceRange();
            range.start = pStartDistance;
            range.length = pLength;
            disabledDistances.Add( range );
        }
        
        void ClearDisabledDistances(){ disabledDistances.Clear(); }
    }
}
