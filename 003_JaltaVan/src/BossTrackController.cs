/*
 * Builds a boss stage's track pieces and asset pools in time slices, then keeps the track around
 * the player up to date on each frame while the game is in the boss state. Build must run first,
 * because it creates the child TrackBuilder that every other method reaches through builder.
 * Update finds the node under the player's front and moves the builder's current node when it
 * changes. It then adds pieces ahead from the NextTrackPieceNeeded callback, or else from the
 * queue, and refreshes the layers within range. TrackQueueItem is the plain record that describes
 * one piece to add.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(TrackBuilderData))]
public class BossTrackController : MonoBehaviour, ITrackController
{
    /// <summary>
    /// When a handler is set, AddNodesAhead asks it for each piece and never reads the queue. A
    /// null return adds nothing for that slot.
    /// </summary>
    public delegate TrackQueueItem NextTrackPieceHandler(BossTrackController controller);
    public NextTrackPieceHandler NextTrackPieceNeeded;

    //------------------------------------------
    // Public Fields
    //------------------------------------------
    public CyclicQueue<TrackQueueItem> queue = new CyclicQueue<TrackQueueItem>(16);

    // Track Layer Ranges
    public float objectRange = 150f;
    /// <summary>
    /// Update passes each range twice to UpdateNodeTree: objectRange for objects and assetRange for
    /// assets.
    /// </summary>
    public float assetRange = 100f;
    /// <summary>
    /// This is the target count of pieces ahead of the current node; AddNodesAhead adds only the
    /// shortfall.
    /// </summary>
    public int m_TrackNodesAhead = 3;
    /// <summary>
    /// This value is passed to SetCurrentNode each time the player reaches a new node.
    /// </summary>
    public int m_TrackNodesBehind = 3;

    // Track Layer Pool Multipliers
    [SerializeField] 
    float m_AssetPoolMultiplier = 2f;
    /// <summary>
    /// Build passes both multipliers to UpdatePoolsForThemes to size the asset and object pools.
    /// </summary>
    [SerializeField] 
    float m_ObjectPoolMultiplier = 2f;

    //------------------------------------------
    // Properties
    //------------------------------------------
    public ResourceMan.Context themeContext { get; private set; }
    public TrackBuilder builder             { get; private set; }
    
    /// <summary>
    /// This reads through builder, so it cannot be used until Build has created the builder.
    /// </summary>
    public TrackNode currentNode
    {
        get { return builder.current; }
    }

    //------------------------------------------
    // Setup
    //------------------------------------------
    public IEnumerator Build(ResourceMan.Context pThemeContext, CoinStreamController pCoinStreamController, DecorationLevel pDecorationLevel, YieldTimer pTimer, Action<float> pOnProgress = null)
    {
        // Setup
        builder = new GameObject(name + " Builder").AddComponent<TrackBuilder>();
        builder.transform.parent        = transform;
        builder.transform.localPosition = Vector3.zero;
        // RequireComponent guarantees that this component is present on the same object.
        builder.data = GetComponent<TrackBuilderData>();
        builder.Initialise(new HugoTrackServiceProvider(pCoinStreamController, null), pDecorationLevel);
        
        themeContext    = pThemeContext;
        ResourceMan.Context[] themes    = { themeContext };

        List<IEnumerator> jobs = new List<IEnumerator>();

        // BuildAll reports into the first half of overall progress, so its 0.4 is reported as 0.2.
        IEnumerator e = builder.BuildAll(themeContext, themes, pDecorationLevel, pTimer, (pProgress) => { if (pOnProgress != null) pOnProgress((pProgress / 2)); });
        jobs.Add(e);
        
        // Pool updates fill the second half: (1 + p) / 2 turns 0.4 into 0.7 and 1 into 1.
        e = builder.UpdatePoolsForThemes(themes, true, true, m_AssetPoolMultiplier, m_ObjectPoolMultiplier, pTimer, (pProgress) => { if (pOnProgress != null) pOnProgress((1+pProgress)/ 2); });
        jobs.Add(e);

        // Iterate through and resume each unless they are yielding
        for (int i = 0; i < jobs.Count; ++i)
        {
            // The jobs run strictly in order, so pools update only after BuildAll is finished. Job
            // steps run back to back. A job's yield value is passed up, and the frame given back,
            // only when the timer asks for it; the timer is told when the coroutine resumes.
            while (jobs[i].MoveNext())
            {
                if (pTimer.ShouldYield())
                {
                    yield return jobs[i].Current;
                    pTimer.ResumedFromYield();
                }
            }
        }
    }

    public void DestroyAll()
    {
        // Unity's null check also treats a destroyed builder as absent, so a second call does
        // nothing.
        if (builder)
        {
            builder.DestroyAll();

            GameObject.DestroyImmediate(builder.gameObject);
            builder = null;
        }
    }

    public void Reset()
    {
        // Build must already have run, because builder is used without a check.
        queue.Clear();
        builder.CullActiveTracks();
    }

    //------------------------------------------
    // Update Logic
    //------------------------------------------
    public void Update()
    {
        // Handle controller
        if (SingletonMonoBehaviour<GameController>.Instance.state != GameController.State.Boss)
            return;

        // Find next track node
        TrackNode nextNode;
        float nextAdjacentLength;
        // The closest node is looked up from the z of the player's collision front. A null result
        // skips the whole frame, including the layer refresh.
        builder.FindClosestNodeFast(SingletonMonoBehaviour<HugoController>.Instance.GetHugoCollisionFront().z,
                                    out nextNode, out nextAdjacentLength);
        if( nextNode == null )
            return;

        // Update tracks
        if (nextNode != builder.current)
        {
            // Our Hugo has moved onto a new node
            if (nextNode)
                builder.SetCurrentNode(nextNode, m_TrackNodesBehind);

            // Pieces are only added when the current node changes, so newly queued items wait
            // until the player crosses onto another node.
            AddNodesAhead();
        }

        // Update the tree
        float travel     = builder.current.GetApproximateTravelInTrack(SingletonMonoBehaviour<HugoController>.Instance.m_HugoTransform.position);
        // The player's position becomes travel within the current node, then a length along it,
        // which UpdateNodeTree measures the ranges from.
        float playerDist = builder.current.GetApproximateLengthFromTravelInTrack(travel);
        builder.current.UpdateNodeTree(playerDist, objectRange, objectRange, assetRange, assetRange, TrackLayer.RangeType.Partial, TrackNode.LayerMgrFlags.All);
    }

    public void AddNodesAhead()
    {
        // With 3 wanted and 1 already ahead, two pieces are requested. A zero or negative
        // shortfall adds nothing.
        int count = m_TrackNodesAhead - builder.FindLayersAhead();
        for (int i = count; i > 0; i--)
        {
            TrackQueueItem item;

            if (NextTrackPieceNeeded != null)
            {
                item = NextTrackPieceNeeded(this);
            }
            else
            {
                item = GetNextFromQueue();
            }

            // A null item is skipped, and the next node change tries to fill that gap again.
            if (item != null)
                builder.AddTrack(item, 0);
        }
    }

    public TrackQueueItem GetNextFromQueue()
    {
        // An empty queue yields null here instead of making PopFront throw.
        return (queue.count > 0) ? queue.PopFront() : null;
    }

    //------------------------------------------
    // Analytics
    //------------------------------------------
    public void AddDeathMetrics(Dictionary<string, string> metrics)
    {
        Debug.LogError("[TrackBuilder] AddDeathMetrics not implemented. Implement me Robin!");
    }

    //------------------------------------------
    // Data properties
    //------------------------------------------
    public void ResetLaneItems()
    {
    }

    // Tracks

    public TrackNode FindActiveNodeWithTrack(TrackBase pTrackInstance)
    {
        return builder.FindActiveNodeWithTrack(pTrackInstance);
    }

    public Vector3 GetEndTrackPosition()
    {
        // This is the first output connection of the last active track. At least one active track
        // must exist, or the index is out of range.
        return builder.activeTracks[builder.activeTracks.Count - 1].trackInstance.outputConnections[0].transform.position;
    }
}

[Serializable]
public class TrackQueueItem
{
    /// <summary>
    /// The value matches the four eLayerId values.
    /// </summary>
    public const int kLayerIdMax = 4;

    public enum eLayerId { BaseMesh, Decoration, LaneItem, BoostLayer }

    [ResourceMan.ResManAsset("Prefabs/Track Prefabs/", ".prefab", null, null, null)]
    [Header("Name & Theme")]
    public string                   trackPrefabPath;
    public ResourceMan.Context      themeContext;
    public float                    approxLength;
    public Vector3                  trackOffset;

    [Header("Layers")]
    [ResourceMan.ResManAsset("Prefabs/Track Layers/Base Meshes", ".prefab", null, null, null)]
    public string                   baseMesh;
    [ResourceMan.ResManAsset("Prefabs/Track Layers/Decorations", ".prefab", null, null, null)]
    public string                   decoration;
    [ResourceMan.ResManAsset("Prefabs/Track Layers/BoostLayers", ".prefab", null, null, null)]
    public string                   boostLayer;
    [ResourceMan.ResManAsset("Prefabs/Track Layers/LaneItems", ".prefab", null, null, null)]
    public string                   laneitem;

    // This is gameplay object to associate with the track queue item
    // The primary use is for things like SpeedChangers that need arbitrary data
    // If you must do it, it can also be used by segments to do so (like shuffling coins)
    public object                   userData;

    /// <summary>
    /// kSpeedNotSet marks a piece that has no speed of its own.
    /// </summary>
    public float                    speed = -1;

    public const float kSpeedNotSet = -1;

    public string ToStringShort()
    {
        return string.Format("{{trackPrefabPath:{0}, laneitem:{1} baseMesh:{2}}}", trackPrefabPath, laneitem, baseMesh);
    }

    public void Clear()
    {
        // Every field returns to its unset value (approxLength to -1, speed to kSpeedNotSet) so
        // the item can be reused.
        laneitem = baseMesh = decoration = boostLayer = null;
        themeContext     = null;
        speed            = kSpeedNotSet;
        approxLength     = -1f;
        trackPrefabPath  = null;
        trackOffset      = Vector3.zero;
        userData         = null;
    }

    /// <summary>
    /// userData and themeContext are copied as references, so both items share the same objects.
    /// </summary>
    public void CopyFrom(TrackQueueItem pItem)
    {
        themeContext    = pItem.themeContext;
        speed           = pItem.speed;
        approxLength    = pItem.approxLength;
        trackPrefabPath = pItem.trackPrefabPath;
        baseMesh        = pItem.baseMesh;
        decoration      = pItem.decoration;
        boostLayer      = pItem.boostLayer;
        laneitem        = pItem.laneitem;
        trackOffset     = pItem.trackOffset;
        userData        = pItem.userData;
    }
}
