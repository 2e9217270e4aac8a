/*
 * Drives an endless track: it creates a TrackBuilder and four state components, keeps a bounded
 * cyclic queue of upcoming track items filled through a QueueConstructor, and keeps a
 * difficulty-scaled distance for the runner. Awake sets up only the random source, the state
 * stack, the queue constructor and an empty queue. Build must finish before the members that use
 * builder, serviceProvider or the states are called, because those are created there. Each Update
 * first advances the distance counters and then updates the state stack. The distance helpers walk
 * the node chain from builder.current through parentNode and child nodes, summing approximate
 * lengths in the requested distance type. Debug window settings are static and so are shared by
 * every instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EndlessTrackController : MonoBehaviour, ITrackController
{
    /// <summary>
    /// Scratch size handed to the QueueConstructor that Awake creates.
    /// </summary>
    const int kMaxScratchSize = 512;
    /// <summary>
    /// Capacity used for every CyclicQueue that InitialiseQueue allocates.
    /// </summary>
    const int kMaxQueueSize = 128;

    public enum TestTrackRepeatMode
    {
        RepeatEach,
        RepeatListOrder
    }

    /// <summary>
    /// State of the overview debug window: its rect, whether node info is expanded, whether the
    /// ahead list is shown and whether it is open. It is held in a static field, so Reset does not
    /// clear it.
    /// </summary>
    private class DebugWin
    {
        public Rect window;
        public bool expanded;
        public bool showQueue;
        public bool show;
    }
    private class DebugMiniOverview
    {
        public Rect window;
        public bool show = true;
    }
    /// <summary>
    /// Static, so every controller instance reads and toggles the same window state.
    /// </summary>
    private static DebugWin debugProps = new DebugWin();
    private static DebugMiniOverview debugMiniOverview = new DebugMiniOverview();

    public enum Distance
    {
        RawDistance,
        ScaledDistance,
        DifficultyDistance
    }

    [SerializeField]
    EndlessTrackControllerData _data;
    /// <summary>
    /// AddComponent runs Awake immediately on the new active GameObject, before _data is assigned
    /// on the next line, so Awake must not read data.
    /// </summary>
    public static EndlessTrackController Create(EndlessTrackControllerData data)
    {
        EndlessTrackController c = new GameObject("EndlessTrackController").AddComponent<EndlessTrackController>();
        c._data = data;
        return c;
    }

    [SerializeField, Header("- Debug Internal -")]
    EndlessStateStack stateStack;
    /// <summary>
    /// These four are set by CreateStates and nulled by DestroyStates. Reset replaces them with new
    /// objects, so any reference kept from before a Reset points at a destroyed state.
    /// </summary>
    public EndlessState endlessState { get; private set; }
    public ThemeSelectState themeSelectState { get; private set; }
    public ThemeLoadState themeLoadState { get; private set; }
    public BossExitState bossExitState { get; private set; }

    /// <summary>
    /// Created in Build. Reset dereferences it, so calling Reset before Build throws.
    /// </summary>
    public HugoTrackServiceProvider serviceProvider { get; private set; }

    /// <summary>
    /// Maps distance to target speed. Build overwrites it from data.timeSpeedCurve, and every
    /// lookup adds _hugoSpeedCurveDistanceOffset to the distance.
    /// </summary>
    [SerializeField]
    public AnimationCurve distanceSpeedCurve;
    /// <summary>
    /// Accumulated each frame in UpdateHugoDistance, and set back to zero only by
    /// ResetHugoDistance.
    /// </summary>
    public float HugoDifficultyDistance { get { return _hugoDistanceDifficulty; } }
    public float HugoDifficultyDistanceDelta { get { return _hugoDistanceDifficultyDelta; } }

    public EndlessTrackControllerData data { get { return _data; } }
    public TrackBuilderData builderData { get { return data.builderData; } }
    [SerializeField]
    EndlessThemePackage _themePackage;
    public EndlessThemePackage themePackage { get { return _themePackage; } private set { _themePackage = value; } }

    /// <summary>
    /// Items are consumed from the front by DequeueTrackQueueItem and appended by the
    /// QueueConstructor, which receives the field by ref. InitialiseQueue replaces the whole
    /// object.
    /// </summary>
    [SerializeField]
    public CyclicQueue<TrackQueueItem> trackQueue;
    public int trackQueueCount { get { return trackQueue.count; } }
    public TrackQueueItem GetTrackQueueItem(int pIndex)
    {
        return trackQueue[pIndex];
    }
    public QueueConstructor queueConstructor;

    /// <summary>
    /// Throws if builder is null, for example after DestroyAll.
    /// </summary>
    public TrackNode currentNode { get { return builder.current; } }
    [SerializeField]
    TrackBuilder _builder;
    public TrackBuilder builder { get { return _builder; } private set { _builder = value; } }

    System.Random _rand;
    /// <summary>
    /// Created lazily if it is read before Awake. Awake replaces it with an instance seeded from
    /// the seconds field of the current time.
    /// </summary>
    public System.Random rand { get { if (_rand == null) { _rand = new System.Random(); } return _rand; } }

    /// <summary>
    /// Tally of the unscaled per-frame velocity deltas. It is read only by the debug check in
    /// UpdateHugoDistance.
    /// </summary>
    private float _hugoDistanceSanity;
    private float _hugoDistanceDifficulty;
    private float _hugoDistanceDifficultyDelta;
    [SerializeField]
    private float _hugoSpeedCurveDistanceOffset;

    [EnumFlags(typeof(TrackNode.LayerMgrFlags)), SerializeField]
    public TrackNode.LayerMgrFlags layersEnabled = TrackNode.LayerMgrFlags.All;

    /// <summary>
    /// Every state made by CreateState is recorded here so that DestroyStates can destroy all of
    /// them.
    /// </summary>
    private List<EndlessStateBase> allStates = new List<EndlessStateBase>();

    private int funcId_EndlessOverview = -1;
    private int funcId_LogAssetLoadTimes = -1;

    /// <summary>
    /// Scans the curve from distance 0 in steps of 25 for the first distance whose speed is at
    /// least the first key's speed plus pHugoSpeedOffset. Example: the first key's speed is 10 and
    /// the offset is 5; the curve gives 14 at 50 and 16 at 75, so the offset becomes 75. If that
    /// speed is never reached, the loop stops on the first step at or past the last key's time,
    /// which can overshoot that time by up to 25. A curve with no keys throws.
    /// </summary>
    public void SetHugoSpeedOffset(float pHugoSpeedOffset)
    {
        // Starting from 0 means a previous offset has no effect on the new search.
        _hugoSpeedCurveDistanceOffset = 0f;
        Keyframe[] keys = distanceSpeedCurve.keys;
        float startSpeed = keys[0].value;
        float endDistance = keys[keys.Length - 1].time;
        while (_hugoSpeedCurveDistanceOffset < endDistance)
        {
            if (distanceSpeedCurve.Evaluate(_hugoSpeedCurveDistanceOffset) >= startSpeed + pHugoSpeedOffset)
            {
                break;
            }
            _hugoSpeedCurveDistanceOffset += 25f;
        }
    }

    void Awake()
    {
        // Seeding here replaces any Random that the lazy rand getter may have created earlier.
        _rand = new System.Random(DateTime.Now.Second);
        stateStack = new EndlessStateStack();

        QueueConstructor.LogReporting logReporting = QueueConstructor.kLogReporting_All;
        queueConstructor = new QueueConstructor(kMaxScratchSize, logReporting);

        // Builds the queue early, so the queue accessors work even before Build has run.
        InitialiseQueue();
    }
    void OnEnable()
    {
        // The flag is static, so enabling any instance hides the mini overview for all of them.
        debugMiniOverview.show = false;
    }
    void OnDisable()
    {
    }
    void ToggleDebugWindow()
    {
        debugProps.show = !debugProps.show;
    }
    /// <summary>
    /// The window id selects the panel: 0 draws the full overview and 1 the mini overview. Any
    /// other id draws nothing.
    /// </summary>
    void DrawWindow(int pWindowId)
    {
        switch (pWindowId)
        {
            case 0:
                DrawOverview();
                break;
            case 1:
                DrawMiniOverview();
                break;
        }
    }
    /// <summary>
    /// Reads endlessState and HugoController.Instance without null checks, so this is only valid
    /// after Build and while a HugoController exists.
    /// </summary>
    void DrawOverview()
    {
        GUILayout.Label("Zone: " + endlessState.zoneDimIdx);
        GUILayout.Label("Distance: " + HugoController.Instance.Distance.ToString("f1"));
        GUILayout.Label("DistanceUnscaled: " + HugoController.Instance.DistanceUnscaled.ToString("f1"));
        GUILayout.Label("DifficultyDistance: " + HugoDifficultyDistance.ToString("f1"));
        GUILayout.Label("Base Speed: " + HugoController.Instance.TargetVelocity.ToString("f1"));
        GUILayout.Label("Modified Speed: " + HugoController.Instance.CurrentVelocity.ToString("f1"));
        if (currentNode != null)
        {
            // Positive when the node runs faster than the target. Example: node speed 22.0 against
            // a target of 20.0 shows Error:2.0.
            float speedError = currentNode.speed - HugoController.Instance.TargetVelocity;
            GUILayout.Label(string.Format("Current Node Speed: {0} Error:{1}", currentNode.speed.ToString("f1"), speedError.ToString("f1")));
        }

        GUILayout.Space(5);
        GUILayout.BeginVertical("Box");
        GUILayout.Label("Distance In Theme: " + GameController.Instance.stats.distanceInTheme.ToString("f1"));
        if (GUILayout.Button("Reset Distance to VegasNight"))
        {
            endlessState.ResetDistanceInTheme();
        }
        GUILayout.EndVertical();

        // Filled by walking parentNode from the current node, so the three boxes show the current
        // node, its parent and its grandparent.
        TrackNode prevNode = null;
        TrackNode prevPrevNode = null;

        GUILayout.BeginVertical("Box");
        // Uses the implicit bool conversion of TrackNode, which is also used for prevNode and
        // prevPrevNode below.
        if (currentNode)
        {
            GUILayout.Label("Current Node:");
            GUILayout.Label("Theme: " + currentNode.themeContext);

            GUILayoutDrawNodeDifficultyInfo(currentNode, debugProps.expanded);

            prevNode = currentNode.parentNode;
        }
        else
        {
            GUILayout.Label("(None)");
        }
        GUILayout.EndVertical();

        GUILayout.BeginVertical("Box");
        if (prevNode)
        {
            GUILayout.Label("Previous Node:");
            GUILayoutDrawNodeDifficultyInfo(prevNode, debugProps.expanded);

            prevPrevNode = prevNode.parentNode;
        }
        else
        {
            GUILayout.Label("None");
        }
        GUILayout.EndVertical();

        GUILayout.BeginVertical("Box");
        if (prevPrevNode)
        {
            GUILayout.Label("PrevPrev Node:");
            GUILayoutDrawNodeDifficultyInfo(prevPrevNode, debugProps.expanded);
        }
        else
        {
            GUILayout.Label("None");
        }
        GUILayout.EndVertical();

        if (debugProps.showQueue)
        {
            GUILayout.Label("Ahead:");
            int nodeIndex = 0;
            {
                // Follows the first child of each node from the one after current, numbering each
                // built node ahead along with its lane-item layer path.
                TrackNode aheadNode = currentNode != null ? currentNode.childNodes[0] : null;
                while (aheadNode != null)
                {
                    TrackNodeLayerMgr laneItemLayerMgr = aheadNode.GetLayerMgr(TrackNode.LayerMgrId.LaneItem);
                    string laneItemPath = string.Empty;
                    if (laneItemLayerMgr.layerMeta != null)
                    {
                        laneItemPath = ResourceMan.ResMan.PrettyAssetName(laneItemLayerMgr.layerMeta.layerPath);
                    }
                    GUILayout.Label(string.Format("{0} {1}", nodeIndex++, laneItemPath));
                    aheadNode = aheadNode.childNodes[0];
                }
            }
            // Numbering continues from the built nodes and stops once the index passes 5. Example:
            // with four built nodes ahead, numbered 0 to 3, only queue items 4 and 5 are listed.
            // Built nodes ahead are never capped.
            for (int i = 0; i < trackQueue.count; ++i)
            {
                if (nodeIndex > 5)
                {
                    break;
                }
                GUILayout.Label(string.Format("{0} {1}", nodeIndex++, ResourceMan.ResMan.PrettyAssetName(trackQueue[i].laneitem)));
            }
        }

        if (GUILayout.Button("Toggle Queue"))
        {
            debugProps.showQueue = !debugProps.showQueue;
            // Shrinking the rect height to 1 lets the layout resize the window to its new content.
            debugProps.window.height = 1;
        }

        if (GUILayout.Button("Toggle Expanded"))
        {
            debugProps.expanded = !debugProps.expanded;
            debugProps.window.height = 1;
        }

        GUILayout.Space(4);
        if (GUILayout.Button("Close"))
        {
            debugProps.show = false;
        }

        GUI.DragWindow();
    }

    /// <summary>
    /// Finds where builder.current sits in activeTracks (the last match wins) and prints it and the
    /// entry before it. This relies on activeTracks being in track order. It then lets the top
    /// state add its own lines.
    /// </summary>
    void DrawMiniOverview()
    {
        int targetIdx = -1;
        for (int idx = 0; idx < builder.activeTracks.Count; ++idx)
        {
            if (builder.activeTracks[idx] == builder.current)
            {
                targetIdx = idx;
            }
        }
        if (targetIdx != -1)
        {
            GUILayout.Label("Now: " + GetBriefTrackInfo(builder.activeTracks[targetIdx]), GUILayout.MinWidth(300));
            if (targetIdx > 0)
            {
                GUILayout.Label("Prev: " + GetBriefTrackInfo(builder.activeTracks[targetIdx - 1]));
            }
        }
        // The null check covers a Peek on an empty stack.
        if (currentState != null)
        {
            currentState.DrawMiniOverview();
        }

        GUI.DragWindow();
    }

    /// <summary>
    /// Always prints the node speed and the lane-item categories. When expanded, it adds the track
    /// prefab path, the theme and one line per layer id from 2 down to 0.
    /// </summary>
    private void GUILayoutDrawNodeDifficultyInfo(TrackNode node, bool expanded)
    {
        GUILayout.Label(string.Format("Track Speed: {0} ", node.speed.ToString("f1")));
        {
            TrackNodeLayerMgr laneItemLayerMgrCur = node.GetLayerMgr(TrackNode.LayerMgrId.LaneItem);
            if (laneItemLayerMgrCur.layerTrackCache != null)
            {
                GUILayout.Label("Categories: " + laneItemLayerMgrCur.layerTrackCache.sourceLayer.categoryFlags.ToString());
            }
        }
        if (expanded)
        {
            GUILayout.Label("Track:      " + ResourceMan.ResMan.PrettyAssetName(node.parentPool.trackPrefabInfo.trackPrefabPath));
            GUILayout.Label("Theme:      " + node.themeContext);
        }

        if (expanded)
        {
            // Pre-decrementing from 3 visits layer ids 2, 1 and 0 in that order.
            for (int layerId = 3; --layerId >= 0; )
            {
                TrackNodeLayerMgr layerMgrCur = node.GetLayerMgr((TrackNode.LayerMgrId)layerId);
                if (layerMgrCur.layerTrackCache != null)
                {
                    GUILayout.Label(PrettyLayerAndConfig(layerMgrCur));
                }
                else
                {
                    GUILayout.Label("None");
                }
            }
        }
        else
        {
            TrackNodeLayerMgr laneItemLayerMgrCur = node.GetLayerMgr(TrackNode.LayerMgrId.LaneItem);
            if (laneItemLayerMgrCur.layerTrackCache != null)
            {
                GUILayout.Label(PrettyLayerAndConfig(laneItemLayerMgrCur));
            }
            else
            {
                GUILayout.Label("None");
            }
        }
    }

    /// <summary>
    /// Returns the first layer, searching from id 2 downward, that has both a track cache and
    /// metadata. It returns "None" for a null node or when no layer qualifies.
    /// </summary>
    private string GetBriefTrackInfo(TrackNode pNode)
    {
        if (pNode != null)
        {
            for (int layerId = 3; --layerId >= 0; )
            {
                TrackNodeLayerMgr layerMgrCur = pNode.GetLayerMgr((TrackNode.LayerMgrId)layerId);
                if (layerMgrCur.layerTrackCache != null && layerMgrCur.layerMeta != null)
                {
                    return PrettyLayerAndConfig(layerMgrCur);
                }
            }
        }
        return "None";
    }

    /// <summary>
    /// Dereferences both layerTrackCache and layerMeta. Callers that check only the cache rely on
    /// the metadata being set whenever the cache is.
    /// </summary>
    private string PrettyLayerAndConfig(TrackNodeLayerMgr pLayerMgr)
    {
        return string.Format("{0} - {1}", ResourceMan.ResMan.PrettyAssetName(pLayerMgr.layerTrackCache.sourceLayerPath), pLayerMgr.layerMeta.layerPrefab.GetConfiguration(pLayerMgr.layerConfigIdx).name);
    }

    /// <summary>
    /// Allocates a fresh empty queue instead of clearing the old one. Awake, DestroyQueue and Reset
    /// all go through here.
    /// </summary>
    void InitialiseQueue()
    {
        trackQueue = new CyclicQueue<TrackQueueItem>(kMaxQueueSize);
    }

    /// <summary>
    /// Coroutine that sets up the track in dependency order: the coin stream and service provider
    /// first, then the theme package, the speed curve, the builder with its ranges and data, the
    /// states, and finally the builder's BuildAll job. Each value the job yields is passed on to
    /// the caller, and pTimer is told each time the coroutine resumes.
    /// </summary>
    public IEnumerator Build(EndlessThemePackage pThemePackage, EndlessThemeDescriptor pLoadTheme, DecorationLevel pDecorationLevel, YieldTimer pTimer, Action<float> pOnProgress = null)
    {
        {
            CoinStreamController coinStreamController = Instantiate(data.coinStreamPrefab.gameObject).GetComponent<CoinStreamController>();
            coinStreamController.transform.parent = this.transform;
            serviceProvider = new HugoTrackServiceProvider(coinStreamController, this);
        }

        themePackage = pThemePackage;

        // Rebuilt from data on every Build, replacing any curve assigned in the inspector.
        distanceSpeedCurve = data.timeSpeedCurve.CreateSpeedDistanceCurve(100);

        builder = new GameObject(name + " Builder").AddComponent<TrackBuilder>();
        builder.transform.parent = this.transform;
        builder.transform.localPosition = Vector3.zero;
        builder.transform.localRotation = Quaternion.identity;

        builder.assetRangeAhead = data.assetRangeAhead;
        builder.assetRangeBehind = data.assetRangeBehind;
        builder.objectRangeAhead = data.objectRangeAhead;
        builder.objectRangeBehind = data.objectRangeBehind;
        builder.data = builderData;
        // The builder is initialised before CreateStates, so the states are created after the
        // builder is set up.
        builder.Initialise(serviceProvider, pDecorationLevel);
        CreateStates();

        // The transition theme context comes first. The selected sub-theme then appends its own
        // contexts through the ref list.
        List<ResourceMan.Context> themeContexts = new List<ResourceMan.Context>();
        themeContexts.Add(pThemePackage.transition.themeContext);
        pLoadTheme.GetSubTheme(pThemePackage).AddThemeContextUsage(ref themeContexts);
        IEnumerator job = builder.BuildAll(pThemePackage.coreThemeContext, themeContexts, pDecorationLevel, pTimer, pOnProgress);
        while (job.MoveNext())
        {
            yield return job.Current;
            pTimer.ResumedFromYield();
        }
    }

    /// <summary>
    /// Unlike Build and UpdatePoolsForTheme, this uses only the sub-theme contexts, without the
    /// transition context. The lambda allows pOnProgress to be null.
    /// </summary>
    public IEnumerator LoadLayerMatricesForTheme(EndlessThemeDescriptor pThemeDescriptor, YieldTimer pTimer, Action<float> pOnProgress = null)
    {
        List<ResourceMan.Context> themes = new List<ResourceMan.Context>();
        pThemeDescriptor.GetSubTheme(themePackage).AddThemeContextUsage(ref themes);
        IEnumerator job = builder.LoadLayerMatricesForThemes(themes, pTimer, progress => { if (pOnProgress != null) { pOnProgress(progress); } });
        while (job.MoveNext())
        {
            yield return job.Current;
            pTimer.ResumedFromYield();
        }
    }

    /// <summary>
    /// Yields once before starting, and then yields null instead of job.Current, so the caller
    /// resumes on the next frame whatever the job yielded.
    /// </summary>
    public IEnumerator UnloadLayerMatricesForTheme(EndlessThemeDescriptor pThemeDescriptor, YieldTimer pTimer, Action<float> pOnProgress = null)
    {
        yield return null;
        List<ResourceMan.Context> themes = new List<ResourceMan.Context>();
        pThemeDescriptor.GetSubTheme(themePackage).AddThemeContextUsage(ref themes);
        IEnumerator job = builder.UnloadLayerMatricesForThemes(themes, pTimer, pOnProgress);
        while (job.MoveNext())
        {
            yield return null;
            pTimer.ResumedFromYield();
        }
    }

    /// <summary>
    /// Includes the transition context, as Build does, alongside the sub-theme contexts, then
    /// passes the data's asset and object pool multipliers to the builder.
    /// </summary>
    public IEnumerator UpdatePoolsForTheme(EndlessThemeDescriptor pThemeDescriptor, bool pUnloadUnusedAssets, YieldTimer pTimer, Action<float> pOnProgress = null)
    {
        List<ResourceMan.Context> themes = new List<ResourceMan.Context>();
        themes.Add(themePackage.transition.themeContext);
        pThemeDescriptor.GetSubTheme(themePackage).AddThemeContextUsage(ref themes);
        IEnumerator job = builder.UpdatePoolsForThemes(themes, pUnloadUnusedAssets, false, data.assetPoolMultiplier, data.objectPoolMultiplier, pTimer, pOnProgress);
        while (job.MoveNext())
        {
            yield return job.Current;
            pTimer.ResumedFromYield();
        }
    }

    public void CullAllActiveTracks()
    {
        builder.CullActiveTracks();
    }

    /// <summary>
    /// Destroys the builder immediately and nulls it, which makes Update return early. The states
    /// and serviceProvider are left in place.
    /// </summary>
    public void DestroyAll()
    {
        if (builder)
        {
            builder.DestroyAll();
            DestroyImmediate(builder.gameObject);
            builder = null;
        }
        DestroyQueue();
    }

    public void DestroyQueue()
    {
        InitialiseQueue();
    }

    /// <summary>
    /// The order matters. Coin streams are returned and tracks culled first. The stack is cleared
    /// before the states are destroyed, so it holds no destroyed states. New states, an empty queue
    /// and zeroed distances follow. Build must have run first.
    /// </summary>
    public void Reset()
    {
        MoonBug.Log("[Endless] Reset");
        _hugoSpeedCurveDistanceOffset = 0f;
        serviceProvider.coinStreamController.ReturnAllCoinStreams();
        CullAllActiveTracks();
        stateStack.ClearStates();
        DestroyStates();
        CreateStates();
        InitialiseQueue();
        ResetHugoDistance();
    }

    /// <summary>
    /// Converts the runner's collision front into a travel fraction and then a length within the
    /// current node, shifts it by pOffsetFromHugo, and destroys lane-item views within the given
    /// ranges measured from the tree root.
    /// </summary>
    public void DestroyLaneItems(float pRangeAhead, float pRangeBehind, float pOffsetFromHugo, TrackNodeLayerMgr.DestroyType pDestroyType, TrackLayer.RangeType pRangeType)
    {
        float travelInTrack = builder.current.GetApproximateTravelInTrack(HugoController.Instance.GetHugoCollisionFront());
        float lengthFromHugo = builder.current.GetApproximateLengthFromTravelInTrack(travelInTrack);
        lengthFromHugo += pOffsetFromHugo;
        builder.current.DestroyViewsInRangeFromTreeRoot(lengthFromHugo, pRangeAhead, pRangeBehind, pRangeType, TrackNode.LayerMgrFlags.LaneItem, pDestroyType);
    }

    /// <summary>
    /// Returns every lane-item view object of each active track to its layer manager.
    /// </summary>
    public void ResetLaneItems()
    {
        for (int trackIdx = 0; trackIdx < builder.activeTracks.Count; ++trackIdx)
        {
            TrackNode track = builder.activeTracks[trackIdx];
            TrackNodeLayerMgr laneItemLayerMgr = track.GetLayerMgr(TrackNode.LayerMgrId.LaneItem);
            laneItemLayerMgr.ReturnAllViewObjects();
        }
    }

	/// <summary>
	/// Returns null when there is no current node. Only the first child is considered.
	/// </summary>
	public TrackNode GetNextTrackNode ()
	{
		if (currentNode)
		{
			return currentNode.childNodes[0];
		}
		return null;
	}
    /// <summary>
    /// Raw distance starts from the runner's unscaled distance; any other type starts from the
    /// difficulty distance. The remaining active-track length and all queued lengths are then
    /// added. Example: raw distance 1000, 150 left in active tracks and queued items of 200 and 300
    /// give 1650.
    /// </summary>
    public float FindDistanceAtEndOfQueue(eDistanceType pDistanceType)
    {
        float distance;
        if (pDistanceType == eDistanceType.RawDistance)
        {
            distance = HugoController.Instance.DistanceUnscaled;
        }
        else
        {
            distance = HugoDifficultyDistance;
        }
        if (builder.current != null)
        {
            distance += FindLengthFromHugoToEndOfActiveTracks(pDistanceType);
        }
        distance += FindLengthInQueue(pDistanceType);
        return distance;
    }

    public float FindLengthInQueue(eDistanceType pDistanceType)
    {
        float length = 0f;
        for (int trackIdx = 0; trackIdx < trackQueue.count; ++trackIdx)
        {
            length += trackQueue[trackIdx].GetApproxLength(pDistanceType);
        }
        return length;
    }

    public float FindLengthInActiveTracks(eDistanceType pDistanceType)
    {
        float length = 0f;
        for (int trackIdx = 0; trackIdx < builder.activeTracks.Count; ++trackIdx)
        {
            length += builder.activeTracks[trackIdx].GetApproxLength(pDistanceType);
        }
        return length;
    }

    /// <summary>
    /// Adds the travelled part of the current node to the full lengths of all its ancestors.
    /// Example: a current node 100 long at travel 0.3, with parents of 80 and 50, gives 30 + 130 =
    /// 160. Requires builder.current to be non-null.
    /// </summary>
    public float FindLengthFromHugoToStartOfActiveTracks(eDistanceType pDistanceType)
    {
        float travelInTrack = builder.current.GetApproximateTravelInTrack(HugoController.Instance.GetHugoCollisionFront());
        float length = builder.current.GetApproxLength(pDistanceType) * travelInTrack;
        TrackNode node = builder.current.parentNode;
        while (node != null)
        {
            length += node.GetApproxLength(pDistanceType);
            node = node.parentNode;
        }
        return length;
    }

    /// <summary>
    /// Adds the untravelled part of the current node to the lengths along the GetAnyChildNode
    /// chain. Example: a node 100 long at travel 0.3 gives 70 plus its children.
    /// </summary>
    public float FindLengthFromHugoToEndOfActiveTracks(eDistanceType pDistanceType)
    {
        float travelInTrack = builder.current.GetApproximateTravelInTrack(HugoController.Instance.GetHugoCollisionFront());
        float length = builder.current.GetApproxLength(pDistanceType) * (1f - travelInTrack);
        TrackNode node = builder.current.GetAnyChildNode();
        while (node != null)
        {
            length += node.GetApproxLength(pDistanceType);
            node = node.GetAnyChildNode();
        }
        return length;
    }

    /// <summary>
    /// Measures pLength against the runner's unscaled distance and walks forward through child
    /// nodes or backward through parents until the offset falls inside a node. It returns that node
    /// and the travel fraction within it, or false when the chain runs out.
    /// </summary>
    public bool FindDistanceInTrack(float pLength, eDistanceType pDistanceType, out TrackNode pTrackNode, out float pTravelInTrack)
    {
        float travelInCurrent = builder.current.GetApproximateTravelInTrack(HugoController.Instance.GetHugoCollisionFront());
        float remainingLength = pLength - HugoController.Instance.DistanceUnscaled;
        TrackNode searchNode = builder.current;

        if (remainingLength > 0f)
        {
            // Forward example: the runner is at 1000, at 0.3 of a current node 100 long. For
            // pLength 1050 the remainder is 50, which is within 70, so the result is the current
            // node at 50/100 + 0.3 = 0.8. For pLength 1120 the remainder becomes 50 in a following
            // node 80 long, giving 0.625.
            float lengthInNode = (1f - travelInCurrent) * searchNode.GetApproxLength(pDistanceType);
            while (true)
            {
                if (remainingLength <= lengthInNode)
                {
                    pTrackNode = searchNode;
                    pTravelInTrack = remainingLength / searchNode.GetApproxLength(pDistanceType) + (searchNode == builder.current ? travelInCurrent : 0f);
                    return true;
                }
                remainingLength -= lengthInNode;
                searchNode = searchNode.GetAnyChildNode();
                if (searchNode != null)
                {
                    lengthInNode = searchNode.GetApproxLength(pDistanceType);
                }
                else
                {
                    pTrackNode = null;
                    pTravelInTrack = 0;
                    return false;
                }
            }
        }
        else
        {
            // Backward example: the runner is at 1000, at 0.3 of a node 100 long. For pLength 980
            // the remainder is -20, which is within 30, so the result is 0.3 - 0.2 = 0.1. In
            // parent nodes the fraction counts back from the node's end, 1.
            float lengthInNode = travelInCurrent * searchNode.GetApproxLength(pDistanceType);
            while (true)
            {
                if (-remainingLength <= lengthInNode)
                {
                    pTrackNode = searchNode;
                    pTravelInTrack = (searchNode == builder.current ? travelInCurrent : 1f) + remainingLength / searchNode.GetApproxLength(pDistanceType);
                    return true;
                }
                remainingLength += lengthInNode;
                searchNode = searchNode.parentNode;
                if (searchNode != null)
                {
                    lengthInNode = searchNode.GetApproxLength(pDistanceType);
                }
                else
                {
                    pTrackNode = null;
                    pTravelInTrack = 0;
                    return false;
                }
            }
        }
    }

    void ValidateAssetsExistInThemes()
    {
        builder.themedLayerMatrices.RunValidation();
    }

    /// <summary>
    /// Top of the state stack, or whatever Peek returns when the stack is empty.
    /// </summary>
    public EndlessStateBase currentState { get { return stateStack.Peek(); } }
    public bool IsStateActive(EndlessStateBase pState)
    {
        return stateStack.Contains(pState);
    }
    /// <summary>
    /// Each state gets this controller, the shared stack and its own data block from data.
    /// </summary>
    private void CreateStates()
    {
        endlessState = CreateState<EndlessState>();
        endlessState.Initialise(this, stateStack, data.endlessStateData);

        themeSelectState = CreateState<ThemeSelectState>();
        themeSelectState.Initialise(this, stateStack, data.themeTransitionStateData);

        bossExitState = CreateState<BossExitState>();
        bossExitState.Initialise(this, stateStack, data.bossExitStateData);

        themeLoadState = CreateState<ThemeLoadState>();
        themeLoadState.Initialise(this, stateStack, data.themeLoadStateData);
    }
    /// <summary>
    /// Parents the new state under a "States" child, creating that child if needed, and records the
    /// state in allStates.
    /// </summary>
    private T CreateState<T>() where T : EndlessStateBase
    {
        Transform childRoot = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(transform, "States");
        T newState = new GameObject(typeof(T).Name).AddComponent<T>();
        newState.transform.parent = childRoot;
        allStates.Add(newState);
        return newState;
    }
    /// <summary>
    /// Destroy is deferred to the end of the frame, but the property references are cleared
    /// immediately.
    /// </summary>
    private void DestroyStates()
    {
        for (int stateIdx = 0; stateIdx < allStates.Count; ++stateIdx)
        {
            Destroy(allStates[stateIdx].gameObject);
        }
        allStates.Clear();
        endlessState = null;
        themeSelectState = null;
        bossExitState = null;
        themeLoadState = null;
    }

    /// <summary>
    /// Does nothing until the builder has active tracks and a HugoController exists. Distance is
    /// advanced before the states update, so the states see this frame's difficulty distance.
    /// </summary>
    void Update()
    {
        if (builder == null || builder.activeTracks.Count == 0)
        {
            return;
        }
        if (HugoController.Instance == null)
        {
            return;
        }
        UpdateHugoDistance();
		stateStack.UpdateStates();
    }

    public float EvaluateSpeedAtDistance(float pDistance)
    {
        return distanceSpeedCurve.Evaluate(pDistance + _hugoSpeedCurveDistanceOffset);
    }

    /// <summary>
    /// Same as EvaluateSpeedAtDistance(HugoDifficultyDistance).
    /// </summary>
    public float GetHugoTargetVelocity()
    {
        return distanceSpeedCurve.Evaluate(HugoDifficultyDistance + _hugoSpeedCurveDistanceOffset);
    }

    /// <summary>
    /// Starts from the runner's current raw and difficulty distances, moves to the boundary of the
    /// current node, then walks node by node, adding raw lengths and difficulty-scaled lengths. In
    /// the node that holds the target, the leftover raw distance is scaled by that node's theme
    /// scale. It returns false if the chain ends first. A target equal to the current raw distance
    /// takes the backward branch.
    /// </summary>
    public bool ConvertRawDistanceToDifficultyDistance(float pRawDistance, out float pDificultyDistance)
    {
        float rawDistance = HugoController.Instance.DistanceUnscaled;
        pDificultyDistance = _hugoDistanceDifficulty;

        TrackNode node = builder.current;
        float travelInNode = node.GetApproximateTravelInTrack(HugoController.Instance.GetHugoCollisionFront());

        if (pRawDistance > rawDistance)
        {
            // Looking forward to find distance
            rawDistance -= node.GetApproxLength() * travelInNode;
            // Example: the runner is at raw 1000, halfway through a node 100 long whose scaled
            // length is 200. The start becomes raw 950 and difficulty d - 100. For a target of
            // 1020 the leftover is 70, and with a scale of 2 the result is d + 40.
            pDificultyDistance -= node.GetApproxLengthDifficultyScaled() * travelInNode;
            while (node != null)
            {
                if (rawDistance + node.GetApproxLength() > pRawDistance)
                {
                    float distance = pRawDistance - rawDistance;
                    rawDistance += distance;
                    pDificultyDistance += distance * node.GetEndlessUserData().themeDescriptor.GetDifficultyDistanceScale();
                    return true;
                }
                else
                {
                    rawDistance += node.GetApproxLength();
                    pDificultyDistance += node.GetApproxLengthDifficultyScaled();
                }
                node = node.GetAnyChildNode();
            }
        }
        else
        {
            // Looking backwards to find distance
            rawDistance += node.GetApproxLength() * (1f - travelInNode);
            // Moves to the end of the current node, then walks back through parents.
            pDificultyDistance += node.GetApproxLengthDifficultyScaled() * (1f - travelInNode);
            while (node != null)
            {
                if(rawDistance - node.GetApproxLength() < pRawDistance)
                {
                    float distance = rawDistance - pRawDistance;
                    rawDistance -= distance;
                    pDificultyDistance -= distance * node.GetEndlessUserData().themeDescriptor.GetDifficultyDistanceScale();
                    return true;
                }
                else
                {
                    rawDistance -= node.GetApproxLength();
                    pDificultyDistance -= node.GetApproxLengthDifficultyScaled();
                }
                node = node.parentNode;
            }
        }

        return false;
    }

    /// <summary>
    /// The delta is cleared every frame and grows only while the tutorial is complete and the
    /// runner is in the Running state. It uses the current node's theme scale. Example: a velocity
    /// delta of 0.5 at scale 1.5 adds 0.75.
    /// </summary>
    private void UpdateHugoDistance()
    {
        _hugoDistanceDifficultyDelta = 0;
        if (GameController.Instance.tutorialComplete && HugoController.Instance.HugoState == HugoController.eState.Running)
        {
            _hugoDistanceSanity += HugoController.Instance.CurrentVelocityDelta;
            if (builder != null && builder.current != null)
            {
                _hugoDistanceDifficultyDelta = HugoController.Instance.CurrentVelocityDelta * builder.current.GetEndlessUserData().themeDescriptor.GetDifficultyDistanceScale();
            }
        }
        _hugoDistanceDifficulty += _hugoDistanceDifficultyDelta;

        // Debug only. Records the largest gap, above 10, between the unscaled tally and
        // HugoController's unscaled distance.
        if(DebugUtil.enabled)
        {
            float distDiff = Mathf.Abs(_hugoDistanceSanity - HugoController.Instance.DistanceUnscaled);
            if(distDiff > 10 && distDiff > _sanityHugoDistanceDifferenceMax)
            {
                _sanityHugoDistanceDifferenceMax = distDiff;
            }
        }
    }

    /// <summary>
    /// Leaves the last frame's delta and the recorded debug maximum unchanged.
    /// </summary>
    public void ResetHugoDistance()
    {
        _hugoDistanceDifficulty = _hugoDistanceSanity = 0;
    }

	public void OnDrawGizmosSelected()
	{
		DrawGizmos(true);
	}

	public void OnDrawGizmos()
	{
		DrawGizmos(false);
	}

	/// <summary>
	/// Finds the closest point on the current track's alignment to the runner's collision front,
	/// walks the spline back by assetRangeBehind, and draws a translucent red 10 by 5 slab at that
	/// point.
	/// </summary>
	void DrawGizmos(bool pSelected)
	{
		if(HugoController.Instance != null && builder != null && builder.current != null)
		{
		{
			ClosestSplineResult result = builder.current.trackInstance.FindClosestPointOnAlignment(HugoController.Instance.GetHugoCollisionFront());
            TrackRefSpline currentSpline = result.spline;
            float currentDistance = currentSpline.TFToDistance(result.tf);
            // Determine start distance
            TrackSplineWalker.WalkSpline(currentSpline, currentDistance, -data.assetRangeBehind,
                out currentSpline, out currentDistance);

            float tf = currentSpline.DistanceToTF(currentDistance);
            Gizmos.matrix = Matrix4x4.TRS(currentSpline.InterpolateFast(tf), currentSpline.GetOrientationFast(tf), Vector3.one);
				Gizmos.color = new Color (1.0f, 0.0f, 0.0f, 0.25f);
				Gizmos.DrawCube (Vector3.zero, new Vector3 (10, 5, 0.1f));
		}
		}
	}

	/// <summary>
	/// Empties the existing queue in place, while InitialiseQueue allocates a new one.
	/// </summary>
	public void ClearQueue ()
	{
		trackQueue.Clear ();
	}

    /// <summary>
    /// Enqueues each intro entry singly with no length target, then the optional zone block with
    /// the caller's target length and count, then each outro entry singly. It returns the summed
    /// length. pTracksAdded accumulates across all calls.
    /// </summary>
    public float EnqueueTransition(ref int pTracksAdded, EndlessTransitionCriteria pData, float pZoneTargetLength = -1f, int pZoneTargetCount = -1)
    {
        float length = 0f;
        for (int intro = 0; intro < pData.intro.Length; ++intro)
        {
            length += EnqueueTrack(ref pTracksAdded, pData.intro[intro].trackNodeData, pData.intro[intro].trackCriteria, -1f, 1);
        }
        if (pData.useZoneTracks)
        {
            length += EnqueueTrack(ref pTracksAdded, pData.zone.trackNodeData, pData.zone.trackCriteria, pZoneTargetLength, pZoneTargetCount);
        }
        for (int outro = 0; outro < pData.outro.Length; ++outro)
        {
            length += EnqueueTrack(ref pTracksAdded, pData.outro[outro].trackNodeData, pData.outro[outro].trackCriteria, -1f, 1);
        }
        return length;
    }

    /// <summary>
    /// The theme context is resolved from the node data's descriptor against the current theme
    /// package, and the selection criteria come from pCriteriaData.
    /// </summary>
    public float EnqueueTrack(ref int pTracksAdded, EndlessTrackNodeData pTrackNodeUserData, EndlessTrackCriteriaData pCriteriaData, float pQueueTargetLength = -1f, int pQueueTargetCount = 1)
    {
        return queueConstructor.EnqueueTracks(ref trackQueue, ref pTracksAdded, rand,
            builder, pTrackNodeUserData.themeDescriptor.GetThemeContext(themePackage), pCriteriaData, pQueueTargetLength, pQueueTargetCount, pTrackNodeUserData);
    }

    /// <summary>
    /// Spells out every filter as a parameter. Its default target count is -1, while the criteria
    /// overload defaults to 1. By default it requires lane-item and base-mesh layers.
    /// </summary>
    public float EnqueueTrack(ref int pTracksAdded, EndlessTrackNodeData pTrackNodeUserData, float pQueueTargetLength = -1, int pQueueTargetCount = -1, 
        float pMinDifficulty = 0, float pMaxDifficulty = 1,
        TrackCategory pTrackCatsRequire = 0, TrackCategory pTrackCatsExclude = 0,
		QueueConstructor.LayerType pLayersRequired = QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes,
        LayerCategory pLaneItemsRequire = 0, LayerCategory pLaneItemsExclude = 0,
        LayerCategory pBaseMeshesRequire = 0, LayerCategory pBaseMeshesExclude = 0,
        LayerCategory pDecorationsRequire = 0, LayerCategory pDecorationsExclude = 0,
        LayerCategory pBoostLayerRequire = 0, LayerCategory pBoostLayerExclude = 0,
		string pTrackPathContains = null, string pLaneItemPathContains = null,
		QueueConstructor.ErrorReport pErrorReporting = QueueConstructor.ErrorReport.Any
        )
    {
        return queueConstructor.EnqueueTracks(ref trackQueue, ref pTracksAdded, rand,
            builder, pTrackNodeUserData.themeDescriptor.GetThemeContext(themePackage), pQueueTargetLength, pQueueTargetCount, 
            pTrackCatsRequire, pTrackCatsExclude, 
            pLayersRequired,
            pLaneItemsRequire, pLaneItemsExclude, 
            pBaseMeshesRequire, pBaseMeshesExclude,
            pDecorationsRequire, pDecorationsExclude,
            pBoostLayerRequire, pBoostLayerExclude,
            pTrackPathContains, pLaneItemPathContains, null, pTrackNodeUserData,
            pErrorReporting);
    }

	/// <summary>
	/// The setter also updates the queue constructor when one exists. The getter returns the last
	/// value set, not the level the constructor was created with in Awake.
	/// </summary>
	public QueueConstructor.LogReporting debugReportLevel
	{
		get
		{
			return _debugReportLevel;
		}
		set
		{
			_debugReportLevel = value;
			if (queueConstructor != null)
			{
				queueConstructor.logReportingLevel = _debugReportLevel;
			}
		}
	}

	private QueueConstructor.LogReporting _debugReportLevel;
    private float _sanityHugoDistanceDifferenceMax;

	/// <summary>
	/// Returns null when the queue is empty. A speed of -1 marks a non-mandatory speed, which is
	/// filled in from the speed curve at pDifficultyDistance before the item is popped, so the
	/// returned item carries it. Example: the curve gives 18, so item.speed becomes 18.
	/// </summary>
	public TrackQueueItem DequeueTrackQueueItem(float pDifficultyDistance)
    {
		if (trackQueue.count == 0)
		{
			return null;
		}
		TrackQueueItem item = trackQueue.PeekFront();
        if (item.speed == -1f)
        {
            // non-mandatory speed, evaluate from the queue constructor difficulty distance
            item.speed = EvaluateSpeedAtDistance(pDifficultyDistance);
        }
        return trackQueue.PopFront();
    }
	/// <summary>
	/// Returns the most recently queued item, or null when the queue is empty, without removing it.
	/// </summary>
	public TrackQueueItem PeekBackTrackInQueue()
	{
		if (trackQueue.count == 0)
		{
			return null;
		}
		return trackQueue.PeekBack();
	}
	public TrackNode FindActiveNodeWithTrack(TrackBase pTrackInstance)
	{
		return builder.FindActiveNodeWithTrack(pTrackInstance);
	}
}
