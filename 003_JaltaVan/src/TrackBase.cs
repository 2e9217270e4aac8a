/*
 * Represents one piece of track that runs in edit mode as well as play mode, pairing a chosen
 * reference track with an instance built from it. SetReference brings the input and output
 * connection point lists in line with the reference, and BuildInstance replaces the instance.
 * SetInstance tears down the old instance, then FinaliseInstancePass gathers the new one's lane
 * and alignment splines, captures their local state, computes bounds and relinks neighbours. Links
 * between tracks are driven from the output side, so input-side calls forward to the connected
 * track. Baked spline lookups are cached and dropped when the track's world position or rotation
 * changes.
 */
using System.Collections.Generic;
using UnityEngine;


using FuzzyFullInspector.Attributes;

[ExecuteInEditMode]
public partial class TrackBase : MonoBehaviour {
	/// <summary>
	/// Name of the child transform that holds this track's connection point objects;
	/// connectionsGroup finds or creates it.
	/// </summary>
	const string kGroupName_ConnectionPoints = "Connection Points";

	public const float DefaultAutoConnectDistance = 5f;

	/// <summary>
	/// Flags tested by MeetsTrackRequirements against required and excluded category masks.
	/// </summary>
	[EnumFlagsAttribute(typeof(TrackCategory))]
	public TrackCategory categories;

	[HideInInspector]
	public TrackNode parentNode;

	[HideInInspector, SerializeField]
	TrackRefBase _refTrack;

	[HideInInspector, SerializeField]
	TrackRefBase _instance;

	// cache for track instance... dont attempt this until it has been instantiated by otherT.Builder
	[HideInInspector] public Transform Transform;

	[HideInInspector, SerializeField]
	Transform _connectionsGroup;

	/// <summary>
	/// Serialized, so the flag survives Unity serialization and Start only calls Initialize while
	/// it is still false.
	/// </summary>
	[HideInInspector, SerializeField] protected bool initialized;
	
	/// <summary>
	/// Layer descriptions built into the matching group transforms by BuildBaseMeshLayers,
	/// BuildDecorationLayers and BuildLaneItemLayers.
	/// </summary>
	public List<LayerDesc> baseMeshLayers;
	public List<LayerDesc> decorationLayers;
	public List<LayerDesc> laneItemLayers ;

	[HideInInspector, SerializeField]
	Transform _baseMeshLayersGroup;

	[HideInInspector, SerializeField]
	Transform _decorationLayersGroup;

	[HideInInspector, SerializeField]
	Transform _laneItemLayersGroup;

	public DecorationLevel decorationlevel;

	#region Cached splines
	/// <summary>
	/// Position and rotation of the track when the baked spline caches were last valid; a mismatch
	/// on lookup discards both caches, so baked data always matches the track's current placement.
	/// </summary>
	Vector3 splineCacheTransformSnapshotPos;
	Quaternion splineCacheTransformSnapshotRot;

	/// <summary>
	/// Two views of the same baked splines, one keyed by spline object and one by spline name;
	/// AddToSplineCache fills both and ResetSplineCache clears both.
	/// </summary>
	Dictionary<CurvySpline, ICurvyBaked> splineCacheObj;
	Dictionary<string, ICurvyBaked> splineCacheNamed;
	#endregion

	/// <summary>
	/// Per-spline state captured by CaptureSplineLocalCache and put back by RestoreSplineLocalCache
	/// when a move completes.
	/// </summary>
	protected Dictionary<CurvySpline, CurvySplineLocalCache> splineLocalCache;

	/// <summary>
	/// Points kept in order, with each point's connection id equal to its index;
	/// UpdateConnectionPointIndexes maintains this after inserts and removals.
	/// </summary>
	[HideInInspector] public List<TrackConnectionPoint> inputConnections = new List<TrackConnectionPoint>();
	[HideInInspector] public List<TrackConnectionPoint> outputConnections = new List<TrackConnectionPoint>();


	/// <summary>
	/// Filled by FinaliseInstancePass and set to null when the instance is destroyed, so members
	/// that loop over them need a built instance.
	/// </summary>
	[HideInInspector] public List<TrackRefSpline> laneSplines;
	[HideInInspector] public List<TrackRefSpline> alignmentSplines;

	// get the local bounds of the track instance... dont attempt this until it has been instantiated by otherT.Builder
	[HideInInspector, SerializeField]
	Bounds _localBounds;


	public TrackRefBase reference{ get{ return _refTrack; } }
	public TrackRefBase instance{ get{ return _instance; } }

	// get the connection transform group, created on demand

	public Transform connectionsGroup
	{
		// Unity's == reports a destroyed object as null, so after the group is destroyed the next
		// access finds or recreates the child.
		get { 
			if(_connectionsGroup == null)
			{
				_connectionsGroup = transform.FindOrCreateChildTransform(kGroupName_ConnectionPoints);
			}
			return _connectionsGroup;
		}
	}

