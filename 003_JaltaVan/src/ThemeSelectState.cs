/*
 * Lets the player choose the next theme between two tunnels, or enter a boss, working as a state
 * on the track controller's stack. A static queue of every theme and sub-theme supplies the two
 * choices made in PushState; it is shuffled and shared by all instances. Initialise builds tunnel
 * data for each sub-theme, each with a pooled entrance model. Once pushed, the state queues one
 * entry track when the track queue runs dry, then waits for trigger events. Entering a tunnel
 * bends the world curve, reports the choice, pops this state and pushes ThemeLoadState; a boss
 * selection starts the boss on the next update.
 */
using System;
using System.Collections.Generic;
using DS2;
using Entranced;
using FullInspector;
using ResourceMan;
using UnityEngine;

public class ThemeSelectState : EndlessStateBase
{
    protected ThemeSelectStateData data;

    [SerializeField]
    private float transitionLength;

    /// <summary>
    /// Set by OnBossSelected and handled in the next UpdateStateForeground, which starts the boss
    /// and clears the flag.
    /// </summary>
    private bool bossStartPending;

    private int lastShownBossDay;

    /// <summary>
    /// Static, so one rotation order is shared by all instances and persists after this state pops;
    /// InitialiseGlobalThemeQueue builds it once. m_GlobalThemeQueueRequests counts picks since the
    /// last shuffle.
    /// </summary>
    private static List<EndlessThemeDescriptor> m_GlobalThemeQueue = null;
    private static int m_GlobalThemeQueueRequests = 0;

    private Action<EndlessThemeDescriptor> themeSelectedAction;

    private EndlessThemeDescriptor startTheme;

    /// <summary>
    /// Holds one entry per sub-theme in package order, and one entry twice when the package has a
    /// single sub-theme.
    /// </summary>
    private TunnelData[] allTunnelData;

    /// <summary>
    /// The two tunnels offered this time, indexed by tunnel id 0 and 1 and filled in PushState.
    /// </summary>
    private TunnelData[] chosenTunnelData;

    private static readonly string kKey_LastBossUnlockedDay = "Endless.ThemeTransitionState.lastBossUnlockedDay";
    /// <summary>
    /// Settings that ResetLetterPickups deletes, from User when it exists and from PlayerPrefs
    /// otherwise.
    /// </summary>
    private static string[] kBossUnlockKeys = {
      "DailyWord.Current.DayOfYear",
      "DailyWord.Current.Progress",
      ThemeSelectState.kKey_LastBossUnlockedDay,
      "DailyWord.LastComplete",
      "BossUnlocked",
    };

    /// <summary>
    /// mode is what AddTransitionEntryTracks picked for this push; forceMode, when not None,
    /// overrides GetPendingMode.
    /// </summary>
    private Mode mode;

    private Mode forceMode;

    /// <summary>
    /// Stays at DequeueingTrack until the entry track is queued, then moves to TunnelSelect, which
    /// stops EnqueueTracks from adding more.
    /// </summary>
    private eState state;

    private Dictionary<Context, AssetPool> tunnelEntrancePools = new Dictionary<Context, AssetPool>();

    private class TunnelData
    {
        public EndlessThemeDescriptor themeDescriptor;

        public Context themeContext;

        public AssetPool entranceAssetPool;
    }

    public enum Mode
    {
        None = -1,
        ThemeTransition,
        BossUnlocked,
        BossNormal
    }

    public enum eState
    {
        DequeueingTrack,
        TunnelSelect
    }

    // Before you can use this method you must initialise.
    public static EndlessThemeDescriptor GetNextThemeFromGlobalQueue( EndlessThemeDescriptor lCurrentTheme )
    {
        // Requires m_GlobalThemeQueue to be built. Example: a queue [A,B,C] with current A skips A
        // and returns B, leaving [A,C,B]; a second call with A then returns C, leaving [A,B,C].
        for( int i = 0; i < m_GlobalThemeQueue.Count; i++ )
        {
            EndlessThemeDescriptor lThemeDescription = m_GlobalThemeQueue[i];

            // Can't transition to same subtheme.
            if( m_GlobalThemeQueue.Count > 1 && lThemeDescription.themeIndex == lCurrentTheme.themeIndex && lThemeDescription.subThemeIndex == lCurrentTheme.subThemeIndex )
                continue;

            if( !ThemeManager.Instance.IsThemeDescriptorAvailable(lThemeDescription) )
                continue;

            // Moving the pick to the back makes recently chosen themes the last ones found again.
            m_GlobalThemeQueue.RemoveAt(i);
            m_GlobalThemeQueue.Add( lThemeDescription );
            m_GlobalThemeQueueRequests++;

            // Once there have been as many picks as entries, the order is reshuffled; with 3
            // entries this happens on every third pick.
            if( m_GlobalThemeQueueRequests >= m_GlobalThemeQueue.Count )
            {
                Random_Shuffle.Shuffle( m_GlobalThemeQueue );
                m_GlobalThemeQueueRequests = 0;
            }

            return lThemeDescription;
        }

        // If we didn't find a non-repeating theme just repeat the same one over and over.
        return lCurrentTheme;
    }

