/*
 * Manages one track piece as a node in a tree of connected pieces. Each node owns a TrackBase
 * instance, one TrackNodeLayerMgr per LayerMgrId, and one child slot per output connection of its
 * track. Initialise must run first: it parents and rebuilds the track, bakes input-to-output
 * deltas and creates the layer managers, and AddTrackLayers then gives those managers their
 * metadata. Distance-driven updates and destroys climb to the root with FindRoot, adding each
 * parent's length, then recurse down and subtract each node's own length, so every node sees the
 * distance relative to its own start. Tree searches take IEvaluator objects, and two of these are
 * shared static instances.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackNode : MonoBehaviour
{
	/// <summary>
	/// Number of layer managers per node. It matches the four LayerMgrId values, and a layer's
	/// index i is also its bit (1 &lt;&lt; i) in LayerMgrFlags.
	/// </summary>
	public const int kLayerIdMax = 4;

	//Can be 2D or "3D" (not a volume) - X, Y or Z
	[HideInInspector]
	[SerializeField]
	private Quaternion[][] connectionDeltaRotations;

	//Can be 2D or "3D" (not a volume) - X, Y or Z
	[HideInInspector]
	[SerializeField]
	private Vector3[][] connectionDeltaPositions;

	public TrackServiceProvider serviceProvider;

	public TrackNodePool parentPool;

	public TrackNode parentNode;

	/// <summary>
	/// Indexed by output connection id and sized to the track's output count in Initialise. A null
	/// slot means nothing is connected to that output.
	/// </summary>
	public TrackNode[] childNodes;

	/// <summary>
	/// Indexed [inputId][outputId]. Static tracks hold straight-line distances between connections.
	/// Other tracks only set [0][0], to the dynamic spline length.
	/// </summary>
	private float[][] connectionLengths;

	public TrackBase trackInstance;

	public object userData;

	//-------------------------------------------
	[SerializeField]
	private ResourceMan.Context _themeContext;
	public ResourceMan.Context themeContext { get { return _themeContext; } private set { _themeContext = value; } }

	/// <summary>
	/// Reads through parentPool, so this throws until a pool has been assigned.
	/// </summary>
	public string trackPrefabPath { get { return parentPool.trackPrefabInfo.trackPrefabPath; } }

	//Track layer managers
	private TrackNodeLayerMgr[] layerMgrs = new TrackNodeLayerMgr[kLayerIdMax];

	public float speed;

	public bool isDynamicTrack;

	/// <summary>
	/// Bit values follow LayerMgrId order, so a flags test with 1 &lt;&lt; index selects the
	/// matching manager. All sets bits past the four layers, but loops stop at kLayerIdMax, so the
	/// extra bits are never read.
	/// </summary>
	[System.Flags]
	public enum LayerMgrFlags
	{
		BaseMesh	= 1 << 0,
		Decoration	= 1 << 1,
		LaneItem	= 1 << 2,
		BoostLayer	= 1 << 3,
		All			= 0x7FFF
	}

	public enum LayerMgrId
	{
		BaseMesh	= 0,
		Decoration	= 1,
		LaneItem	= 2,
		BoostLayer	= 3
	}

	//-------------------------------------------
	public void	Initialise(TrackServiceProvider pServiceProvider, TrackNodePool pParentPool, TrackBase pInstance)
	{
		serviceProvider				= pServiceProvider;

		parentPool					= pParentPool;

		trackInstance				= pInstance;

		// One slot per output connection, all empty until ConnectChild fills them.
		childNodes					= new TrackNode[pInstance.outputConnections.Count];

		isDynamicTrack				= pInstance is DynamicTrack;

		//Set transform (reset to zero) and connect to this node
		trackInstance.transform.parent				= this.transform;
		trackInstance.transform.localPosition		= Vector3.zero;
		trackInstance.transform.localScale			= Vector3.one;
		trackInstance.transform.localRotation		= Quaternion.identity;
		trackInstance.parentNode					= this;

		// A track that already has a built instance has it destroyed before BuildInstance runs
		// again.
		if (trackInstance.HasInstance())
		{
			trackInstance.DestroyInstance();
		}

		//Refresh track
		trackInstance.BuildInstance();
		trackInstance.SetSplineAutoRefresh(false);

		// Runs after BuildInstance so the connection positions and rotations read during baking
		// come from the freshly built track.
		BakeConnectionDeltas();
			
		//Initialise layer managers
		for (int i=0; i<layerMgrs.Length; i++)
		{
			// Each manager is named from the enum, for example index 0 gives "LayerMgr:BaseMesh",
			// and becomes a child of this node at zero local offset.
			layerMgrs[i]						= new GameObject("LayerMgr:" + (LayerMgrId)i).AddComponent<TrackNodeLayerMgr>();
			layerMgrs[i].transform.parent		= this.transform;
			layerMgrs[i].transform.localPosition= Vector3.zero;
			layerMgrs[i].transform.localRotation= Quaternion.identity;
			layerMgrs[i].parentNode				= this;
			layerMgrs[i].Initialise(pServiceProvider);
		}
	}

	//-------------------------------------------
	public void AddTrackLayers(float pSpeed, 
						ResourceMan.Context pThemeContext, 
						object pUserData,
						TrackLayerMeta pLaneItemMeta,
						TrackLayerMeta pBaseMeshMeta,
						TrackLayerMeta pBoostLayerMeta = null,
						TrackLayerMeta pDecorationMeta = null,
						int pLaneItemConfigIdx = -1,
						int pBaseMeshConfigIdx = -1,
						int pDecorationConfigIdx = -1,
						int pBoostLayerConfigIdx = -1)
	{
		// Speed and user data are stored here on every call. Each layer is changed only when its
		// meta is non-null. A null meta leaves that manager's current layer as it was, and config
		// indices default to -1.
		speed			= pSpeed;
		themeContext	= pThemeContext;
		userData		= pUserData;

		if (pLaneItemMeta		!= null) { layerMgrs[(int)LayerMgrId.LaneItem	].SetLayer(pLaneItemMeta,	pThemeContext, pLaneItemConfigIdx);		}
		if (pBaseMeshMeta		!= null) { layerMgrs[(int)LayerMgrId.BaseMesh	].SetLayer(pBaseMeshMeta,	pThemeContext, pBaseMeshConfigIdx);		}
		if (pDecorationMeta		!= null) { layerMgrs[(int)LayerMgrId.Decoration	].SetLayer(pDecorationMeta, pThemeContext, pDecorationConfigIdx);	}
		if (pBoostLayerMeta		!= null) { layerMgrs[(int)LayerMgrId.BoostLayer	].SetLayer(pBoostLayerMeta,	pThemeContext, pBoostLayerConfigIdx);	}
	}

	//-------------------------------------------
	public TrackNodeLayerMgr GetLayerMgr(LayerMgrId id)
	{
		// No range check: any id outside 0..3 throws. Managers exist only after Initialise.
		return layerMgrs[(int)id];
	}

	//-------------------------------------------
	public void OnTrackTakenFromPool()
	{
		//Nothing yet
	}

	//-------------------------------------------
	public void OnTrackReturnToToPool()
	{
		for (int i=0; i<layerMgrs.Length; i++)
		{
			// The null guard lets a node that was never initialised be returned to the pool
			// without error.
			if (layerMgrs[i] != null) 
			{
				layerMgrs[i].ClearLayer();
			}
		}

		themeContext	= null;
		userData		= null;
	}

	//-------------------------------------------
	public void ReturnAllViewObjects(LayerMgrFlags pLayers)
	{
		for (int i=0; i<layerMgrs.Length; i++)
		{
			int layerFlag = 1 << i;
			// A layer is skipped unless its bit is set in pLayers and its manager has metadata.
			if ((((int)pLayers) & layerFlag) == layerFlag && layerMgrs[i].layerMeta != null)
			{
				layerMgrs[i].ReturnAllViewObjects();
			}
		}
	}

	//-------------------------------------------
	public void UpdateViewAssetsInRange(float pHugoDistanceToThisTrack, 
										float pObjectRangeAhead, float pObjectRangeBehind, 
										float pAssetRangeAhead, float pAssetRangeBehind, 
										TrackLayer.RangeType pRangeType,
										LayerMgrFlags pUpdateLayers)
	{
		// Distances are measured from this node's start. The node is out of range when its start
		// is more than pObjectRangeAhead ahead, or its end more than pObjectRangeBehind behind.
		// Example with length 10, ahead 50, behind 5: distance -60 is out, 20 is out (20-10=10>5),
		// and 12 is in (2≤5).
		if (pHugoDistanceToThisTrack < -pObjectRangeAhead || pHugoDistanceToThisTrack - GetApproxLength() > pObjectRangeBehind)
		{
			//Node is our of range. Return any active view objects.
			ReturnAllViewObjects(pUpdateLayers);
			return;
		}

		for (int i=0; i<layerMgrs.Length; i++)
		{
			int layerFlag = 1 << i;
			if ((((int)pUpdateLayers) & layerFlag) != layerFlag) continue;

			//Must set all here cos some may change when hugo changes lanes etc 
			if (layerMgrs[i].layerMeta != null)
			{
			//Get our position on our track and ask it to update it's view asset position and rotation
				layerMgrs[i].UpdateViewAssetsInRange(pHugoDistanceToThisTrack, pObjectRangeAhead, pObjectRangeBehind, pAssetRangeAhead, pAssetRangeBehind, pRangeType);
			}
		}
	}

	//-------------------------------------------
	private void UpdateDownTree(float pHugoDistanceToThisTrack, 
								float pObjectRangeAhead, float pObjectRangeBehind, 
								float pAssetRangeAhead, float pAssetRangeBehind, 
								TrackLayer.RangeType pRangeType,
								LayerMgrFlags pUpdateLayers)
	{
		//Update this
		UpdateViewAssetsInRange(pHugoDistanceToThisTrack, pObjectRangeAhead, pObjectRangeBehind, pAssetRangeAhead, pAssetRangeBehind, pRangeType, pUpdateLayers);

		//Now update all children
		float childDist = pHugoDistanceToThisTrack - GetApproxLength();
		for (int i=0; i<childNodes.Length; i++)
		{
			if (childNodes[i])
			{
				childNodes[i].UpdateDownTree(childDist, pObjectRangeAhead, pObjectRangeBehind, pAssetRangeAhead, pAssetRangeBehind, pRangeType, pUpdateLayers);
			}
		}
	}

	//-------------------------------------------
	public void UpdateNodeTree(float pHugoDistanceToThisTrack, 
								float pObjectRangeAhead, float pObjectRangeBehind, 
								float pAssetRangeAhead, float pAssetRangeBehind,
								TrackLayer.RangeType pRangeType = TrackLayer.RangeType.Partial, 
								LayerMgrFlags pUpdateLayers = LayerMgrFlags.All)
	{
		//Now update all nodes from the root node
		float hugorootdist;
		// FindRoot converts the distance to be relative to the root by adding each ancestor's
		// length, so the downward pass can subtract them again.
		TrackNode rootnode = FindRoot(pHugoDistanceToThisTrack, out hugorootdist);
		// Asset ranges are capped by the object ranges. For example, asset ahead 80 with object
		// ahead 50 passes 50.
		rootnode.UpdateDownTree(hugorootdist, pObjectRangeAhead, pObjectRangeBehind, Mathf.Min(pAssetRangeAhead, pObjectRangeAhead), Mathf.Min(pAssetRangeBehind, pObjectRangeBehind), pRangeType, pUpdateLayers);
	}

	//-------------------------------------------
	private void DestroyViewsInRange(float pTrackToHugoDistance, 
									 float pDestroyDistanceAhead, 
									 float pDestroyDistanceBehind, 
									 TrackLayer.RangeType pRangeType,
									 LayerMgrFlags pLayers,
									 TrackNodeLayerMgr.DestroyType pDestroyType)
	{
		for (int i=0; i<layerMgrs.Length; i++)
		{
			// Same bit-per-index selection as the view updates: layer i is acted on only when bit
			// 1 << i is set in pLayers.
			LayerMgrFlags testflag = (LayerMgrFlags)(1 << i);
			if ((pLayers & testflag) != testflag) continue;

			//Must set all here cos some may change when hugo changes lanes etc 
			if (layerMgrs[i].layerMeta != null)
			{
				layerMgrs[i].DestroyViewsInRange(pTrackToHugoDistance, pDestroyDistanceAhead, pDestroyDistanceBehind, pRangeType, pDestroyType);
			}
		}
	}

	//-------------------------------------------
	//Destroy any content in this node in range
	private void DestroyViewsInRangeDownTree(float pTrackToHugoDistance, 
											 float pDestroyDistanceAhead, 
											 float pDestroyDistanceBehind, 
											 TrackLayer.RangeType pRangeType,
											 LayerMgrFlags pLayers,
											 TrackNodeLayerMgr.DestroyType pDestroyType)
	{
		//Update this
		DestroyViewsInRange(pTrackToHugoDistance, pDestroyDistanceAhead, pDestroyDistanceBehind, pRangeType, pLayers, pDestroyType);

		//Now update all children
		float childDist = pTrackToHugoDistance - GetApproxLength();
		for (int i=0; i<childNodes.Length; i++)
		{
			if (childNodes[i])
			{
				childNodes[i].DestroyViewsInRangeDownTree(childDist, pDestroyDistanceAhead, pDestroyDistanceBehind, pRangeType, pLayers, pDestroyType);
			}
		}
	}

	//-------------------------------------------
	//Destroy any content in this node in range
	public void DestroyViewsInRangeFromTreeRoot(float pTrackToHugoDistance, 
											    float pDestroyDistanceAhead, 
											    float pDestroyDistanceBehind, 
											    TrackLayer.RangeType pRangeType,
											    LayerMgrFlags pLayers,
												TrackNodeLayerMgr.DestroyType pDestroyType)
	{
		//Now update all nodes from the root node
		float hugorootdist;
		// The destroy pass starts from the root so every node in the connected tree is visited,
		// not just this node and its descendants.
		TrackNode rootnode = FindRoot(pTrackToHugoDistance, out hugorootdist);
		rootnode.DestroyViewsInRangeDownTree(hugorootdist, pDestroyDistanceAhead, pDestroyDistanceBehind, pRangeType, pLayers, pDestroyType);
	}

	//-------------------------------------------
	public float GetApproximateTravelInTrack(Vector3 pPos)
	{
		if (isDynamicTrack)
		{
			DynamicTrack dt		= (DynamicTrack)trackInstance;
			// Dynamic tracks measure travel on the cached bake of their first alignment spline.
			// The value returned is whatever GetNearestPointOnApproximation writes out for the
			// nearest point.
			ICurvyBaked bs		= dt.GetCachedSpline((CurvySpline)dt.alignmentSplines[0]);

			float d;
			bs.GetNearestPointOnApproximation(pPos, out d);

			return d;

		}
		else
		{
			// Static tracks map the point's local z into the track's bounds and clamp it to 0..1.
			// Example: bounds min.z -5 and size.z 10 with local z 0 give 0.5, and points outside
			// the bounds give 0 or 1.
			return Mathf.Clamp01((trackInstance.transform.InverseTransformPoint(pPos).z-trackInstance.localBounds.min.z)/trackInstance.localBounds.size.z);
		}
	}

	//-------------------------------------------
	public float GetApproximateLengthFromTravelInTrack(float pTravelT)
	{
		if (isDynamicTrack)
		{
			DynamicTrack dt		= (DynamicTrack)trackInstance;
			ICurvyBaked bs		= dt.GetCachedSpline((CurvySpline)dt.alignmentSplines[0]);

			// The dynamic case converts the spline TF value to a distance along the same cached
			// spline used by GetApproximateTravelInTrack.
			return bs.TFToDistance(pTravelT);
		}
		else
		{
			// Static travel is clamped to 0..1 and scaled by the bounds depth. Example: 0.5 on a
			// 10-long track gives 5, and 1.7 gives 10.
			return Mathf.Clamp01(pTravelT) * GetApproxLength();
		}
	}

	/// <summary>
	/// Returns the first filled output slot in output-id order, or null when the node has no
	/// children.
	/// </summary>
	public TrackNode GetAnyChildNode()
	{
		for (int it = 0; it < childNodes.Length; ++it)
		{
			if (childNodes[it] != null)
			{
				return childNodes[it];
			}
		}

		return null;
	}

	//-------------------------------------------
	public float GetApproxLength()
	{
		if (isDynamicTrack)
		{
			DynamicTrack dt = (DynamicTrack)trackInstance;

			return dt.dynamicPath.Length;
		}
		else
			return trackInstance.localBounds.size.z;
	}

	//-------------------------------------------
	public void BakeConnectionDeltas()
	{
		int inCount  = trackInstance.inputConnections.Count;
		int outCount = trackInstance.outputConnections.Count;

		//Connections sometimes have different X and Y sizes (and some also have 3D component too ATM z,x)
		connectionDeltaRotations = new Quaternion[inCount][];
		connectionDeltaPositions = new Vector3[inCount][];

		//Static track has a connection "length" so we need this
		//Outputs can have a length (all nodes - used only for static though)
		connectionLengths = new float[inCount][];
		bool isStaticTrack = trackInstance is StaticTrack;

		for (int inId=0; inId<inCount; inId++)
		{
			connectionDeltaRotations[inId]	= new Quaternion[outCount];
			connectionDeltaPositions[inId]	= new Vector3[outCount];
			connectionLengths[inId]			= new float[outCount];

			for (int outId=0; outId<outCount; outId++)
			{
				//Get input pos/rot of a with output pos/rot of b
				Vector3 inPos;
				Vector3 outPos;
				Quaternion inRot;
				Quaternion outRot;

				trackInstance.GetConnectionPosRot(TrackConnectionDirection.Input, inId, out inPos, out inRot);
				trackInstance.GetConnectionPosRot(TrackConnectionDirection.Output, outId, out outPos, out outRot);

				// Relative rotation taking the input connection's rotation to the output's: inRot
				// * aToB equals outRot.
				Quaternion aToB = Quaternion.Inverse(inRot) * outRot;

				connectionDeltaRotations[inId][outId] = aToB;
				connectionDeltaPositions[inId][outId] = outPos - inPos;

				if (isStaticTrack)
				{
					connectionLengths[inId][outId] = connectionDeltaPositions[inId][outId].magnitude;
				}
			}
		}

		if (!isStaticTrack)
		{
			DynamicTrack dt = (DynamicTrack)trackInstance;

			CurvySpline cs = dt.dynamicPath;

			// Only the first input/output pair gets a length for dynamic tracks, taken from the
			// whole dynamic path.
			connectionLengths[0][0] = cs.Length;
		}
	}

	//-------------------------------------------
	public float GetConnectionLength(int pInputId, int pOutputId)
	{
		// Indices are not checked and must be in range of the baked input and output counts.
		return connectionLengths[pInputId][pOutputId];
	}

	//-------------------------------------------
	public int GetOutputIdOfChild(TrackNode pChild)
	{
		// Returns the output slot holding pChild, or -1 when pChild is not a direct child.
		for (int i=0; i<childNodes.Length; i++)
		{
			if (childNodes[i] == pChild)
			{
				return i;
			}
		}

		return -1;
	}

	//-------------------------------------------
	public void ConnectChild(TrackNode childNode, int outputId, int childTrackInputId, Vector3 trackOffset)
	{
		childNodes[outputId]		= childNode;
		childNode.parentNode		= this;

		Vector3 pos;
		Quaternion rot;

		trackInstance.GetConnectionPosRot(TrackConnectionDirection.Output, outputId, out pos, out rot);
		// m1 is this track's output connection frame, and m2 is the child track's input connection
		// frame.
		Matrix4x4 m1 = Matrix4x4.TRS(pos, rot, Vector3.one);

		childNode.trackInstance.GetConnectionPosRot(TrackConnectionDirection.Input, childTrackInputId, out pos, out rot);
		Matrix4x4 m2 = Matrix4x4.TRS(pos, rot, Vector3.one);

		// m3 maps a point expressed relative to the child's input connection onto this node's
		// output connection. Applying it to the child's transform brings the child's input onto
		// this output.
		Matrix4x4 m3 = m1 * m2.inverse;

		Transform t = childNode.transform;
			
		t.position = m3.MultiplyPoint(t.position + trackOffset);
		// Rotation is composed on the left so the child keeps its own orientation relative to its
		// input connection.
		t.rotation = m3.GetRotation() * t.rotation;

		//Connect track after transform moved
		trackInstance.ConnectOutput(outputId, childNode.trackInstance, childTrackInputId);
	
		//Call this after movement has been done
		childNode.FinaliseNodeMovement();
	}

	//-------------------------------------------
	public void FinaliseNodeMovement()
	{
		//Recalculate length?
		trackInstance.OnTrackMoveCompleted();
	}

	//-------------------------------------------
	public void Disconnect()
	{
		// Unlinks from the parent's slot first, then empties every own output slot. Former
		// children keep their own subtrees and become roots of separate trees.
		if (parentNode)
		{
			parentNode.DisconnectChild(this);
		}

		for (int i=0; i<childNodes.Length; i++)
		{
			if (childNodes[i] != null)
			{
				childNodes[i].parentNode	= null;
				childNodes[i]				= null;
			}
		}

		trackInstance.DisconnectAll();
	}

	//-------------------------------------------
	protected void DisconnectChild(TrackNode child)
	{
		for (int i=0; i<childNodes.Length; i++)
		{
			if (childNodes[i] == child)
			{
				childNodes[i].parentNode	= null;
				childNodes[i]				= null;
				break;
			}
		}
	}

	//-------------------------------------------
	public TrackNode FindRoot()
	{
		TrackNode self = this;

		while (true)
		{
			//If there is no parent then return this node as the root node
			if (self.parentNode == null) return self;

			//Else try the parent
			self = self.parentNode;
		}
	}

	public TrackNode FindRoot(float pHugoDistanceToThisTrack, out float pHugoDistanceToRoot)
	{
		pHugoDistanceToRoot = pHugoDistanceToThisTrack;
		TrackNode self		= this;

		while (self.parentNode != null) 	
		{
			// Each ancestor's full length is added, so the result is the distance measured from
			// the root's start. Example: 3 on a node whose parent and grandparent are 10 and 20
			// long gives 33.
			pHugoDistanceToRoot += self.parentNode.GetApproxLength();
			self = self.parentNode;
		}

		return self;
	}

	//-------------------------------------------
	public interface IEvaluator<T>
	{
		bool Evaluate(T value);
	}

	/// <summary>
	/// Matches a node whose trackInstance is the target. Reset stores the target and returns the
	/// same object so it can be passed straight to a search.
	/// </summary>
	private class EvaluateIsTrackBase : IEvaluator<TrackNode>
	{
		public TrackBase target;

		public EvaluateIsTrackBase Reset(TrackBase track)
		{
			target = track;
			return this;
		}

		public bool Evaluate(TrackNode node)
		{
			return target == node.trackInstance;
		}
	}

	/// <summary>
	/// Matches a node with at least one empty output slot. A node with zero outputs never matches.
	/// </summary>
	private class EvaluateHasEmptyOutputs : IEvaluator<TrackNode>
	{
		public bool Evaluate(TrackNode node)
		{
			for (int i = 0; i < node.childNodes.Length; ++i)
			{
				if (node.childNodes[i] == null)
				{
					return true;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Shared across all nodes. FindNodeWithTrack overwrites the target on each call, so
	/// overlapping searches would see each other's target.
	/// </summary>
	private static EvaluateIsTrackBase evaluatorIsTrackBase = new EvaluateIsTrackBase();
	private static EvaluateHasEmptyOutputs evaluatorHasEmptyOutputs = new EvaluateHasEmptyOutputs();

	//Root is first node in tree
	public TrackNode FindNode(TrackNode.IEvaluator<TrackNode> func)
	{
		TrackNode self = FindRoot();

		if (func.Evaluate(self))
		{
			return self;
		}

		//then hierarchy down
		return self.FindNodeInDescendants(func);
	}

	//-------------------------------------------
	public TrackNode FindNodeInDescendants (TrackNode.IEvaluator<TrackNode> func)
	{
		// All direct children are tested before any of them is recursed into, so shallower matches
		// under the same parent win over deeper ones.
		for (int i=0; i<childNodes.Length; i++)
		{
			if (childNodes[i] == null)
			{
				continue;
			}

			if (func.Evaluate(childNodes[i]))
			{
				return childNodes[i];
			}
		} 
		for (int i=0; i<childNodes.Length; i++)
		{
			if (childNodes[i] == null)
			{
				continue;
			}

			TrackNode foundnode = childNodes[i].FindNodeInDescendants(func);
			if (foundnode != null)
			{
				return foundnode;
			}
		}

		return null;
	}

	/// <summary>
	/// Collects the root and every node under it except this node and its own subtree, so sibling
	/// branches are included too. When this node is the root, prev is returned unchanged. Results
	/// are appended to the given list.
	/// </summary>
	public List<TrackNode> FindAllPrevious(ref List<TrackNode> prev)
	{
		TrackNode self = FindRoot();

		if (self != this)
		{
			prev.Add(self);
			self.FindAllDescendants(ref prev, this);
		}

		return prev;
	}

	/// <summary>
	/// Depth-first, parent before its children. A child equal to exclude is skipped together with
	/// its whole subtree.
	/// </summary>
	public void FindAllDescendants(ref List<TrackNode> outChildNodes, TrackNode exclude = null)
	{
		for (int i = 0; i < childNodes.Length; ++i)
		{
			if (childNodes[i] != null && childNodes[i] != exclude)
			{
				outChildNodes.Add(childNodes[i]);
				childNodes[i].FindAllDescendants(ref outChildNodes, exclude);
			}
		}
	}

	//-------------------------------------------
	public void FindNodesInDescendants(ref List<TrackNode> found, TrackNode.IEvaluator<TrackNode> func)
	{
		for (int i = 0; i < childNodes.Length; ++i)
		{
			if (childNodes[i] == null)
			{
				continue;
			}

			if (func.Evaluate(childNodes[i]))
			{
				found.Add(childNodes[i]);
			}
		}
		for (int i = 0; i < childNodes.Length; ++i)
		{
			if (childNodes[i] == null)
			{
				continue;
			}
			childNodes[i].FindNodesInDescendants(ref found, func);
		}
	}

	//-------------------------------------------
	public int FindMaxDepth(int currentDepth)
	{
		currentDepth++;
		int maxDepth = currentDepth;
		for (int i = 0; i < childNodes.Length; ++i)
		{
			if (childNodes[i] == null)
			{
				continue;
			}

			maxDepth = Mathf.Max(maxDepth, childNodes[i].FindMaxDepth(currentDepth));
		}
		return maxDepth;
	}

	public TrackNode FindNodeWithTrack(TrackBase track)
	{
		// Resets the shared evaluator with this track, then searches from the root of this node's
		// tree.
		return FindNode(evaluatorIsTrackBase.Reset(track));
	}

	/// <summary>
	/// Adds this node, then all of its descendants, that have at least one empty output slot. Nodes
	/// without outputs are not added.
	/// </summary>
	public void FindTips(ref List<TrackNode> nodes)
	{
		// can't be sure that the root node is 'a tip' per se
		if (evaluatorHasEmptyOutputs.Evaluate(this))
		{
			nodes.Add(this);
		}

		// check all the childrenm accumulating those who have gaps in their output
		FindNodesInDescendants(ref nodes, evaluatorHasEmptyOutputs);
	}
}

/// <summary>
/// Serializable pair of a theme descriptor and a transition effect name.
/// </summary>
[System.Serializable]
public class EndlessTrackNodeData
{
	public EndlessThemeDescriptor themeDescriptor;
	public string renderTransitionEffectName;
}