	public Transform baseMeshLayersGroup
	{
		get { 
			if(_baseMeshLayersGroup == null)
			{
				_baseMeshLayersGroup = transform.FindOrCreateChildTransform("Layers/Base Meshes");
			}
			return _baseMeshLayersGroup;
		}
	}

	/// <summary>
	/// A zero mask means no constraint. Otherwise the track needs at least one required category
	/// and none of the excluded ones; with categories A|B, require C fails, require B|C passes, and
	/// exclude A then rejects it.
	/// </summary>
	public bool MeetsTrackRequirements(TrackCategory pTrackCatsRequire, TrackCategory pTrackCatsExclude)
	{
		if(pTrackCatsRequire != 0 && (categories & pTrackCatsRequire) == 0)
			return false;

		if(pTrackCatsExclude != 0 && (categories & pTrackCatsExclude) != 0)
			return false;

		return true;
	}

	public void Awake()
	{
		// Cached because the spline cache checks compare against Transform, so those lookups need
		// Awake to have run; with ExecuteInEditMode, Awake also runs in the editor.
		Transform = transform;
	}

	public bool HasBaseMeshLayers()
	{
		// Reads the backing field rather than the property so the check never creates the group; a
		// group destroyed by DestroyBaseMeshLayers compares equal to null and counts as empty.
		return _baseMeshLayersGroup != null && _baseMeshLayersGroup.childCount > 0;
	}

	public Transform decorationLayersGroup
	{
		get { 
			if(_decorationLayersGroup == null)
			{
				_decorationLayersGroup = transform.FindOrCreateChildTransform("Layers/Decorations");
			}
			return _decorationLayersGroup;
		}
	}

	public bool HasDecorationLayers()
	{
		return _decorationLayersGroup != null && _decorationLayersGroup.childCount > 0;
	}


	public Transform laneItemLayersGroup
	{
		get { 
			if(_laneItemLayersGroup == null)
			{
				_laneItemLayersGroup = transform.FindOrCreateChildTransform("Layers/Lane Items");
			}
			return _laneItemLayersGroup;
		}
	}

	public bool HasLaneItemLayers()
	{
		return _laneItemLayersGroup != null && _laneItemLayersGroup.childCount > 0;
	}

	/// <summary>
	/// Builds each layer description in list order under the target parent. Every layer gets a
	/// fresh service provider constructed with null arguments and an UnpooledAssetProvider as its
	/// themed asset provider.
	/// </summary>
	public void BuildLayers(List<LayerDesc> pDescs, ResourceMan.Context pThemeContext, DecorationLevel pDecorationLevel, Transform pTargetParentTransform)
	{
		HugoTrackServiceProvider mockServices = new HugoTrackServiceProvider(null, null);
		mockServices.themedAssetProvider = new UnpooledAssetProvider();

		for(int i=0;i<pDescs.Count;i++)
		{
			var desc = pDescs[i];
			desc.layer.TestBuildLayer(this, mockServices, pThemeContext, pDecorationLevel, pTargetParentTransform);
		}
	}


	public void BuildBaseMeshLayers(ResourceMan.Context pThemeContext)
	{
		BuildLayers(baseMeshLayers, pThemeContext, decorationlevel, baseMeshLayersGroup);
	}

	public void DestroyBaseMeshLayers()
	{
		// Destroys the whole group object with all of its built children; the group getter creates
		// an empty one the next time it is used.
		DestroyImmediate(baseMeshLayersGroup.gameObject);
	}

	public void BuildDecorationLayers(ResourceMan.Context pThemeContext)
	{
		BuildLayers(decorationLayers, pThemeContext, decorationlevel, decorationLayersGroup);
	}

	public void DestroyDecorationLayers()
	{
		DestroyImmediate(decorationLayersGroup.gameObject);
	}

	public void BuildLaneItemLayers(ResourceMan.Context pThemeContext)
	{
		BuildLayers(laneItemLayers, pThemeContext, decorationlevel, laneItemLayersGroup);
	}

	public void DestroyLaneItemLayers()
	{
		DestroyImmediate(laneItemLayersGroup.gameObject);
	}

	/// <summary>
	/// Capture the transform of our curvy splines so we can reset them later.
	/// </summary>
	public virtual void CaptureSplineLocalCache()
	{
		// Replaced on each call, so only splines found in the current instance are restored later.
		splineLocalCache = new Dictionary<CurvySpline, CurvySplineLocalCache>();

		var splines = new List<TrackRefSpline>();
		// Needs instance to be set; FinaliseInstancePass calls this after the instance has been
		// assigned.
		instance.FindAllConnectedSplines(ref splines, true);
		for(int i=0;i<splines.Count;i++)
		{
			var localCache = new CurvySplineLocalCache();
			localCache.Capture(splines[i]);
			splineLocalCache.Add(splines[i], localCache);

			// if an instance has been destroyed, and is being setup and played (via. tools) in edit mode, 
			// then unity will try to deinitalise the spine, serializing the spine on occasion.

			// changes to the spline transform are then performed on game start, which it shouldn't do (because we don't have a track manager serializing)
			// also ICurvySpline.InterpolateFast actually turns out to victim to changes even though it doesn't think it is - which causes strange issues
			// on respawning the instance

			// so for now we'll just set this flag to stop that happening
			splines[i].skipDeinitialiseOnDisable = true;
		}
	}