    private static void InitialiseGlobalThemeQueue( EndlessThemePackage pPackage )
    {
        // Built only on the first call; later calls with a different package leave it unchanged.
        if( m_GlobalThemeQueue == null )
        {
            m_GlobalThemeQueue = new List<EndlessThemeDescriptor>();

            for( int i = 0; i < pPackage.themes.Length; i++ )
            {
                EndlessTheme lTheme = pPackage.themes[i];
                for( int j = 0; j < lTheme.subThemes.Length; j++ )
                {
                    EndlessThemeDescriptor lThemeDescriptor = EndlessThemeDescriptor.CreateTheme( i, j );
                    m_GlobalThemeQueue.Add( lThemeDescriptor );
                }
            }

            Random_Shuffle.Shuffle( m_GlobalThemeQueue );
        }
    }

    public void Initialise( EndlessTrackController pTarget, EndlessStateStack pStateStack, ThemeSelectStateData pData )
    {
        base.Initialise( pTarget, pStateStack );

        data = pData;

        // -1 means "not set yet"; OnTunnelEntered logs an error if it is still -1.
        transitionLength = -1f;

        EndlessThemePackage lThemePackage = pTarget.themePackage;
        InitialiseGlobalThemeQueue( lThemePackage );
        List<TunnelData> lAllTunnelData = new List<TunnelData>();
        for ( int i = 0; i < lThemePackage.themes.Length; i++ )
        {
            EndlessTheme lTheme = lThemePackage.themes[i];
            for ( int j = 0; j < lTheme.subThemes.Length; j++ )
            {
                EndlessSubTheme lSubTheme = lTheme.subThemes[j];
                var lTunnelData = new TunnelData();
                lTunnelData.themeDescriptor = EndlessThemeDescriptor.CreateTheme( i, j );
                lTunnelData.themeContext = lSubTheme.themeContext;


                // Each sub-theme loads the model from the same path, resolved through its own
                // theme context.
                GameObject lEntranceModel = ResMan.Instance.LoadObjectWithContext<GameObject>( lTunnelData.themeContext, data.entranceModelPath );
                if ( lEntranceModel != null )
                {
                    // since we know how many instances there will be at one point just start off with max instances.
                    lTunnelData.entranceAssetPool = new AssetPool( lEntranceModel, 2, base.transform );
                    // The pool is brought to 2 instances immediately, one for each tunnel offered.
                    lTunnelData.entranceAssetPool.UpdateInstanceCountImmediately();
                }
                else
                {
                    Debug.LogError( "[Track] Expected theme entrance model at path: " + data.entranceModelPath + " with theme:" + lTunnelData.themeContext );
                }


                lAllTunnelData.Add( lTunnelData );
            }
        }

        // With no entries, an error is logged and the array stays empty. With one entry, the same
        // object is added twice, so both slots share its pool.
        if (lAllTunnelData.Count == 0)
        {
            Debug.LogError("expected at least 1 theme");
        }
        else if (lAllTunnelData.Count == 1)
        {
            // target.themeSelectOptions must be length 2.
            lAllTunnelData.Add(lAllTunnelData[0]);
        }

        allTunnelData = lAllTunnelData.ToArray();
    }

    public void OnDestroy()
    {
        // Each entrance pool is set to zero instances, and the change is applied immediately;
        // entries whose model failed to load have no pool and are skipped.
        for ( int i = 0; i < allTunnelData.Length; i++ )
        {
            AssetPool lAssetPool = allTunnelData[i].entranceAssetPool;
            if ( lAssetPool == null )
                continue;
            lAssetPool.targetInstanceCount = 0;
            lAssetPool.UpdateInstanceCountImmediately();
        }

        allTunnelData = chosenTunnelData = null;
    }

    private TunnelData GetTunnelDataForDescriptor( EndlessThemeDescriptor pDesciptor )
    {
        // Matches on theme and sub-theme index and returns null when nothing matches.
        for( int i = 0; i < allTunnelData.Length; i++ )
        {
            EndlessThemeDescriptor lThemeDescriptor = allTunnelData[i].themeDescriptor;
            if ( lThemeDescriptor.themeIndex == pDesciptor.themeIndex && lThemeDescriptor.subThemeIndex == pDesciptor.subThemeIndex )
            {
                return allTunnelData[i];
            }
        }

        return null;
    }

