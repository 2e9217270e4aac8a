using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using ResourceMan;
using VacuumShaders.CurvedWorld;

public class EndlessState : EndlessStateBase
{
	//==============================
	// * STATIC METHODS & CLASSES *
	//==============================
    public enum StartMode
    {
        NewGame,
        Tutorial,
    }
    public enum DebugStartMode
    {
        Default,
        Transition,
        BossNormal,
        BossUnlocked,
        TestLaneItem,
        TestThemeTransitions,
        TestCriteria,
        TestTrackList,
    }

    [Serializable]
    public class DebugStartData
    {
        [ResManAsset("Prefabs/Track Layers/LaneItems/", ".prefab")]
        public string testLaneitem;

        public TrackSectionListData testTrackList;

        public EndlessTransitionCriteria themeChangeTransition;

        public EndlessTrackCriteriaData testCriteria;
    }
	
	public LayerCategory GetBendExcludeCategories()
    {
        if (CameraController.Instance.trackCurveAnimator.GetBendState(TrackCurveAnimator.BendPlane.yz).bend < 0.0f)
        {
            return LayerCategory.RequiresBendRight;
        }
        else
        {
            return LayerCategory.RequiresBendLeft;
        }
    }

    public LayerCategory GetEndlessGeneralExcludeCategories()
    {
        return LayerCategory.ManuallyAdded | LayerCategory.Tutorial | GetBendExcludeCategories();
    }

    public TrackCategory GetEndlessTrackCatsExclude()
    {
        return TrackCategory.ManuallyAdded;
    }

	public const float kZoneMinimumPercent = 0.1f;

	[SerializeField]
	private bool debugIgnoreRepeatingZoneLayers = false;

    [SerializeField]
    private EndlessThemeDescriptor _currentTheme;
    public EndlessThemeDescriptor currentTheme { get { return _currentTheme; } private set { _currentTheme = value; } }

    private EndlessTrackNodeData cachedNodeData;

	//==============================
	// *    PER-ZONE MULTIPLIERS    *
	//==============================
	[Header("Zones")]
	//Zone layers are 'blocks' of tracks that are selected based on constraints.
	[SerializeField]
    int _zoneDimIdx = -1; 
    public int zoneDimIdx { get { return _zoneDimIdx; } }

	[SerializeField]
	int _zoneDimIdxPrev = -1;
	
	
	//==============================
    // *    THEME TRANSITIONS     *
    //==============================
    [Header("Transitions")]
    [SerializeField]
    private float nextThemeTransitionDistance;
    [SerializeField]
    private float lastThemeTransitionDistance;

	[SerializeField]
	int transitionCount = -1;
    [SerializeField]
    int _transitionDimIdx = -1;
    public int transitionDimIdx { get { return _transitionDimIdx; } }

    [SerializeField]
    int _transitionOrderIdx = -1;
    public int transitionOrderIdx { get { return _transitionOrderIdx; } }

    public ThemeSelectState.Mode forceThemeTransition = ThemeSelectState.Mode.None;

    int _bossRunCount = 0;

    [SerializeField]
    bool testThemeTransitions = false;

    private bool pendingThemeLoadState = false;

    [SerializeField]
    protected EndlessStateData data = null;

	public void Initialise(EndlessTrackController pTarget, EndlessStateStack pStateStack, EndlessStateData pData)
    {
		base.Initialise(pTarget, pStateStack);
        data = pData;
    }

	/// <summary>
    /// This is like a manual 'OnPush'
    /// We need more or different data for this state than the stateStack data properties, so instead of just pushing
    /// we set that data manually first, then push.
    /// </summary>
    public void PushState(EndlessThemeDescriptor pThemeInfo)
    {
        SetTheme(pThemeInfo);

        stateStack.PushState(this); //Tell the state stack we are here.
    }

    public void PushStateDebug()
    {
    }

    public void SetTheme(EndlessThemeDescriptor pDescriptor)
    {
        currentTheme = pDescriptor;
        cachedNodeData = new EndlessTrackNodeData()
        {
            themeDescriptor = pDescriptor
        };
    }