	void RestoreSplineLocalCache()
	{
		// Requires CaptureSplineLocalCache to have run first, otherwise splineLocalCache is null.
		var enumerator = splineLocalCache.GetEnumerator();
		while(enumerator.MoveNext())
		{
			var localCache = enumerator.Current.Value;
			var spline = enumerator.Current.Key;

			localCache.Restore(spline);
		}
	}

	public void OnTrackMoveCompleted()
	{
		// Puts every captured spline back to the local state recorded when the instance was
		// finalised.
		RestoreSplineLocalCache();
	}

	void ResetSplineCache()
	{
		// Nothing needs clearing before the first lookup has created the dictionaries; clearing
		// also retakes the snapshot, so the emptied caches count as valid for the current
		// placement.
		if(splineCacheObj != null)
		{
			splineCacheObj.Clear();
			splineCacheNamed.Clear();

			splineCacheTransformSnapshotPos = Transform.position;
			splineCacheTransformSnapshotRot = Transform.rotation;
		}
	}

	ICurvyBaked AddToSplineCache(CurvySpline spline)
	{
		// Registers the baked spline under both keys; Dictionary.Add throws if the spline object
		// or its name is already present.
		ICurvyBaked baked = CurvyBakedFactory.Create(spline, -1);
		splineCacheObj.Add(spline, baked);
		splineCacheNamed.Add(spline.name, baked);
		return baked;
	}

	public ICurvyBaked GetCachedSpline(CurvySpline spl)
	{
		// The first lookup creates both caches and snapshots the transform, then falls through to
		// bake. A moved track resets everything and also bakes again. Only an unmoved track with
		// an existing entry returns from the cache.
		if(splineCacheObj == null)
		{
			splineCacheObj = new Dictionary<CurvySpline, ICurvyBaked>();
			splineCacheNamed = new Dictionary<string, ICurvyBaked>();
			ResetSplineCache();
		}
		else if(splineCacheTransformSnapshotPos != Transform.position || splineCacheTransformSnapshotRot != Transform.rotation)
		{
			ResetSplineCache();
		}
		else
		{
			ICurvyBaked cache;
			if(splineCacheObj.TryGetValue(spl, out cache))
			{
				return cache;
			}
		}
		return AddToSplineCache(spl);
	}

	public ICurvyBaked GetCachedSpline(string splName)
	{
		// Invalidates the same way as the object overload, but the snapshot is retaken further
		// down, on every path that goes on to search for the spline.
		if(splineCacheObj == null)
		{
			splineCacheObj = new Dictionary<CurvySpline, ICurvyBaked>();
			splineCacheNamed = new Dictionary<string, ICurvyBaked>();
		}
		else if(splineCacheTransformSnapshotPos != Transform.position || splineCacheTransformSnapshotRot != Transform.rotation)
		{
			// global transform has changed - reset cache
			splineCacheObj.Clear();
			splineCacheNamed.Clear();
		}
		else
		{
			// try to access cache
			ICurvyBaked cache;
			if(splineCacheNamed.TryGetValue(splName, out cache))
			{
				return cache;
			}

		}

		// cache all links are clean
		splineCacheTransformSnapshotPos = Transform.position;
		splineCacheTransformSnapshotRot = Transform.rotation;

		// find spline
		CurvySpline spline = FindSpline(splName);
		// A name that matches no alignment or lane spline returns null and adds no entry, so the
		// search is repeated on every such call.
		if(spline == null)
			return null;

		return AddToSplineCache(spline);
	}

	/// <summary>
	/// Alignment splines are searched before lane splines and the first name match wins, so a lane
	/// spline sharing a name with an alignment spline is never returned.
	/// </summary>
	public virtual CurvySpline FindSpline(string name)
	{
		for(int i=0;i<alignmentSplines.Count;i++)
		{
			if(alignmentSplines[i].name == name)
				return alignmentSplines[i];
		}

		for(int i=0;i<laneSplines.Count;i++)
		{
			if(laneSplines[i].name == name)
				return laneSplines[i];
		}

		return null;
	}

	protected virtual void Start()
	{
		// get around fact that start is the first call in MonoBehaviour we wish to act upon
		if(!initialized)
			Initialize();
	}

	public virtual void Initialize()
	{
		initialized = true;
	}