    public void PushState( float pTransitionLength, EndlessThemeDescriptor pStartTheme, Action<EndlessThemeDescriptor> pOnThemeSelected, Mode pForceMode = Mode.None )
    {
        transitionLength = pTransitionLength;
        startTheme = pStartTheme;

        // Both slots call GetNextThemeFromGlobalQueue with the same start theme, so the queue
        // rotation decides where each tunnel leads.
        chosenTunnelData = new TunnelData[2];

        for ( int i = 0; i < chosenTunnelData.Length; i++ )
        {
            EndlessThemeDescriptor lNextTheme = ThemeSelectState.GetNextThemeFromGlobalQueue( pStartTheme );
            chosenTunnelData[i] = GetTunnelDataForDescriptor( lNextTheme );
        }

        forceMode = pForceMode;

        themeSelectedAction = pOnThemeSelected;
        stateStack.PushState( this );
    }

    public override void OnPush()
    {
        base.OnPush();

        state = eState.DequeueingTrack;
        mode = Mode.None;

        bossStartPending = false;

        // These handlers stay subscribed only while the state is pushed; OnPop removes the same
        // three.
        ThemeSelectTrigger.OnThemeSelected += OnTunnelEntered;
        ThemeSelectTrigger.OnBossSelected += OnBossSelected;
        ThemeTunnelPlaceholder.GetTunnelEntranceModelFunc += GetTunnelEntranceModel;
    }

    public override void OnPop()
    {
        base.OnPop();

        ThemeSelectTrigger.OnThemeSelected -= OnTunnelEntered;
        ThemeSelectTrigger.OnBossSelected -= OnBossSelected;
        ThemeTunnelPlaceholder.GetTunnelEntranceModelFunc -= GetTunnelEntranceModel;
        themeSelectedAction = null;
    }

    protected override bool EnqueueTracks()
    {
        // The entry track is queued once per push: only while still dequeuing, with an empty queue
        // and a shortage ahead. In the frame that queues it, the method returns false.
        if ( state == eState.DequeueingTrack && target.trackQueue.count == 0 && GetTrackShortageAhead() > 0 )
        {
            AddTransitionEntryTracks();
            return false;
        }
        return true;
    }

    public static void ResetLetterPickups()
    {
        for (int i = 0; i < kBossUnlockKeys.Length; ++i)
        {
            if (SingletonMonoBehaviour<User>.Instance != null)
            {
                SingletonMonoBehaviour<User>.Instance.DeleteKey(kBossUnlockKeys[i]);
            }
            else
            {
                PlayerPrefs.DeleteKey(kBossUnlockKeys[i]);
            }
        }
    }

    // Needed elsewhere.
    public static Mode GetPendingMode()
    {
        // Boss modes apply only when Scylla reports unlocked and no boss has been played this run.
        // A missing saved day counts as -1. A saved day equal to the current word day gives
        // BossNormal; any other gives BossUnlocked.
        if( SingletonMonoBehaviour<Scylla>.Instance.IsUnlocked() && SingletonMonoBehaviour<GameController>.Instance.BossPlayCounterThisRun == 0 )
        {
            int lShownBossDay;
            if (!SingletonMonoBehaviour<User>.Instance.GetSetting(ThemeSelectState.kKey_LastBossUnlockedDay, out lShownBossDay))
            {
                lShownBossDay = -1;
            }

            if (lShownBossDay == LetterPickupManager.Instance.WordDayOfYear)
            {
                return Mode.BossNormal;
            }
            else
            {
                return Mode.BossUnlocked;
            }
        }
        else
        {
            return Mode.ThemeTransition;
        }
    }

    private void AddTransitionEntryTracks()
    {
        if ( forceMode == Mode.None )
            mode = GetPendingMode();
        else
            mode = forceMode;

        EndlessTrackCriteriaData lData;

        switch (mode)
        {
            case Mode.BossNormal:
                lData = data.entryTrackBoss;
                break;

            case Mode.BossUnlocked:
                lData = data.entryTrackBossUnlocked;
                break;

            case Mode.ThemeTransition:
            default:
                lData = data.entryTrackTransitionOnly;
                break;
        }

        int repeatCount = 0;
        // The entry track keeps startTheme and uses the package's transition effect name.
        target.EnqueueTrack(ref repeatCount, new EndlessTrackNodeData() { themeDescriptor = startTheme, renderTransitionEffectName = target.themePackage.transition.effectsName }, lData, -1);

        state = eState.TunnelSelect;
    }

    public void OnThemeSelect(Collider lCollider)
    {
        // A collider name ending in 1 picks tunnel 1; a name ending in 0, or in anything else,
        // picks tunnel 0.
        if (lCollider.name.EndsWith("0")) // tunnel on right
            OnTunnelEntered(0);
        else if (lCollider.name.EndsWith("1")) // tunnel on left
            OnTunnelEntered(1);
        else
            OnTunnelEntered(0);
    }