	// This is called by EndlessStateStack when we push this state
    public override void OnPush()
    {
        base.OnPush();
		
		ResetZonesAndTransitions();

        EndlessSubTheme subTheme = currentTheme.GetSubTheme(target.themePackage);

		// Hugo has to turn 'out' of our bend on the YZ plane
		CameraController.Instance.trackCurveAnimator.SetBend(TrackCurveAnimator.BendPlane.yz, -subTheme.maxCurvedWorldBendYZ);
		CameraController.Instance.trackCurveAnimator.SetBend(TrackCurveAnimator.BendPlane.xz, subTheme.curvedWorldBendXZ);

		// Clear zone distance parameters
        lastThemeTransitionDistance = 0.0f;
		nextThemeTransitionDistance = 0.0f;

        SetupTheme();


        //Lets us know when to re-evaluate whether we should go to the boss level
        LetterPickupManager.Instance.OnWordComplete += OnDailyWordComplete;
    }

    public override void OnPop()
    {
        base.OnPop();

        //We might be partway through an endless run when the Hijack comes - kick Hugo back down the difficulty curve
        ResetDistanceInTheme();
        LetterPickupManager.Instance.OnWordComplete -= OnDailyWordComplete;
        _pendingDailyWordCheck = false;
    }

    private bool _pendingDailyWordCheck = false;

    public void OnDailyWordComplete()
    {
        //Now we can do the check at the top of the loop
        if (ThemeSelectState.GetPendingMode() == ThemeSelectState.Mode.BossUnlocked)
        {
            _pendingDailyWordCheck = true;
        }
    }

    protected override bool EnqueueTracks()
    {
        if (target.trackQueueCount > 0)
        {
            return false;
        }

        if (pendingThemeLoadState || forceThemeTransition != ThemeSelectState.Mode.None)
        {
            //If we are forcing the next transition, we don't want a starter.
            if (forceThemeTransition == ThemeSelectState.Mode.None)
                EnqueueTransitionIntroTrack(PeekTransitionDimensions());

            DisableTrollCopterForTransition(target.FindDistanceAtEndOfQueue(eDistanceType.DifficultyDistance));

            //We have hit the un-crossed boundary
            target.themeSelectState.PushState(PeekTransitionDimensions().transitionLength, currentTheme, (EndlessThemeDescriptor pChosenTheme) =>
            {
                SetTheme(pChosenTheme);
            }, forceThemeTransition);

            //Currently defines distance constraints for launching the theme preload state. We are going to replace how that state works, so we will duplicate the 'next zone dimension' code here
            float transStartDistance = target.FindDistanceAtEndOfQueue(eDistanceType.DifficultyDistance) + PeekTransitionDimensions().exitZoneLength;

            DequeueTransition(transStartDistance);
            pendingThemeLoadState = false;

            //If the da boss came too soon, the player will have gotten the token instead. Reset the mode incase, so we don't get into a loop
            //regardless, we always want to do a boss transition at this point
            if (!testThemeTransitions)
                forceThemeTransition = ThemeSelectState.Mode.None;

            return false;
        }



        int numTracks = 0;
        ZoneDimensions zoneDim = DequeueZoneDimension();
        
        float zoneStart = target.FindDistanceAtEndOfQueue(eDistanceType.DifficultyDistance);
        float zoneEnd = zoneStart + zoneDim.approxZoneLength;

        float midwayTransStart = UnityEngine.Mathf.Lerp(lastThemeTransitionDistance, nextThemeTransitionDistance, 0.5f);
        bool hasMidwayStartTrack = PeekTransitionDimensions().useMidwayTrack && zoneStart < midwayTransStart && midwayTransStart < zoneEnd;

        if (zoneEnd > nextThemeTransitionDistance)
        {
			//=============================================
			//* START TRANSITION                         *
			//* If we start a transition in this zone,   *
			//* 'Fill a zone' from start to transition   *
			//*                                          *
			//*						                   *
			//* A transition is a 'level' inbetween      *
			//* mulit-section zones that constitute the  *
			//* gameplay level design,			  	   *
			//*							               *
			//* When we start a transition, the 	       *
			//* ThemeState is now (v2) the source of     *
			//* tracks so let it take care of that part. *
			//*******************************************


            //If we detected a cross in the middle of a zone the first
            //step is to enqueue a "full zone" segment from the end
            //of the last zone to the start of the transition to a new theme

            TransitionDimensions transitionDim = PeekTransitionDimensions();


            if (DebugUtil.enabled)
            {
                ResourceMan.Context tc;
                if (target.trackQueue.count > 0)
                    tc = target.trackQueue.PeekBack().themeContext;
                else
                    tc = target.builder.activeTracks[target.builder.activeTracks.Count - 1].themeContext;
            }

			float transDifference = nextThemeTransitionDistance - zoneStart; //Will be the length of the *full* zone
			
			if (transDifference < 0)
            {
                transDifference = 0;
            }

            bool skipPostFirstTransTracks = true;

            if (transDifference <= zoneDim.approxZoneLength *kZoneMinimumPercent)
            {
                transDifference = 0;

                //And we'll go from there
                skipPostFirstTransTracks = false;
            }

            if (transDifference >= zoneDim.approxZoneLength * 0.9f)
            {
                transDifference = zoneDim.approxZoneLength;
            }

            float firstTransStart = 0;
            float midwayTransStartDifference = transDifference;

            firstTransStart = EnqueueZoneTracks(ref numTracks, zoneDim, PeekTransitionDimensions(), midwayTransStartDifference, !skipPostFirstTransTracks);
            pendingThemeLoadState = true;
        }
        else
        {
			//=============================================
			//* STANDARD                                 *
			//* Enqueue another set of tracks            *
			//* for this level's design properties, for  *
			//* this distance, in this current timescale *
			//*******************************************

            bool shouldIncludePostTransitionTracks = !hasMidwayStartTrack;
            EnqueueZoneTracks(ref numTracks, zoneDim, PeekTransitionDimensions(), -1, shouldIncludePostTransitionTracks);
        }

        return true; // We should only ever do one zone at a time
    }
    