	/// <summary>
	/// Null removes every connection point from both lists, one from the end at a time. Otherwise
	/// points are added at the end or removed from the end until each list has the reference's
	/// count.
	/// </summary>
	public virtual void SetReference(TrackRefBase reference)
	{
		// Destroy all connection points
		if(reference == null)
		{
			while(GetConnections(TrackConnectionDirection.Input).Count > 0)
			{
				RemoveConnectionPoint(TrackConnectionDirection.Input);
			}

			while(GetConnections(TrackConnectionDirection.Output).Count > 0)
			{
				RemoveConnectionPoint(TrackConnectionDirection.Output);
			}
		}
		else
		{
			var dirs = new TrackConnectionDirection[]{TrackConnectionDirection.Input, TrackConnectionDirection.Output};
			for(int j=0; j<dirs.Length;j++)
			{
				while(reference.GetConnections(dirs[j]).Count > GetConnections(dirs[j]).Count)
				{
					AddConnectionPoint(dirs[j]);
				}

				while(reference.GetConnections(dirs[j]).Count < GetConnections(dirs[j]).Count)
				{
					RemoveConnectionPoint(dirs[j]);
				}
			}
		}

		// the reference is only finalised once all its connections are set up
		if(reference != null)
		{
			// Returns here without storing the reference or destroying the instance when the
			// reference still has connections that are not set up, though the point counts have
			// already been changed above.
			if(!reference.AreAllConnectionsSetup(true))
				return;

			reference.FinaliseForReference();
		}

		// The old instance was built from the previous reference, so it is destroyed before the
		// new reference is stored.
		if(HasInstance())
			DestroyInstance();

		// disconnect all when preparing reference to avoid referencing bad stuff
		DisconnectAll();



		_refTrack = reference;
	}

	public void BuildInstance()
	{
		float t = Time.realtimeSinceStartup;

		// destroy now so we have the proper bounds calculation
		if(HasInstance())
			DestroyInstance();

		// only need to build when we have a reference
		if(HasReference())
		{
			// BuildPassInstance creates the instance object; SetInstance then finalises it and
			// reconnects it to neighbouring instances. Without a reference the track is left with
			// no instance.
			TrackRefBase newInst = BuildPassInstance();
			SetInstance(newInst);
		}
	}

	public List<TrackConnectionPoint> GetAllConnectionPoints()
	{
		// Inputs come first, then outputs, each in index order; the result is a new list, so
		// callers may change it.
		var all = new List<TrackConnectionPoint>(inputConnections.Count + outputConnections.Count);
		all.AddRange(inputConnections);
		all.AddRange(outputConnections);
		return all;
	}


	#region Instance building & OTHER FUCKING BULLSHIT
	/// <summary>
	/// Moves every connection point object to the position and rotation GetConnectionPosRot returns
	/// for its direction and index, so the points follow the built instance.
	/// </summary>
	void UpdateConnectionTransforms()
	{
		var dirs = new TrackConnectionDirection[]{TrackConnectionDirection.Input, TrackConnectionDirection.Output};
		for(int j=0; j<dirs.Length;j++)
		{
			var ends = GetConnections(dirs[j]);
			for(int i=0;i<ends.Count;i++)
			{
				Vector3 pos;
				Quaternion rot;
				GetConnectionPosRot(dirs[j], i, out pos, out rot);
				ends[i].transform.position = pos;
				ends[i].transform.rotation = rot;
			}
		}
	}

	/// <summary>
	/// Order matters here: connection transforms and the spline lists must be in place before
	/// CaptureSplineLocalCache runs and before CaclulateLocalBounds reads laneSplines.
	/// </summary>
	public virtual void FinaliseInstancePass()
	{
		instance.name = "Instance";

		UpdateConnectionTransforms();

		// create lists from all connected splines
		laneSplines = new List<TrackRefSpline>();
		alignmentSplines = new List<TrackRefSpline>();
		instance.FindConnectedLaneSplines(ref laneSplines, true);
		instance.FindConnectedAlignmentSplines(ref alignmentSplines, true);

		// do any finalisation passes, like combining mesh duplicates etc
		instance.FinaliseForInstance(this);

		CaptureSplineLocalCache();

		// Calculate local bounds
		_localBounds = CaclulateLocalBounds();

		// Spline gizmos are hidden once the instance is ready; SetSplineGizmoVisility needs both
		// spline lists to exist.
		SetSplineGizmoVisility(CurvySpline.GizmoVisibility.Never);
	}

	public void SetSplineGizmoVisility(CurvySpline.GizmoVisibility vis)
	{
		for(int i=0;i<laneSplines.Count;i++)
		{
			laneSplines[i].ShowGizmos = vis;
		}

		for(int i=0;i<alignmentSplines.Count;i++)
		{
			alignmentSplines[i].ShowGizmos = vis;
		}
	}