    private void SaveShownBossDay()
    {
        // Only an unforced BossUnlocked pick records the day, so later checks on that word day
        // return BossNormal.
        if (forceMode == Mode.None && mode == Mode.BossUnlocked)
        {
            SingletonMonoBehaviour<User>.Instance.SetSetting( ThemeSelectState.kKey_LastBossUnlockedDay, LetterPickupManager.Instance.WordDayOfYear );
        }
    }

    public void OnTunnelEntered( int pTunnelId )
    {
        SaveShownBossDay();

        // pTunnelId indexes chosenTunnelData, so only 0 and 1 are valid.
        TunnelData lTunnelData = chosenTunnelData[pTunnelId];

        if ( transitionLength == -1f )
            Debug.LogError( "[Track] transitionLength has not been set. It should be set when pushed.", gameObject );

        TrackCurveAnimator lTrackCurveAnimator = CameraController.Instance.trackCurveAnimator;
        EndlessSubTheme lNextSubTheme = lTunnelData.themeDescriptor.GetSubTheme( target.themePackage );

        // Tunnel 0 bends the yz plane negatively and tunnel 1 positively, by the new sub-theme's
        // maxCurvedWorldBendYZ.
        lTrackCurveAnimator.EnqueueBend( TrackCurveAnimator.BendPlane.yz, ( pTunnelId == 0 ? -1 : 1 ) * lNextSubTheme.maxCurvedWorldBendYZ );

        EndlessThemeTransition lTransition = target.themePackage.transition;
        float lCurrentBendXZ = lTrackCurveAnimator.GetBendState( TrackCurveAnimator.BendPlane.xz ).bend;
        // Both flags mean "greater than zero". When the current and next xz bends sit on the same
        // side of zero, the two extremes are queued in one order, otherwise in the reverse order.
        // Example: current -0.01 and next -0.015 are both not above zero, so curveBendXZMax, then
        // curveBendXZMin, then -0.015 are queued.
        bool lIsCurrentNegative = lCurrentBendXZ > 0;
        bool lIsNextBendNegative = lNextSubTheme.curvedWorldBendXZ > 0;
        if ( lIsCurrentNegative == lIsNextBendNegative )
        {

            // N + N (eg. 0.001 - -0.015)
            lTrackCurveAnimator.EnqueueBend( TrackCurveAnimator.BendPlane.xz, lIsCurrentNegative ? lTransition.curveBendXZMin : lTransition.curveBendXZMax );
            lTrackCurveAnimator.EnqueueBend( TrackCurveAnimator.BendPlane.xz, lIsCurrentNegative ? lTransition.curveBendXZMax : lTransition.curveBendXZMin );
        }
        else
        {
            // N + P (eg. 0.001 - 0.02)
            lTrackCurveAnimator.EnqueueBend( TrackCurveAnimator.BendPlane.xz, lIsCurrentNegative ? lTransition.curveBendXZMax : lTransition.curveBendXZMin );
            lTrackCurveAnimator.EnqueueBend( TrackCurveAnimator.BendPlane.xz, lIsCurrentNegative ? lTransition.curveBendXZMin : lTransition.curveBendXZMax );
        }

        // Using the transition variance for now.
        // But in future it may be better to overshoot because you can jump tunnels in less time than there is transition.
        lTrackCurveAnimator.EnqueueBend( TrackCurveAnimator.BendPlane.xz, lNextSubTheme.curvedWorldBendXZ );


        if (themeSelectedAction != null)
        {
            // The callback receives the chosen descriptor before this state pops.
            themeSelectedAction(lTunnelData.themeDescriptor);
        }

        // Pop off the state to prevent multiple OnThemeSelects.
        stateStack.PopState();

        // Make sure that this gets called last!
        target.themeLoadState.PushState( transitionLength, pTunnelId == 0, startTheme, lTunnelData.themeDescriptor, data.entryTrackOutputOffsets[pTunnelId] );
    }

    public override void UpdateStateForeground()
    {
        base.UpdateStateForeground();

        // The boss start is deferred from the trigger event to this update. It saves the day,
        // starts the boss, queues the xz bend back to 0 and pops the state.
        if(bossStartPending)
        {
            SaveShownBossDay();
            GameController.Instance.StartBoss();
            CameraController.Instance.trackCurveAnimator.EnqueueBend(TrackCurveAnimator.BendPlane.xz, 0.0f);
            stateStack.PopState();
            bossStartPending = false;
        }
    }

    public void OnBossSelected()
    {
        bossStartPending = true;
    }


    private AssetToken GetTunnelEntranceModel( int pTunnelId )
    {
        // Uses the chosen tunnel's entrance pool directly, so that tunnel's entrance model must
        // have loaded in Initialise.
        return chosenTunnelData[pTunnelId].entranceAssetPool.Take();
    }
}