    public void ResetDistanceInTheme()
    {
        GameController.Instance.stats.distanceInTheme = data.intialTransitionDistanceMax;
    }
    
    public override void UpdateStateForeground()
    {

        base.UpdateStateForeground();

        if (_pendingDailyWordCheck)
        {
            _pendingDailyWordCheck = false;
            //Is the primary flag only set if a hijack is on the way? Guess we need to bake it in
            if (ThemeSelectState.GetPendingMode() == ThemeSelectState.Mode.BossUnlocked)
            {
                ForceThemeTransitionASAP();
            }
        }
    }

    public void ForceThemeTransitionASAP()
    {
        //Clear any tracks currently queued
        if (target.trackQueueCount > 0)
        {
            MoonBug.Log("[Track] Forcing Boss. Clearing " + target.trackQueueCount + " tracks from the queue", Application.isEditor);

            if (DebugUtil.enabled)
            {
                float transStartDistance = target.FindLengthFromHugoToEndOfActiveTracks(eDistanceType.DifficultyDistance);

                StringBuilder sb = new StringBuilder("[Track] Forcing Transition after letter pickup in " + transStartDistance + " meters from Hugo. Replacing " + target.trackQueueCount + " Queued tracks:\n");
                for (int i = 0; i < target.trackQueueCount; i++)
                {
                    sb.AppendLine(" " + ResourceMan.ResMan.PrettyAssetName(target.trackQueue[i].laneitem));
                }
            }
        }

        target.ClearQueue();

        //Means we will preload and transition as normal in the next queue call
        pendingThemeLoadState = true;
    }

    
	//==============================
	// *     THEME COLLECTIONS      *
	//==============================
	#region ThemeCollections

    public static void SaveTheme(EndlessThemeDescriptor pDescriptor)
    {
        if (!pDescriptor.isTransition)
        {
            User.Instance.SetSetting("Endless.EndlessState.currentTheme.v2", pDescriptor.ToJson());
            User.Instance.SetSetting("Endless.EndlessState.currentThemeVersion", BuildConfig.GetData("AppVersion"));
        }
    }