	/// <summary>
	/// The old instance is torn down first: the cache is reset, the layers are destroyed, and the
	/// instance is unlinked from its neighbours and destroyed immediately. Then the spline lists
	/// and bounds are cleared. Passing null stops after this teardown, which is how DestroyInstance
	/// works.
	/// </summary>
	protected virtual void SetInstance(TrackRefBase newInstance)
	{
		// destroy old instance first
		if(HasInstance())
		{
			ResetSplineCache();

			if(HasDecorationLayers())
				DestroyDecorationLayers();

			if(HasBaseMeshLayers())
				DestroyBaseMeshLayers();

			if(HasLaneItemLayers())
				DestroyLaneItemLayers();

			instance.DisconnectAll();
			instance.owner = null;
			DestroyImmediate(instance.gameObject);

			laneSplines = null;
			alignmentSplines = null;
			_instance = null;
			_localBounds = new Bounds();
		}

		_instance = newInstance;

		// then do anything after
		if(_instance != null)
		{
			FinaliseInstancePass();
			// Reconnecting runs last because it needs the finalised instance.
			instance.RefreshAllMySplines();
			ReconnectInstance();
		}
	}

	public bool HasInstance()
	{
		return instance != null;
	}

	public bool HasReference()
	{
		return reference != null;
	}

	public void ClearReference()
	{
		// SetReference(null) then removes all connection points and disconnects the track.
		if(HasInstance())
			DestroyInstance();

		if(HasReference())
			SetReference(null);
	}

	public virtual void DestroyInstance()
	{
		SetInstance(null);
	}

	// after instance instanitated ReconnectInstance will trigger instance connection
	protected virtual void ReconnectInstance()
	{
		// reset instance connections, and reconnect - otherT will all be instantiated now
		instance.DisconnectAll();

		// Input links are made from the neighbour's instance output into this instance, keeping
		// links driven from the output side. A neighbour without an instance is skipped, and its
		// own ReconnectInstance makes the link once it is built.
		int inputConnected = 0;
		for(int i=0;i<inputConnections.Count;i++)
		{
			var inp = inputConnections[i];	
			// the instance of the other track must also be already instantiated to make the connection
			if(inp.HasConnection() && inp.other.parentTrack.HasInstance())
			{
				var otherRef = inp.other.parentTrack.instance;
				// Curvy Connect Spline is not set up to handle connections that both have their InterpolateAndSmooth == true
				// so we turn of smoothing on those connection respectively
				otherRef.ConnectOutputTo(inp.other.connectionId, instance, i, CurvyConnection.SyncMode.NoSync, CurvyConnection.HeadingMode.Sharp);
				inputConnected++;
			}
		}

		int outputConnected =0 ;
		// Output links go from this instance to each connected track that already has an instance.
		for(int i=0;i<outputConnections.Count;i++)
		{
			var outg = outputConnections[i];
			if(outg.HasConnection() && outg.other.parentTrack.HasInstance())
			{
				var otherRef = outg.other.parentTrack.instance;
				instance.ConnectOutputTo(i, otherRef, outg.other.connectionId, CurvyConnection.SyncMode.NoSync, CurvyConnection.HeadingMode.Sharp);
				outputConnected++;
			}
		}
	}
	#endregion

	#region Conneciton finding

	/// <summary>
	/// Depth-first walk over connections in both directions. found doubles as the visited set, so
	/// loops in the track graph terminate; this track is added before its neighbours.
	/// </summary>
	public void FindConnectedTracks(ref List<TrackBase> found)
	{
		if(found.Contains(this))
			return;

		found.Add(this);

		var dirs = new TrackConnectionDirection[]{TrackConnectionDirection.Input, TrackConnectionDirection.Output};
		for(int j=0; j<dirs.Length;j++)
		{
			var connectionPoints = GetConnections(dirs[j]);
			for(int i=0;i<connectionPoints.Count;i++)
			{
				if(connectionPoints[i].HasConnection())
				{
					connectionPoints[i].other.parentTrack.FindConnectedTracks(ref found);
				}
			}
		}
	}

	/// <summary>
	/// Follows only the given direction, so from Output it collects this track and everything
	/// reachable downstream through outputs; found is also the visited set.
	/// </summary>
	public void FindConnectedTracks(TrackConnectionDirection direction, ref List<TrackBase> found)
	{
		if(found.Contains(this))
			return;

		found.Add(this);

		var connectionPoints = GetConnections(direction);

		for(int i=0;i<connectionPoints.Count;i++)
		{
			if(connectionPoints[i].HasConnection())
			{
				connectionPoints[i].other.parentTrack.FindConnectedTracks(direction, ref found);
			}
		}
	}

	/// <summary>
	/// Adds one entry per connected point, inputs first; a track linked through two points appears
	/// twice.
	/// </summary>
	public List<TrackBase> GetAllAdjacentTrack()
	{
		List<TrackBase> all = new List<TrackBase>();

		var dirs = new TrackConnectionDirection[]{TrackConnectionDirection.Input, TrackConnectionDirection.Output};
		for(int j=0; j<dirs.Length;j++)
		{
			var connectionPoints = GetConnections(dirs[j]);
			for(int i=0;i<connectionPoints.Count;i++)
			{
				if(connectionPoints[i].HasConnection())
				{
					all.Add(connectionPoints[i].other.parentTrack);
				}
			}
		}
		return all;
	}