    public static bool TryGetSavedTheme(EndlessThemePackage pEndlessThemePackage, out EndlessThemeDescriptor pDescriptor)
    {
        string savedTheme;
        if (User.Instance.GetSetting("Endless.EndlessState.currentTheme.v2", out savedTheme) && !string.IsNullOrEmpty(savedTheme))
        {
            EndlessThemeDescriptor thSave = new EndlessThemeDescriptor();
            thSave.FromJson(savedTheme);

            //We might have updated the theme for a new release - if there is any chance the meaning of a theme index has changed, reset to default theme
            string savedVersion;
            if (thSave.IsValidForThemePackage(pEndlessThemePackage) &&
                User.Instance.GetSetting("Endless.EndlessState.currentThemeVersion", out savedVersion))
            {
                VersionNumber savedVersionNumber = new VersionNumber(savedVersion);
                if (savedVersionNumber == new VersionNumber(BuildConfig.GetData("AppVersion")))
				{
					pDescriptor = thSave;
                    return true;
				}

            }
        }

        pDescriptor = null;

        return false;
    }

	//==============================
	// *       LOGIC HELPERS        *
	//==============================

    //Zone Dimensions are a type of 'level' in the endless runners difficulty curve. They are the parameters for the level outside of the fixed 'transitions'
    ZoneDimensions DequeueZoneDimension()
	{
        _zoneDimIdxPrev = _zoneDimIdx;
        _zoneDimIdx = NextZoneDimension(_zoneDimIdx);

        if (_zoneDimIdxPrev < data.zoneDimensions.Count)
			return data.zoneDimensions[_zoneDimIdxPrev];
		return null;
	}

    int NextZoneDimension(int pStartZone)
    {
        int retZone = pStartZone;

        for (int zoneDimIdx = pStartZone + 1; zoneDimIdx < data.zoneDimensions.Count; zoneDimIdx++)
        {
            //Even if they have kept the cal mode (shouldn't be allowed) they should still enter the level in sequence to complete the theme change
            if (data.zoneDimensions[zoneDimIdx].maxMissionLevel <= 0f || MissionManager.Instance.CurrentLevel <= data.zoneDimensions[zoneDimIdx].maxMissionLevel)
            {
                retZone = zoneDimIdx;
                break;
            }
        }

        return retZone;
    }

    public ZoneDimensions PeekZoneDimension()
	{
		return data.zoneDimensions[_zoneDimIdx];
	}

	public ZoneDimensions PeekPreviousZoneDimension()
	{
        //On the first iteration we won't have one, so allow a null return
		if(_zoneDimIdxPrev == -1)
			return null;

		return data.zoneDimensions[_zoneDimIdxPrev];
	}
	
	public EndlessStateData.TransitionData PeekTransitionOrder()
    {
        return data.transitionOrder[_transitionOrderIdx];
    } 
    TransitionDimensions PeekTransitionDimensions()
    {
        return data.transitionDimensions[_transitionDimIdx];
    }

    void DequeueTransition(float pNextThemeTransitionDistance)
    {
        SetNextTransitionDistance(pNextThemeTransitionDistance);
		
        transitionCount++;
        _transitionOrderIdx++;
		
        if (_transitionOrderIdx >= data.transitionOrder.Length)
        {
            _transitionOrderIdx = 0;
        }

		//It's add OR saturate - seems like an endless path has to use more hand-craft than an automated 'alt' type thing
		_transitionDimIdx = Mathf.Min(_transitionDimIdx + 1, data.transitionDimensions.Length - 1);
    }
    void SetNextTransitionDistance(float pTransitionDistance)
    {
        if (testThemeTransitions)
        {
            pTransitionDistance = lastThemeTransitionDistance + 300 + 400; 
        }

        lastThemeTransitionDistance = nextThemeTransitionDistance;
        nextThemeTransitionDistance = pTransitionDistance;
    }

    void DisableTrollCopterForTransition(float pTransitionDistance)
    {
        //Trollcopter only lasts for a set number of seconds, but the amount of distance we cover in those seconds depends on speed - use speed curve to work out our start distance dynamically
        float duration = PickupManager.Instance.GetUpgradedDuration(ePickups.Trollcopter);
        float speed = target.EvaluateSpeedAtDistance(pTransitionDistance);
        float durationDistance = duration * speed;
        PlaceholderPickupMgr.Instance.AddDisabledDistanceRangeForPickup(ePickups.Trollcopter, pTransitionDistance - durationDistance, durationDistance + 100);
    }

    /// <summary>
    /// Debug method that replaces the normal adding of initial tracks to the spawn queue.
    /// This method allows you to set up a pre-designed test from the EndlessDebugData component.
    /// </summary>
    public void AddStartingTracksDebug(DebugStartData pStartData, float pSpeedOffset, DebugStartMode pDebugMode)
    {
        target.SetHugoSpeedOffset(pSpeedOffset);
        SetNextTransitionDistance(data.intialTransitionDistanceMax);

        int tracksEnqueued = 0;
		EnqueueStartTrack(ref tracksEnqueued, data.startTrackCriteria, data.intialTransitionDistanceMin);
		
        string testLaneitem = null;
        EndlessTransitionCriteria testTransition = null;
        TrackSectionListData testTrackList = null;
        EndlessTrackCriteriaData testCriteria = null;

        forceThemeTransition = ThemeSelectState.Mode.None;
        switch (pDebugMode)
        {
            case DebugStartMode.Transition:
                forceThemeTransition = ThemeSelectState.Mode.ThemeTransition;
                TryDequeueTracks();
                return;
            case DebugStartMode.BossNormal:
                forceThemeTransition = ThemeSelectState.Mode.BossNormal;
                TryDequeueTracks();
                return;
            case DebugStartMode.BossUnlocked:
                forceThemeTransition = ThemeSelectState.Mode.BossUnlocked;
                TryDequeueTracks();
                return;
            case DebugStartMode.TestThemeTransitions:
                forceThemeTransition = ThemeSelectState.Mode.ThemeTransition;
                testThemeTransitions = true;
                TryDequeueTracks();
                return;
            case DebugStartMode.TestLaneItem:
                testLaneitem = pStartData.testLaneitem;
                break;
            case DebugStartMode.TestTrackList:
                testTrackList = pStartData.testTrackList;
                break;
            case DebugStartMode.TestCriteria:
                testCriteria = pStartData.testCriteria;
                break;
        }

        if (testLaneitem != null)
        {
            target.EnqueueTrack(ref tracksEnqueued, cachedNodeData, -1, 32, 0.0f, 1, 0, 0, 
                QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes, 0, 0, 0, 0, 0, 0, 0, 0, null, testLaneitem); //NO Exclusions
        }
        else if (testTransition != null)
        {
            target.EnqueueTransition(ref tracksEnqueued, testTransition, 500, -1); 
        }
        else if (testTrackList != null)
        {
            EnqueueTestTracks(ref tracksEnqueued, cachedNodeData, testTrackList);
        }
        else if (testCriteria != null)
        {
			//No exclusions in endless
            target.EnqueueTrack(ref tracksEnqueued, cachedNodeData, testCriteria, -1, 60);
        }
        else
        {
            UnityEngine.Debug.LogError("No debug data provided for debugmode: " + pDebugMode, data.gameObject);
        }

        TryDequeueTracks();
    }

    public void AddStartingTracks(StartMode pStartMode, float pSpeedOffset)
    {
        target.SetHugoSpeedOffset(pSpeedOffset);

        //If the player is coming from a boss level that is far into the game we don't want to give them too much boss time - jump ahead to the theme transition if they have repeated it a few times
        float transitionPing = data.intialTransitionDistanceMax;
        int startTransition = 0;
        TransitionDimensions[] trDims = data.transitionDimensions;
        while (GameController.Instance.stats.distanceInTheme > transitionPing && trDims[startTransition].isSkippable)
        {
            transitionPing += trDims[startTransition].transitionLength;
            transitionPing += trDims[startTransition].exitZoneLength;
            startTransition++;
        }

        int numTracks = 0;

        SetNextTransitionDistance(data.intialTransitionDistanceMax);

        EnqueueStartTrack(ref numTracks, data.startTrackCriteria, Mathf.Max(data.intialTransitionDistanceMin, transitionPing - GameController.Instance.stats.distanceInTheme), startTransition);

        if (pStartMode == StartMode.Tutorial)
        {
			EnqueueTestTracks(ref numTracks, cachedNodeData, data.tutorialTracks);
        }

        TryDequeueTracks();
    }
    