	#endregion

	#region Connection points

	public List<TrackConnectionPoint> GetConnections(TrackConnectionDirection direction)
	{
		// Any direction other than Input selects the output list.
		return direction == TrackConnectionDirection.Input ? inputConnections : outputConnections;
	}

	/// <summary>
	/// An index of -1 appends. Inserting shifts the later points, and renumbering from index keeps
	/// ids equal to positions: with three points, inserting at 1 makes the old points 1 and 2
	/// become 2 and 3.
	/// </summary>
	public TrackConnectionPoint AddConnectionPoint(TrackConnectionDirection direction, int index = -1)
	{
		var connections = GetConnections(direction);

		// build new point
		TrackConnectionPoint endCap = new GameObject().AddComponent<TrackConnectionPoint>();
		if(index == -1)
			index = connections.Count;
		endCap.Setup(this, direction, index);
		// The new point is parented under connectionsGroup, which creates the group if needed.
		endCap.transform.parent = connectionsGroup;

		// add to correct collection
		connections.Insert(index, endCap);

		// adjust existing values
		UpdateConnectionPointIndexes(direction, index);
		return endCap;
	}

	public void RemoveConnectionPoint(TrackConnectionDirection dir, int index = -1)
	{
		var connections = GetConnections(dir);

		// -1 means the last point; for an empty list this yields -1 again, and the method returns
		// without change.
		if(index == -1)
			index = connections.Count - 1;

		if(index == -1)
			return;

		// The point is unlinked before destruction so the neighbour is not left pointing at a
		// destroyed point.
		Disconnect(dir, index);

		DestroyImmediate(connections[index].gameObject);
		connections.RemoveAt(index);
		UpdateConnectionPointIndexes(dir, index);
	}

	void UpdateConnectionPointIndexes(TrackConnectionDirection dir, int startingIndex = 0)
	{
		var connections = GetConnections(dir);
		// Ids below startingIndex are unaffected by an insert or removal at that index, so only
		// the tail is renumbered.
		for(int i=startingIndex;i<connections.Count;i++)
		{
			connections[i].SetConnectionId(i);
		}
	}

	public int GetNumActiveConnections(TrackConnectionDirection dir)
	{
		var connections = GetConnections(dir);

		int now = 0;
		// A null list counts as zero active connections.
		if(connections != null)
		{
			for(int i=0;i<connections.Count;i++)
			{
				if(connections[i].HasConnection())
					now++;
			}
		}
		return now;
	}

	public void DisconnectAll()
	{
		// Each connected point is unlinked through DisconnectInput or DisconnectOutput, so
		// instance links are removed along with the point links.
		if(inputConnections != null)
		{
			for(int i=0;i<inputConnections.Count;i++)
			{
				if(inputConnections[i].HasConnection())
					DisconnectInput(i);
			}
		}

		if(outputConnections != null)
		{
			for(int i=0;i<outputConnections.Count;i++)
			{
				if(outputConnections[i].HasConnection())
					DisconnectOutput(i);
			}
		}
	}

	/// <summary>
	/// The output side owns a link: it unlinks the instance splines when an instance exists, then
	/// unlinks the connection point pair.
	/// </summary>
	public virtual void DisconnectOutput(int outputId)
	{
		if(HasInstance())
		{
			instance.DisconnectOutput(outputId);
		}

		// also disconnect other connection
		outputConnections[outputId].Disconnect();
	}

	public void DisconnectInput(int inputId)
	{
		var connection = inputConnections[inputId];
		// Forwards to the connected track's DisconnectOutput; an unconnected input does nothing.
		if(connection.HasConnection())
		{
			connection.other.parentTrack.DisconnectOutput(connection.other.connectionId);
		}
	}

	public void Disconnect(TrackConnectionDirection dir, int index)
	{
		if(dir == TrackConnectionDirection.Input)
		{
			DisconnectInput(index);
		}
		else
		{
			DisconnectOutput(index);
		}
	}

	public virtual void ConnectInput(int inputId, TrackBase target, int targetOutputId)
	{
		// Forwarded so that every link is made from the output side.
		target.ConnectOutput(targetOutputId, this, inputId);
	}

	public virtual void ConnectOutput(int outputId, TrackBase target, int targetInputId)
	{
		var thisCP = outputConnections[outputId];
		var otherCP = target.inputConnections[targetInputId];

		// Both ends are freed first, so connecting takes over points already in use and
		// disconnects their previous partners. The instance link is only made when both tracks are
		// built; otherwise ReconnectInstance makes it once the missing instance is set.
		if(thisCP.HasConnection())
			DisconnectOutput(outputId);

		if(otherCP.HasConnection())
			otherCP.parentTrack.DisconnectInput(otherCP.connectionId);

		// connect these connection points
		thisCP.ConnectTo(otherCP);

		// connect in instances
		if(target.HasInstance() && HasInstance())
		{
			instance.ConnectOutputTo(outputId, target.instance, targetInputId, 
				CurvyConnection.SyncMode.NoSync, CurvyConnection.HeadingMode.Sharp);
		}
	}