    void SetupTheme()
    {
        EndlessSubTheme subTheme = currentTheme.GetSubTheme(target.themePackage);
        subTheme.ApplyTextureReplacementsImmediately();
        EffectsState effects = EffectsManager.Instance.FindEffectsState(subTheme.effectsName);
        EffectsManager.Instance.DoEffect(effects, null, false, 0, 0);
        TrackTintMgr.Instance.SetColor(effects.characterTint);  
    }

	/// <summary>
	/// For start tracks only. Add initial flatland before exploring zones.
	/// Needs a better fix than just enqueueing directly to the end of the list, but for now it works (for just one set)
	/// </summary>
	float EnqueueStartTrack(ref int pTracksAdded, EndlessTrackCriteriaData pCriteria, float pFirstThemeTransitionDistance, int pFirstTransitionIndex = 0)
    {
		// need to start at a particular THEME TRANSITION
		int transStart = pFirstTransitionIndex;
		while(transStart-- > 0)
			DequeueTransition(pFirstThemeTransitionDistance);

		int queueId = target.trackQueueCount;
		float len = target.EnqueueTrack(ref pTracksAdded, cachedNodeData, pCriteria);
        IntersperseAltThemes(queueId);
        return len;
    }

	void IntersperseAltThemes(int queueStartId)
	{
		
		for (int i = queueStartId; i < target.trackQueue.count; ++i)
		{
			EndlessTrackNodeData trackData = target.trackQueue[i].userData as EndlessTrackNodeData;
			trackData.themeDescriptor = EndlessThemeDescriptor.CreateTheme(trackData.themeDescriptor.themeIndex, trackData.themeDescriptor.subThemeIndex, i % 2 == 0);
			target.trackQueue[i].themeContext = trackData.themeDescriptor.GetThemeContext(target.themePackage);
		}
	}

	void ResetZonesAndTransitions()
	{
		_zoneDimIdx = NextZoneDimension(-1);
		_zoneDimIdxPrev = -1;

		_transitionOrderIdx = 0;
        _transitionDimIdx = 0;
        transitionCount = 0;
	}