	/// <summary>
	/// One candidate output-to-input link found by FindAllConnectionsWithinRange, with the distance
	/// between the two alignment spline control points.
	/// </summary>
	public struct ConnectionDistancePair
	{
		public TrackBase output;
		public TrackBase input;
		public int outputId;
		public int inputId;
		public float distance;
	}

	/// <summary>
	/// Needs a built instance; with no track array it searches every TrackBase in the scene.
	/// Candidates are linked in the order found, not nearest first. Each candidate is checked again
	/// because an earlier link in the same pass may already have taken its output or input.
	/// </summary>
	public void AutoConnectOutputs(float maxDistance, TrackBase[] tracks = null)
	{
		if(!HasInstance())
		{
			Debug.LogWarning("[TrackBuilder] Instance needs building to auto connect", gameObject);
			return;
		}


		if(tracks == null)
			tracks = FindObjectsOfType<TrackBase>();

		int numUnconnectedOutputs = 0;
		for(int i=0;i<outputConnections.Count;i++)
		{
			if(!outputConnections[i].HasConnection())
				numUnconnectedOutputs++;
		}

		var list = FindAllConnectionsWithinRange(tracks, maxDistance, skipConnected: true);
		for(int i=0;i<list.Count;i++)
		{
			var o = list[i];
			if(o.output.outputConnections[o.outputId].HasConnection())
				continue; // already conn
			
			if(o.input.inputConnections[o.inputId].HasConnection())
				continue; // already conn

			// Connect
			o.output.ConnectOutput(o.outputId, o.input, o.inputId);
			numUnconnectedOutputs--;
		}
	}

	public bool CanConnectOutputTo(int outputId, TrackBase target, int targetInputId)
	{
		// Both tracks need a reference and an instance; the references' own rules then decide.
		if(HasReference() && HasInstance()
			&& target.HasReference() && target.HasInstance())
		{
			return reference.CanConnectOutputTo(outputId, target.reference, targetInputId);
		}
		return false;
	}

	public bool CanConnectInputTo(int inputId, TrackBase target, int targetOutputId)
	{
		// Mirror of CanConnectOutputTo with the roles swapped.
		return target.CanConnectOutputTo(targetOutputId, this, inputId);
	}

	public List<ConnectionDistancePair> FindAllConnectionsWithinRange(TrackBase[] tracks, float maxDistance, bool skipConnected)
	{
		// Pairs every free output of this instance with every free input of each other eligible
		// track, keeping pairs strictly closer than maxDistance: with 5, points 4.9 apart qualify
		// and points 5 apart do not. Output ids index both instance.outputs and outputConnections,
		// so those lists must line up, as must each target's inputs.
		var list = new List<ConnectionDistancePair>();
		if(!HasReference() || !HasInstance())
			return list;

		for(int i=0;i<tracks.Length;i++)
		{
			var t = tracks[i];

			// reject self, and any track which isn't built or doesnt have a reference to connect to
			if(t == this)
				continue;

			if(!t.HasReference() || !t.HasInstance())
				continue;

			// reject any track that your reference does not allow connection to
			if(!reference.CanConnectToType(t.reference))
				continue;

			// check all connection points
			var targetInps =  t.instance.inputs;
			var thisOut = instance.outputs;
			
			for(int thisOutId=0; thisOutId<thisOut.Count; thisOutId++)
			{
				if(skipConnected && outputConnections[thisOutId].HasConnection())
					continue;

				for(int inpId=0; inpId<targetInps.Count; inpId++)
				{
					if(skipConnected && t.inputConnections[inpId].HasConnection())
						continue;

					if(!CanConnectOutputTo(thisOutId, t, inpId))
						continue;

					float dist = Vector3.Distance(thisOut[thisOutId].alignmentSplineCP.transform.position, targetInps[inpId].alignmentSplineCP.transform.position);
					if(dist < maxDistance)
					{
						var p = new ConnectionDistancePair();
						p.output = this;
						p.input = t;
						p.outputId = thisOutId;
						p.inputId = inpId;
						p.distance = dist;
						list.Add(p);
					}
				}
			}
		}
		return list;
	}

	#endregion

	#region Spline auto refresh
	/// <summary>
	/// Asks each lane spline's baked cache for the nearest tf, measures the squared distance to the
	/// spline point at that tf, and keeps the smallest. Squared distances give the same ordering
	/// without a square root. With no lane splines the result stays empty.
	/// </summary>
	public ClosestSplineResult FindClosestPointOnLanes(Vector3 p)
	{
		var result = new ClosestSplineResult();
		for(int i=0;i<laneSplines.Count;i++)
		{
			var spl = laneSplines[i];
			
			float tf, sqDist;
			var cache = GetCachedSpline(spl);
			tf = cache.GetNearestPointTFCatmulRom(p);
			sqDist = Vector3.SqrMagnitude(p - spl.InterpolateFast(tf));
			
			if(!result.HasResult() || sqDist < result.distanceSqToSpline)
			{
				result.spline = spl;
				result.distanceSqToSpline = sqDist;
				result.tf = tf;
			}
		}
		return result;
	}