	// we return enqueued distance because once past the transitionpoint we want to collect the distance before the transition starts 
	float EnqueueZoneTracks(ref int pTracksAdded, ZoneDimensions pZoneDim, TransitionDimensions pTransitionDim, float pTargetLengthOverride = -1, bool pDisableMidwayTrack = false)
	{
        float enqueuedLength = 0;

		int layersAdded = target.trackQueueCount; // Record which layer we are starting the PassThroughLayers on

        float targetLength = pTargetLengthOverride == -1 ? pZoneDim.approxZoneLength : pTargetLengthOverride;

        float remainingLength = targetLength;

        TrackQueueItem midwayTransTrack = null;

        if (pTransitionDim.useMidwayTrack && !pDisableMidwayTrack)
        {
            int tracksEnqChunk0 = 0;

            float chunk0Length = target.queueConstructor.EnqueueTracks(ref target.trackQueue, ref tracksEnqChunk0, target.rand, target.builder, cachedNodeData.themeDescriptor.GetThemeContext(target.themePackage), -1, 1, 
                TrackCategory.Random, GetEndlessTrackCatsExclude(), //Categories if track selected by size
                QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes, //Opt-out layer types - the usual select depth 1 only
                pTransitionDim.midwayLaneItemRequirements, pTransitionDim.midwayLaneItemExclusions | GetEndlessGeneralExcludeCategories() | LayerCategory.TrackSpacer, 0, //Categories if lane item selected by size
                GetEndlessGeneralExcludeCategories(), 0, GetEndlessGeneralExcludeCategories(), 0, GetEndlessGeneralExcludeCategories() //Underwater + deprecated categories: don't care right now.
                , null//Search string, not needed
                , null
                , null//First track name, not needed
                , cachedNodeData
                , QueueConstructor.ErrorReport.NoLaneItemsAvailable | QueueConstructor.ErrorReport.NoTracksAvailable);

            //first time we are asset loading, rather than overriding here (poorly visualisable from here), these assets should be marked as bundle-wide
            if( tracksEnqChunk0 == 0 )
            {
                MoonBug.Log("[TrackBuilder] No SetPieces found at current ZoneDimension");
            }
            else
            {
                remainingLength -= chunk0Length;
                enqueuedLength += chunk0Length;

                midwayTransTrack = target.trackQueue.PeekBack();
            }
        }

        float pCutoffPoint = remainingLength;

        int tracksEnqChunk1 = 0;

        TrackCategory requiredTrackCategory = TrackCategory.Random;
        QueueConstructor.ErrorReport reportLevel = QueueConstructor.ErrorReport.NoLaneItemsAvailable | QueueConstructor.ErrorReport.NoTracksAvailable;
        float chunk1Length =
            target.queueConstructor.EnqueueTracks(ref target.trackQueue, ref tracksEnqChunk1, target.rand, target.builder, cachedNodeData.themeDescriptor.GetThemeContext(target.themePackage), pCutoffPoint, -1,
            requiredTrackCategory, GetEndlessTrackCatsExclude(), QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes, pZoneDim.laneItemsRequire,
            pZoneDim.laneItemsExclude | GetEndlessGeneralExcludeCategories() | LayerCategory.TrackSpacer | LayerCategory.SetPiece, 0, GetEndlessGeneralExcludeCategories(),
             0, GetEndlessGeneralExcludeCategories(), 0, GetEndlessGeneralExcludeCategories(), null, null, null, cachedNodeData, /*errorReportLevel*/ reportLevel); // No placeholders
        
        remainingLength -= chunk1Length;
        enqueuedLength += chunk1Length;

        int tracksEnqChunk2 = 0;
        int oldCount = target.trackQueue.count - layersAdded;
        if (!data.disableSpacers && oldCount > 0)
        {
            enqueuedLength += target.queueConstructor.EnqueueTracks(ref target.trackQueue, ref tracksEnqChunk2, target.rand, target.builder, cachedNodeData.themeDescriptor.GetThemeContext(target.themePackage), -1, oldCount,
            0, GetEndlessTrackCatsExclude(), QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes, LayerCategory.TrackSpacer,
            pZoneDim.laneItemsExclude | GetEndlessGeneralExcludeCategories() | LayerCategory.SetPiece, 0, GetEndlessGeneralExcludeCategories(),
             0, GetEndlessGeneralExcludeCategories(), 0, GetEndlessGeneralExcludeCategories(), null, null, null, cachedNodeData);
        }
		
        //What these actually end up doing is a little weird and a little cool, hopefully we can phase them out in favour of more flexible stuff
        float passThroughMoveDist = 0f;
        int movedTrack = -1;
        for (int i = 0; i < tracksEnqChunk2; i++)
        {
            int idxPopback = target.trackQueue.count - 1;
            int newIdx = layersAdded + 1 + i * 2; //+1 to not move the start track

            target.trackQueue.Move(idxPopback, newIdx);
            passThroughMoveDist += target.trackQueue[newIdx].approxLength + target.trackQueue[idxPopback].approxLength;

            if (passThroughMoveDist > pCutoffPoint)
            {
                movedTrack = newIdx + 1;
                break;
            }

        }

        if (movedTrack != -1)
        {
            for (int i = movedTrack; i < target.trackQueue.count; i++)
            {
                target.trackQueue.PopBack();
            }
        }
        if (midwayTransTrack != null)
        {
            int pbId = target.trackQueue.IndexOf(midwayTransTrack);
            int intoQueueQuarter = 1 + (target.trackQueue.count - layersAdded) / 2;
            if (target.trackQueue.count == 2 && intoQueueQuarter >= target.trackQueue.count)
                intoQueueQuarter = target.trackQueue.count - 1;
            
            target.trackQueue.Move(pbId, intoQueueQuarter);

            //Here is the thing - we used to just put the midway track in place, but i think it works better to have a repeating set of tracks, one that plays through the whole middle and one at the start of it - To keep this consistent, i'm just moving one more time if we have more zone tracks as tracksEnqueued    
            if (tracksEnqChunk2 > 0)
                target.trackQueue.Move(pbId, intoQueueQuarter);
        }

		int tracksAdded = target.trackQueue.count - layersAdded;

		IntersperseAltThemes(layersAdded);
        
		pTracksAdded += tracksAdded;

        return enqueuedLength;
    }
	
	//These two methods are a good candidate for merging. One creates test tracks from a collection and the other creates a list for each item. 
    //Neither method guarantees the right amount of tracks in the queue. If this method gets messy, we could perhaps create another strategy for debug track enqueue
    float EnqueueTransitionIntroTrack(TransitionDimensions pTransitionDim)
    {
        float enqueuedLength = 0;
        if (pTransitionDim.useTransitionEndTrack)
        {
            int numTracks = 0;

            enqueuedLength = target.queueConstructor.EnqueueTracks(ref target.trackQueue, ref numTracks, target.rand, target.builder, cachedNodeData.themeDescriptor.GetThemeContext(target.themePackage), -1, 1,
                TrackCategory.Random, GetEndlessTrackCatsExclude(), //Categories if track selected by size
                QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes, //Opt-out layer types - the usual select depth 1 only
                pTransitionDim.endLaneItemRequirements, pTransitionDim.endLaneItemExclusions | GetEndlessGeneralExcludeCategories() | LayerCategory.TrackSpacer, 0, //Categories if lane item selected by size
                GetEndlessGeneralExcludeCategories(), 0, GetEndlessGeneralExcludeCategories(), 0, GetEndlessGeneralExcludeCategories() //Underwater + deprecated categories: don't care right now.
                , null, null, null, cachedNodeData //Testing values, do not use.
                , QueueConstructor.ErrorReport.NoLaneItemsAvailable | QueueConstructor.ErrorReport.NoTracksAvailable);

            //first time we are asset loading, rather than overriding here (poorly visualisable from here),
            //these assets should be marked as bundle-wide
            if (numTracks == 0)
            {
                MoonBug.Log("[TrackBuilder] No SetPieces found at current ZoneDimension");
            }
        }
        return enqueuedLength;
    }
	
    /// <summary>
    /// Does not guarantee the correct number of tracks in the queue - will fill the queue and log a warning if this method adds too much to the queue
    /// </summary>
	public float EnqueueTestTracks(ref int pTracksAdded, EndlessTrackNodeData pTrackNodeData, TrackSectionListData pSectionListData)
    {
        float len = 0.0f;
        for (int repeat = 0; repeat <= pSectionListData.repeatListCount; repeat++)
        {
            for (int ts_idx = 0; ts_idx < pSectionListData.sections.Length; ts_idx++)
            {
                TrackSectionData ts = pSectionListData.sections[ts_idx];
                if (ts.ignore)
                    continue;

                ResourceMan.Context thCont = pTrackNodeData.themeDescriptor.GetThemeContext(target.themePackage);

                for (int r = 0; r <= ts.repeatLaneItems; r++)
                {
                    for (int pt = 0; pt < ts.laneItems.Length; pt++)
                    {
                        if (target.trackQueue.count == target.trackQueue.capacity)
                        {
                            UnityEngine.Debug.LogError("[TrackBuilder] Queue Full - not all Test Sections could be added. Try reducing any repeating sections.");
                            return len;
                        }

                        len += target.EnqueueTrack(ref pTracksAdded, pTrackNodeData, 1/*Zero layer depth*/, -1/*All layer types*/, 0/*No throughput distance*/, 1.0f/*100% size*/,
                            ts.laneItemCriteria.trackCatsRequire, ts.laneItemCriteria.trackCatsExclude, QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes, 0,
                            GetBendExcludeCategories(), 0, GetBendExcludeCategories(), 0, GetBendExcludeCategories(), 0, GetBendExcludeCategories(), null, ts.laneItems[pt], QueueConstructor.ErrorReport.Any/*Test mode*/);
                    }
                }
            }
        }
        return len;
    }
    #endregion
}