	/// <summary>
	/// Same nearest-point search, run over the alignment splines.
	/// </summary>
	public ClosestSplineResult FindClosestPointOnAlignment(Vector3 p)
	{	
		var result = new ClosestSplineResult();
		for(int i=0;i<alignmentSplines.Count;i++)
		{
			var spl = alignmentSplines[i];
			
			float tf, sqDist;

			var cache = GetCachedSpline(spl);
			tf = cache.GetNearestPointTFCatmulRom(p);
			sqDist = Vector3.SqrMagnitude(p - spl.InterpolateFast(tf));
			
			if(!result.HasResult() || sqDist < result.distanceSqToSpline)
			{
				result.spline = spl;
				result.distanceSqToSpline = sqDist;
				result.tf = tf;
			}
		}
		return result;
	}
	#endregion

	#region Instance transform matching
	/// <summary>
	/// m maps the input point's local frame onto the connected point's frame. Applying it to the
	/// track's position and rotation moves the whole track so its input point lands on the
	/// connected point. An unconnected input leaves the track where it is.
	/// </summary>
	public virtual void AlignToInput( int inputId)
	{
		var inp = GetConnections(TrackConnectionDirection.Input)[inputId];
		if(inp.other != null)
		{
			var matchTransform = inp.other;

			var invertToMatchDir = transform;
			var aMatrix = matchTransform.transform.localToWorldMatrix;
			var bMatrix = inp.transform.worldToLocalMatrix; // inverted connection to match to

			var m = aMatrix * bMatrix;

			invertToMatchDir.position = m.MultiplyPoint(invertToMatchDir.position);

			invertToMatchDir.rotation = m.GetRotation() * invertToMatchDir.rotation;
		}
	}
	#endregion

	#region Get world<->instance matrix
	/// <summary>
	/// Takes a world point relative to the reference's transform and places it at the same offset
	/// from this track; the reference's origin, for example, maps to this track's position.
	/// </summary>
	public Matrix4x4 GetReferenceToInstanceMatrix()
	{
		Matrix4x4 aMatrix = transform.localToWorldMatrix;
		Matrix4x4 bMatrix = reference.transform.worldToLocalMatrix;
		return aMatrix * bMatrix;
	}
	#endregion

	public virtual void SetSplineAutoRefresh(bool autoRefresh)
	{
		// Needs the spline lists built by FinaliseInstancePass.
		for(int i=0;i<alignmentSplines.Count;i++)
		{
			alignmentSplines[i].AutoRefresh = autoRefresh;
		}
		for(int i=0;i<laneSplines.Count;i++)
		{
			laneSplines[i].AutoRefresh = autoRefresh;
		}
	}

	#region Gizmos
	public void OnDrawGizmos()
	{
		DrawGizmos(false);
	}
	
	public void OnDrawGizmosSelected()
	{
		DrawGizmos(true);
	}

	protected virtual void DrawGizmos(bool selected)
	{
		// Returns early when track gizmos are hidden globally; selected gizmos use full alpha and
		// the others half.
		if(TrackSystemHelper.hideTrackGizmos)
			return;

		float alpha = selected ? 1f : 0.5f;
	}
	#endregion

	public Bounds localBounds{ get{ return _localBounds; } }
	public Bounds worldBounds{ get{ return _localBounds.Tranform( transform.localToWorldMatrix ); } }

	// Create a bounding box on TrackInstance using all the splines it contains
	Bounds CaclulateLocalBounds()
	{
		// Bounds are built in this track's local space from each lane spline's baked bounds. The
		// first spline replaces the default box rather than being encapsulated, because
		// encapsulating the default would pull the origin in. With no lane splines the default
		// empty box is returned.
		var bounds = new Bounds();

		// no lane splines when something is destoyed
		if(laneSplines.Count > 0)
		{
			for(int i=0;i<laneSplines.Count;i++)
			{
				// world
				ICurvyBaked cache = GetCachedSpline(laneSplines[i]);

				// local
				var localBoundsForMe = cache.GetBounds(transform.worldToLocalMatrix);

				if(i == 0)
					bounds = localBoundsForMe;
				else
					bounds.Encapsulate(localBoundsForMe);
			}
		}
		return bounds;
	}

	/// <summary>
	/// Inspector entry that pairs a TrackLayer with a seed and a tf span limited to 0–1, defaulting
	/// to the full span.
	/// </summary>
	[System.Serializable]
	public class LayerDesc 
	{
		public TrackLayer layer;
		public int seed;

		[Range(0, 1)]
		public float dynamicStartTf = 0f;

		[Range(0, 1)]
		public float dynamicEndTf = 1f;
	}
}
