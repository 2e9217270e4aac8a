/*
 * Holds a track layer's speed-range configurations and the track object data under it, and ties
 * them together through per-object bitmasks in which bit i stands for configuration i. Adding,
 * removing and swapping configurations rewrites those bitmasks and the visualisation mask so every
 * object stays attached to the same configurations. The layer keeps local-space baked copies of
 * its reference track's splines, keyed by spline name. That cache is rebuilt when the reference
 * track is set in edit mode and dropped when the dynamic length changes. On top of this it
 * computes asset and view-type counts for pooling, mirrors mirrorable configurations into new ones
 * by duplicating objects in a coroutine, and validates speed coverage, chicane naming rules and
 * per-theme asset presence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EasyPool2;
using ResourceMan;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

[ExecuteInEditMode]
public partial class TrackLayer : MonoBehaviour, ValidationUtility.IValidatable
{
  public const float speedRangeSliderMax = 18f;


  /// <summary>
  /// Only SetRefTrack writes this. A non-null track must pass ValidateSetupForReference first, and
  /// each assignment rebuilds or drops the spline cache.
  /// </summary>
  [SerializeField] [HideInInspector] private TrackRefBase _refTrack;

  /// <summary>
  /// List position is meaningful: index i matches bit 1 &lt;&lt; i in every object's activeConfigs
  /// and in visualisationConfigMask. Reorder only through SwapConfiguration or RemoveConfiguration,
  /// or objects end up attached to the wrong configuration.
  /// </summary>
  [SerializeField] private List<Configuration> configurations = new List<Configuration>();

  [HideInInspector] public bool hideGizmos;


  /// <summary>
  /// Bitmask of configurations being visualised. It is not serialized, so it starts at 0, and with
  /// 0 GetFirstActiveConfiguration returns null. CycleConfiguration reduces it to a single bit, and
  /// SwapConfiguration keeps its bits aligned with the list.
  /// </summary>
  [NonSerialized] public int visualisationConfigMask;
  public          DecorationLevel visualisationQuality;

  [SerializeField, Multiline] private string notes;

  /// <summary>
  /// Read by MeetsLayerRequirements, which needs any overlap, and by HasCategories, which needs
  /// every bit.
  /// </summary>
  [HideInInspector] public LayerCategory categoryFlags;
  /// <summary>
  /// ValidateForThemes skips any context that has an entry listed here.
  /// </summary>
  [ResManThemePopup]            public   string[] excludeThemes;
  /// <summary>
  /// When non-empty, ValidateForThemes skips contexts that share none of these entries.
  /// </summary>
  [ResManThemePopup]            public   string[] requiredThemes;
  //this above means something different to visualisationThemeContext - this is the type of track this layer is designed to pair with, versus what used to pair with that track type, providing the visualisation

  [FormerlySerializedAs("visualisationThemeName")]
  [SerializeField] private string visualisationThemeIdentifier;
  /// <summary>
  /// A non-null, non-empty override takes priority over visualisationThemeIdentifier in
  /// visualisationThemeContext.
  /// </summary>
  public                   ResourceMan.Context visualisationThemeOverride;

  /// <summary>
  /// Cache behind trackObjects, which finds or creates the child when this is null.
  /// </summary>
  [HideInInspector, SerializeField] private Transform _trackObjects;
  /// <summary>
  /// Straight length along local +Z used for dynamic reference tracks, both in the baked splines
  /// and in the gizmo line.
  /// </summary>
  [HideInInspector, SerializeField] private int _dynamicLength = 50;
  [HideInInspector]                 public  bool showPipeBend;
  [HideInInspector]                 public  DeformToSpline.Mode dynamicFillMode = DeformToSpline.Mode.OnceNoScale;

  /// <summary>
  /// Baked splines in refTrack local space, keyed by spline name. Null means never built or
  /// invalidated. At play time SetRefTrack only clears it and does not rebuild it.
  /// </summary>
  [NonSerialized] public Dictionary<string, ICurvyBaked> cachedLocalSplines;


  public enum FillMode
  {
    RepeatAndScale,
    FillOnceNoScale,
    ScaleToFill
  }

  public TrackRefBase refTrack
  {
    get { return _refTrack; }
  }

  public int configurationCount
  {
    get { return configurations.Count; }
  }

  /// <summary>
  /// Bounds are inclusive, and configurations marked ignore still count here, unlike in
  /// RunValidation.
  /// </summary>
  public bool HasConfigurationsForSpeed(float pSpeed)
  {
    for (int i = 0; i < configurations.Count; ++i)
    {
      if (configurations[i].IsSpeedInRange(pSpeed)) return true;
    }
    return false;
  }

  /// <summary>
  /// A zero mask imposes no constraint. Require passes when any one of its bits is present, so
  /// require = A|B with categoryFlags = B passes. Exclude fails when any one of its bits is
  /// present.
  /// </summary>
  public bool MeetsLayerRequirements(LayerCategory pLayerCatsRequire, LayerCategory pLayerCatsExclude)
  {
    // Is this layer a valid candidate given the emphasis (forced or not forced) and case requirements?
    if (pLayerCatsRequire != 0 && (pLayerCatsRequire & categoryFlags) == 0) return false;
    if (pLayerCatsExclude != 0 && (pLayerCatsExclude & categoryFlags) != 0) return false;
    return true;
  }

  /// <summary>
  /// Every bit of pCat must be set, unlike the any-bit test in MeetsLayerRequirements. A pCat of 0
  /// returns true.
  /// </summary>
  public bool HasCategories(LayerCategory pCat)
  {
    return (categoryFlags & pCat) == pCat;
  }

  /// <summary>
  /// No bounds check is made, so an out-of-range index makes the List indexer throw
  /// ArgumentOutOfRangeException.
  /// </summary>
  public Configuration GetConfiguration(int pConfigurationIdx)
  {
    return configurations[pConfigurationIdx];
  }

  public Configuration GetFirstActiveConfiguration()
  {
    return GetFirstActiveConfiguration(visualisationConfigMask);
  }

  /// <summary>
  /// Returns the configuration with the lowest set bit, and bits at or above configurationCount are
  /// ignored. For example, mask 0b0110 returns configurations[1].
  /// </summary>
  public Configuration GetFirstActiveConfiguration(int pConfigurationMask)
  {
    for (int i = 0; i < configurationCount; ++i)
    {
      int bit = 1 << i;
      if ((bit & pConfigurationMask) != 0) return configurations[i];
    }

    return null;
  }

  /// <summary>
  /// Same scan as above, returning the index instead. It returns -1 when the mask has no bit below
  /// configurationCount, including mask 0.
  /// </summary>
  public int GetFirstActiveConfigurationIdx(int pConfigurationMask)
  {
    for (int i = 0; i < configurationCount; ++i)
    {
      int bit = 1 << i;
      if ((bit & pConfigurationMask) != 0) return i;
    }
    return -1;
  }


  /// <summary>
  /// New configurations cover 0 to 100 because minSpeed is left at 0. The entry is appended and
  /// then moved down to pIndex by adjacent swaps. For example, with three configurations and pIndex
  /// 1, it is appended at 3 and swapped (3,2) then (2,1). Objects that were on configurations 1 and
  /// 2 move to bits 2 and 3, and the method returns 1.
  /// </summary>
  public int AddConfiguration(string pName, int pIndex = -1)
  {
    Configuration newConfig = new Configuration();
    newConfig.name     = pName;
    newConfig.maxSpeed = 100f;
    configurations.Add(newConfig);

    // Check if it should be inserted somewhere else.
    if (pIndex == -1) pIndex = configurations.Count - 1;
    // Each SwapConfiguration also swaps the matching bits on all objects and in
    // visualisationConfigMask, so masks stay aligned after every step.
    for (int i = configurationCount - 1; i > pIndex; --i) SwapConfiguration(i, i - 1);

    return pIndex;
  }

  /// <summary>
  /// Renumbers activeConfigs on every ITrackObjectData anywhere under this GameObject, not only
  /// under trackObjects, so every bit above the removed index moves down by one.
  /// </summary>
  public void RemoveConfiguration(int pConfigurationIdx)
  {
    configurations.RemoveAt(pConfigurationIdx);

    // Find all existing track objects in the layer and shuffle all objects that use configurations higher than pConfigurationIdx down one place.
    ITrackObjectData[] data = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectData>(gameObject);

    // Create a flag that will catch all configurations above pConfigurationIdx (so 1 << (pConfigurationIdx+1)) to -1
    int flag = 0xFFFF;
    // flag starts with bits 0–15 set, and this loop clears bits 0 through pConfigurationIdx. For
    // index 1, 0xFFFF becomes 0xFFFC, which selects only the bits above the removed configuration.
    for (int i = 0; i <= pConfigurationIdx; ++i)
    {
      flag &= ~(1 << (i & 0x1F));
    }

    for (int i = 0; i < data.Length; ++i)
    {
      // Worked example with index 1 and flag 0xFFFC: activeConfigs 0b1011 gives higherBits
      // (0b1000) >> 1 = 0b0100. The two clears leave 0b0001, and the OR gives 0b0101, so old
      // configs 0 and 3 become 0 and 2. Bits 16 and up, including the marker bit 30 set below, lie
      // outside flag and are not shifted.
      int higherBits = (data[i].activeConfigs & flag) >> 1;
      // Basically,
      // Clear everything above pConfigurationIdx
      data[i].activeConfigs &= ~flag;
      // Set pConfigurationIdx to 0 (just to be safe)
      data[i].activeConfigs &= ~(1 << (pConfigurationIdx & 0x1F));
      // Bring back everything that was above pConfigurationIdx down one place.
      data[i].activeConfigs |= higherBits;

      // Mark them as having been modified.
      data[i].activeConfigs |= 1 << 30;
    }
  }

  /// <summary>
  /// Swaps the list entries and the two matching bits on every object under this GameObject and in
  /// visualisationConfigMask, so objects stay with the same Configuration instance. Swapping an
  /// index with itself changes nothing.
  /// </summary>
  public void SwapConfiguration(int pConfigIdxA, int pConfigIdxB)
  {
    Configuration cache = configurations[pConfigIdxA];
    configurations[pConfigIdxA] = configurations[pConfigIdxB];
    configurations[pConfigIdxB] = cache;

    ITrackObjectData[] data = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectData>(gameObject);
    for (int i = 0; i < data.Length; ++i)
    {
      data[i].activeConfigs = SwapBit(data[i].activeConfigs, pConfigIdxA, pConfigIdxB);
    }

    // Now fix the viz overrides configuration info(!!)
    visualisationConfigMask = SwapBit(visualisationConfigMask, pConfigIdxA, pConfigIdxB);
  }

  /// <summary>
  /// With mask 0 the first-index lookup gives -1, which increments to 0, so cycling starts at the
  /// first configuration. With three configurations and mask 0b100, index 2 becomes 3, wraps to 0,
  /// and the mask becomes 1. A multi-bit mask collapses to one bit.
  /// </summary>
  public void CycleConfiguration()
  {
    if (configurationCount == 0) return;
    int index = GetFirstActiveConfigurationIdx(visualisationConfigMask);
    index++;
    if (index >= configurationCount) index = 0;
    visualisationConfigMask = 1 << index;
  }

  /// <summary>
  /// Both bits are read from the original pValue, so writing one does not disturb the other. For
  /// example, pValue 0b01 with A = 0 and B = 1 gives 0b10. Equal A and B returns the value
  /// unchanged.
  /// </summary>
  private int SwapBit(int pValue, int pBitA, int pBitB)
  {
    int BitA = 1 << pBitA;
    int BitB = 1 << pBitB;
    int r    = pValue;
    if ((pValue & BitA) != 0) r |= BitB;
    else r &= ~BitB;
    if ((pValue & BitB) != 0) r |= BitA;
    else r &= ~BitA;
    return r;
  }

  /// <summary>
  /// A non-null track that fails validation returns early, leaving the previous reference and cache
  /// in place. Null is accepted. In edit mode the cache is rebuilt at once, and BuildCachedSplines
  /// sets it to null when the reference is null.
  /// </summary>
  public void SetRefTrack(TrackRefBase track)
  {
    if (track != null)
    {
      if (!track.ValidateSetupForReference()) return;
    }

    _refTrack = track;
    if (Application.isPlaying) cachedLocalSplines = null;
    else
    {
      BuildCachedSplines();
    }
  }

  /// <summary>
  /// False when refTrack is null, because the is test fails on null.
  /// </summary>
  public bool isRefTrackDynamic
  {
    get { return refTrack is DynamicTrackRef; }
  }

  /// <summary>
  /// The setter only acts on a real change, and it sets the cache to null without rebuilding it.
  /// FindCachedLocalSpline therefore returns null until BuildCachedSplines runs again.
  /// </summary>
  public int dynamicLength
  {
    get { return _dynamicLength; }
    set
    {
      if (value != _dynamicLength)
      {
        _dynamicLength      = value;
        this.cachedLocalSplines = null;
      }
    }
  }

  /// <summary>
  /// This decides the material theme that data objects in this layer will use
  /// </summary>
  public ResourceMan.Context visualisationThemeContext
  {
    // Resolution order: a non-empty override first, then a lookup of the identifier in the active
    // theme package, then null. An empty override falls through to the identifier. The lookup runs
    // again on every read of this property.
    get
    {
      // if theme override is set then use it:
      if (visualisationThemeOverride != null && visualisationThemeOverride.count > 0)
        return visualisationThemeOverride;
      // Else use the theme name to get a context.
      if (visualisationThemeIdentifier != null)
        return StaticTrackServiceProvider.Get().gameController.GetActiveThemePackage().FindTrackLayerVisualisation(visualisationThemeIdentifier);
      return null;
    }
  }

  /// <summary>
  /// Valid only when the context is neither null nor empty and none of its entries is null or
  /// empty.
  /// </summary>
  public bool IsVisualisationThemeContextValid()
  {
    if (ResourceMan.Context.IsNullOrEmpty(visualisationThemeContext))
    {
      return false;
    }
    // Each read of visualisationThemeContext in this loop re-evaluates the getter, including the
    // theme package lookup when no override is set.
    for (int i = 0, iMax = visualisationThemeContext.count; i < iMax; ++i)
    {
      if (String.IsNullOrEmpty(visualisationThemeContext[i]))
      {
        return false;
      }
    }
    return true;
  }

  /// <summary>
  /// Reading this can create a "Track Objects" child in the scene as a side effect. The result is
  /// cached in the serialized field.
  /// </summary>
  public Transform trackObjects
  {
    get
    {
      if (_trackObjects == null)
      {
        _trackObjects = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(transform, "Track Objects");
      }
      return _trackObjects;
    }
  }

  /// <summary>
  /// Collects only from under trackObjects. Dynamic layers sort in place by layerSplineDist with
  /// Array.Sort, which is not stable. Other layers sort by world distance from this layer's origin
  /// using OrderBy, which is stable.
  /// </summary>
  public ITrackObjectData[] GetAllTrackData(bool pSorted)
  {
    ITrackObjectData[] pDataCollection = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectData>(trackObjects.gameObject);
    if (pSorted)
    {
      bool lIsDynamic = this.refTrack is DynamicTrackRef;
      if (lIsDynamic)
      {
        Array.Sort(pDataCollection, delegate(ITrackObjectData x, ITrackObjectData y) { return x.layerSplineDist.CompareTo(y.layerSplineDist); });
      }
      else
      {
        pDataCollection = pDataCollection.OrderBy((ITrackObjectData d) => Vector3.Distance(d.transform.position, this.transform.position)).ToArray();
      }
    }
    return pDataCollection;
  }
  
  /// <summary>
  /// After the factory adds the view, the data object is moved under trackObjects and given a zero
  /// local position and identity rotation, so it sits at the layer origin.
  /// </summary>
  public ITrackObjectLayerView AddLayerViewForData(ITrackObjectData data)
  {
    ITrackObjectLayerView view = TrackObjectLayerViewFactory.Instance.AddViewForData(data.gameObject, data);
    data.transform.parent        = trackObjects;
    data.transform.localPosition = Vector3.zero;
    data.transform.localRotation = Quaternion.identity;
    return view;
  }

  /// <summary>
  /// A non-dynamic reference needs at least one input, and both branches need refTrack to be set.
  /// </summary>
  public string GetDefaultSpline()
  {
    if (this.refTrack is DynamicTrackRef)
      return ((DynamicTrackRef)this.refTrack).alignmentSpline.name;

    return this.refTrack.inputs[0].alignmentSplineCP.Spline.name;
  }
  
  /// <summary>
  /// Converts a level to its single flag bit, so level n becomes 1 &lt;&lt; n. For example, level 2
  /// gives flag 4.
  /// </summary>
  public static bool IsTrackDataActive(ITrackObjectData pData, int pLayerConfigFlags, DecorationLevel pDecorationLevel)
  {
    return IsTrackDataActive(pData, pLayerConfigFlags, (DecorationLevelFlags)(1 << (int)pDecorationLevel));
  }

  /// <summary>
  /// The object passes only if it shares a configuration bit and a quality bit with the masks and
  /// its own activeSelf is true. Parent activity is not checked.
  /// </summary>
  public static bool IsTrackDataActive(ITrackObjectData pData, int pLayerConfigFlags, DecorationLevelFlags pDecorationLevelFlag)
  {
    // To be visible, track data object must have at least one of the relevant configs set
    if ((pData.activeConfigs & pLayerConfigFlags) == 0) return false;

    // To be visible, track data object must have at least one of the decoration levels set
    if ((pData.activeQualityFlags & pDecorationLevelFlag) == 0) return false;

    if (pData.gameObject.activeSelf == false) return false;

    return true;
  }
  
  /// <summary>
  /// Copies the connected splines into a list of the base type. The list is empty when refTrack is
  /// unset.
  /// </summary>
  public List<CurvySpline> GetAllSplines()
  {
    List<CurvySpline> output = new List<CurvySpline>();

    if (refTrack)
    {
      List<TrackRefSpline> toShow = new List<TrackRefSpline>();
      refTrack.FindAllConnectedSplines(ref toShow, true);

      for (int i = 0, iMax = toShow.Count; i < iMax; ++i)
      {
        output.Add(toShow[i]);
      }
    }

    return output;
  }

  /// <summary>
  /// Same as GetAllSplines but gathers lane splines through FindConnectedLaneSplines.
  /// </summary>
  public List<CurvySpline> GetAllLaneSplines()
  {
    List<CurvySpline> output = new List<CurvySpline>();

    if (refTrack)
    {
      List<TrackRefSpline> toShow = new List<TrackRefSpline>();
      refTrack.FindConnectedLaneSplines(ref toShow, true);
      
      for (int i = 0, iMax = toShow.Count; i < iMax; ++i)
      {
        output.Add(toShow[i]);
      }
    }

    return output;
  }

  /// <summary>
  /// Returns null, without throwing, for an unbuilt cache, an empty name or an unknown name.
  /// </summary>
  public ICurvyBaked FindCachedLocalSpline(string splineName)
  {
    ICurvyBaked ret;
    if (cachedLocalSplines != null && !String.IsNullOrEmpty(splineName) && cachedLocalSplines.TryGetValue(splineName, out ret))
      return ret;
    else
      return null;
  }

  /// <summary>
  /// Returns null without calling ResMan when the theme context fails
  /// IsVisualisationThemeContextValid.
  /// </summary>
  public T LoadThemedPrefab<T>(string pResManPath) where T : Object
  {
    if (IsVisualisationThemeContextValid())
    {
      return ResourceMan.ResMan.Instance.LoadObjectWithContext<T>(visualisationThemeContext, pResManPath);
    }
    return null;
  }

  public void BuildCachedSplines()
  {
    // Build our set of track splines, but convert them all to local space...
    if (this.refTrack == null)
    {
      cachedLocalSplines = null;
      return;
    }
    if (cachedLocalSplines == null) cachedLocalSplines = new Dictionary<string, ICurvyBaked>();
    else                       cachedLocalSplines.Clear();
    // Passed only to the non-dynamic bake below.
    int smoothTolerance = 1000;

    if (this.refTrack is DynamicTrackRef)
    {
      List<TrackRefSpline> splines = new List<TrackRefSpline>();
      refTrack.FindAllConnectedSplines(ref splines);

      ICurvyBaked output = CurvyBakedFactory.Create(new Vector3[] { new Vector3(0, 0, 0), new Vector3(0, 0, dynamicLength) }, null, 20);

      for (int i = 0, max = splines.Count; i < max; ++i)
      {
        if (this.cachedLocalSplines.ContainsKey(splines[i].name))
        {
          Debug.LogError("Did not expect splines with duplicate names:" + splines[i].name + " in refTrack:" + refTrack.name, refTrack.gameObject);
          continue;
        }
        splines[i].RefreshImmediately();

        Transform last  = splines[i].GetFirstControlPoint().transform;
        // The first control point's world pose is moved into refTrack local space. The rotation
        // uses only the inverse of refTrack's rotation.
        var       pos   = refTrack.transform.InverseTransformPoint(last.position);
        var       rot   = Quaternion.Inverse(refTrack.transform.rotation) * last.rotation;
        // The extrusion always runs along local +Z from pos, not along rot's forward, with rot at
        // both ends. For example, pos (2,0,5) with length 50 ends at (2,0,55).
        var       _extr = CurvyBakedFactory.Create(new[] { pos, pos + new Vector3(0, 0, dynamicLength) }, new[] { rot, rot }, 1);
        _extr.ShowControlPoints = _extr.ShowApproximation = _extr.ShowOrientation = _extr.ShowTangents = false;

        this.cachedLocalSplines.Add(splines[i].name, _extr);
      }
    }
    else
    {
      List<TrackRefSpline> splines = new List<TrackRefSpline>();
      refTrack.FindAllConnectedSplines(ref splines);
      for (int i = 0; i < splines.Count; ++i)
      {
        if (this.cachedLocalSplines.ContainsKey(splines[i].name))
        {
          Debug.LogError("Did not expect splines with duplicate names:" + splines[i].name + " in refTrack:" + refTrack.name, refTrack.gameObject);
          continue;
        }
        splines[i].RefreshImmediately();
        ICurvyBaked output = CurvyBakedFactory.Create(splines[i], refTrack.transform.worldToLocalMatrix, smoothTolerance);
        output.ShowControlPoints = output.ShowApproximation = output.ShowOrientation = output.ShowTangents = false;

        this.cachedLocalSplines.Add(splines[i].name, output);
      }
    }
  }

  /// <summary>
  /// Unity calls both this and OnDrawGizmos for a selected object, so a selected layer is drawn
  /// twice, once with selected true.
  /// </summary>
  public void OnDrawGizmosSelected()
  {
    DrawGizmos(true);
  }

  public void OnDrawGizmos()
  {
    DrawGizmos(false);
  }

  /// <summary>
  /// Uses this layer's localToWorldMatrix, so splines cached in refTrack local space are drawn
  /// relative to the layer transform. Gizmos.matrix is left set when the method returns.
  /// </summary>
  public void DrawGizmos(bool selected)
  {
    if (refTrack)
    {
      Gizmos.color  = Color.red;
      Gizmos.matrix = transform.localToWorldMatrix;

      if (this.refTrack is DynamicTrackRef)
      {
        Gizmos.DrawLine(Vector3.zero, new Vector3(0, 0, this.dynamicLength));
      }

      if (this.cachedLocalSplines != null)
      {
        foreach (var kvp in this.cachedLocalSplines)
        {
          kvp.Value.DrawGizmos(selected, Color.green);
        }
      }
    }
  }

  /// <summary>
  /// Draws a polyline through consecutive points, and draws nothing when there are fewer than two.
  /// </summary>
  public static void GizmosDrawLine(IList<Vector3> pPoints)
  {
    for (int i = 1; i < pPoints.Count; ++i)
    {
      Gizmos.DrawLine(pPoints[i - 1], pPoints[i]);
    }
  }

  public static void DrawHandle(Matrix4x4 mat, Vector3 offset, string label)
  {
  }

  /// <summary>
  /// The int.MaxValue defaults pass every configuration bit up to 30 and every quality flag.
  /// Searches the whole layer. Only the asset names are returned, and the counts gathered for them
  /// are discarded.
  /// </summary>
  public string[] ListAssets(int pLayerConfiguration = int.MaxValue, int pDecorationLevelFlags = int.MaxValue)
  {
    ITrackObjectData[] pDataCollection = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectData>(gameObject);
    Dictionary<string, int> assetCounts = new Dictionary<string, int>();
    
    
    for (int i = 0; i < pDataCollection.Length; ++i) // make sure it works for any and all nesting levels.
    {
      if (IsTrackDataActive(pDataCollection[i], pLayerConfiguration, (DecorationLevelFlags)pDecorationLevelFlags))
      {
        pDataCollection[i].AddAssetPoolRequirements(ref assetCounts, 200f);  
      }
    }

    return assetCounts.Keys.ToArray();
  }

  /// <summary>
  /// This constructs a list of the asset counts required to a greater or equal level than pLevel's requirements.
  /// This means that if the player swaps quality configuration at runtime, we don't run out of assets
  /// </summary>
  /// <param name="pLevel">The highest graphics requirements you wish to fulfil</param>
  /// <returns>The upper limit of the number of each object loadable</returns>
  public Dictionary<string, int> ConstructAssetCounts(DecorationLevel pLevel, float pMaxViewableDistance)
  {
    // Counts are built per configuration, then merged by taking the maximum per asset, not the
    // sum. For example, asset X needed 3 times in config 0 and 5 in config 1 gives 5. An object
    // active in several configurations counts in each one's tally.
    Dictionary<string, int> assetCounts = new Dictionary<string, int>();

    ITrackObjectData[] dataCollection = GetAllTrackData(false);

    for (int configIdx = 0; configIdx < this.configurationCount; ++configIdx)
    {
      int configFlag = 1 << configIdx;
      
      List<ITrackObjectData> permittedObjects = new List<ITrackObjectData>();
      for (int dataIdx = 0; dataIdx < dataCollection.Length; ++dataIdx)
      {
        if (TrackLayer.IsTrackDataActive(dataCollection[dataIdx], configFlag, pLevel))
        {
          permittedObjects.Add(dataCollection[dataIdx]);
        }
      }
      
      var independantAssetCounts = ConstructAssetCounts(permittedObjects, pMaxViewableDistance);
      
      foreach (var kvp in independantAssetCounts)
      {
        int current;
        if (assetCounts.TryGetValue(kvp.Key, out current))
        {
          assetCounts[kvp.Key] = Mathf.Max(current, kvp.Value);
        }
        else
        {
          assetCounts.Add(kvp.Key, kvp.Value);
        }
      }
    }
    
    return assetCounts;
  }

  /// <summary>
  /// Each object adds its own needs into one shared dictionary, so the totals accumulate across all
  /// the given objects.
  /// </summary>
  public static Dictionary<string, int> ConstructAssetCounts(IEnumerable<ITrackObjectData> data, float pMaxViewableDistance)
  {
    Dictionary<string, int> ret = new Dictionary<string, int>();
    
    foreach (ITrackObjectData o in data)
    {
      o.AddAssetPoolRequirements(ref ret, pMaxViewableDistance);
    }

    return ret;
  }

  /// <summary>
  /// Uses the same per-configuration filtering and maximum merge as ConstructAssetCounts, but keyed
  /// by view type.
  /// </summary>
  public Dictionary<System.Type, int> ConstructObjectCounts(DecorationLevel pLevel)
  {
    Dictionary<System.Type, int> counts = new Dictionary<System.Type, int>();

    ITrackObjectData[] dataCollection = GetAllTrackData(false);

    for (int configIdx = 0; configIdx < this.configurationCount; ++configIdx)
    {
      int configFlag = 1 << configIdx;

      List<ITrackObjectData> permittedObjects = new List<ITrackObjectData>();
      for (int dataIdx = 0; dataIdx < dataCollection.Length; ++dataIdx)
      {
        if (TrackLayer.IsTrackDataActive(dataCollection[dataIdx], configFlag, pLevel))
        {
          permittedObjects.Add(dataCollection[dataIdx]);
        }
      }

      var independantAssetCounts = ConstructObjectCounts(permittedObjects);

      foreach (var kvp in independantAssetCounts)
      {
        int current;
        if (counts.TryGetValue(kvp.Key, out current))
        {
          counts[kvp.Key] = Mathf.Max(current, kvp.Value);
        }
        else
        {
          counts.Add(kvp.Key, kvp.Value);
        }
      }
    }

    return counts;
  }


  /// <summary>
  /// Each object counts one for the view type the factory picks for it, then adds any further type
  /// counts it reports.
  /// </summary>
  public static Dictionary<System.Type, int> ConstructObjectCounts(IEnumerable<ITrackObjectData> data)
  {
    Dictionary<System.Type, int> ret = new Dictionary<System.Type, int>();
    foreach (ITrackObjectData o in data)
    {
      System.Type mainType = TrackObjectTrackViewFactory.Instance.ViewTypeForData(o); // this returns the main object being used, it's asset pool count
      int count;
      if (ret.TryGetValue(mainType, out count))
      {
        ret[mainType] = count + 1;
      }
      else
      {
        ret.Add(mainType, 1);
      }

      o.AddObjectTypeRequirements(ref ret); // we need something extra which creates sub objects
    }
    
    return ret;
  }

  /// <summary>
  /// Creates one view per active data object for each of layerCache.iterations under
  /// pTargetTransform. Filtering is by activeSelf only, with no configuration or quality check.
  /// </summary>
  public void TestBuildLayer(TrackBase pTrack, TrackServiceProvider pServiceProvider, ResourceMan.Context pThemeContext, DecorationLevel pDecorationLevel, Transform pTargetTransform)
  {
    var transformsToInstantiate = new Transform[] { trackObjects };

    TrackLayerCache layerCache = new TrackLayerCache(string.Empty, this, string.Empty, pTrack, pTrack);
    // Gives each instance its distance offset. For example, dynamic length 50, scale 1 and three
    // iterations give 0, 50 and 100. Non-dynamic layers give 0 for every instance.
    float startDist = isRefTrackDynamic ? dynamicLength : 0f;

    for (int objectParentGroupIdx = 0; objectParentGroupIdx < transformsToInstantiate.Length; ++objectParentGroupIdx)
    {
      Transform trackMain = transformsToInstantiate[objectParentGroupIdx];
      if (trackMain == null) continue;

      foreach (ITrackObjectData data in GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectData>(trackMain.gameObject))
      {
        if (data.gameObject.activeSelf == false) continue;

        for (int instance = 0; instance < layerCache.iterations; ++instance)
        {
          GameObject trackView = new GameObject(data.name);
          trackView.transform.parent = pTargetTransform;

          ITrackObjectTrackView node = TrackObjectTrackViewFactory.Instance.AddViewForData(trackView, data);
          node.OnAppliedToTrack(pTrack, pServiceProvider, layerCache, pThemeContext, data, layerCache.scale * instance * startDist, layerCache.trackLength, layerCache.scale);

          node.UpdateAssetsInRange(0f, float.MaxValue, float.MaxValue); // currently this will show all assets, but which can in a few frames be complex
        }
      }
    }
  }

  /// <summary>
  /// Compatible only when the track's reference is exactly this layer's refTrack.
  /// </summary>
  public bool IsTrackCompatible(TrackBase track)
  {
    return refTrack == track.reference;
  }

  /// <summary>
  /// The cache is rebuilt first, then every layer view anywhere under this layer refreshes.
  /// </summary>
  private void RefreshDataImmediately()
  {
    BuildCachedSplines();

    ITrackObjectLayerView[] viewsInHierarchy = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectLayerView>(gameObject);
    // Currently this records all changes made (to material themes _and_ config and quality levels in TrackObjectData)
    for (int i = 0; i < viewsInHierarchy.Length; ++i)
    {
      viewsInHierarchy[i].RefreshAll(true);
    }
  }

  /// <summary>
  /// Partial accepts any overlap with the window, and Complete needs the whole asset span inside
  /// it.
  /// </summary>
  public enum RangeType
  {
    Complete,
    Partial
  }

  /// <summary>
  /// The window is [dist − behind, dist + ahead] and the asset span is [scale·min, scale·max], with
  /// strict comparisons. For example, with dist 100, ahead 50 and behind 10 the window is 90..150.
  /// Asset span 140..200 is Partial (90 &lt; 200 and 150 &gt; 140) but not Complete (150 &gt; 200
  /// fails).
  /// </summary>
  public static bool IsInRange(ITrackObjectData pData, float pTrackLayerScale, float pDistToHugo, float pRangeAhead, float pRangeBehind, RangeType pRangeType)
  {
    if (pRangeType == RangeType.Partial)
      return pDistToHugo - pRangeBehind < pTrackLayerScale * pData.poolingRangeMax && pDistToHugo + pRangeAhead > pTrackLayerScale * pData.poolingRangeMin;
    else
      return pDistToHugo - pRangeBehind < pTrackLayerScale * pData.poolingRangeMin && pDistToHugo + pRangeAhead > pTrackLayerScale * pData.poolingRangeMax;
  }
  /// <summary>
  /// Same test with explicit start and end values, defaulting to Partial.
  /// </summary>
  public static bool IsInRange(float pAssetStart, float pAssetEnd, float pTrackLayerScale, float pDistToHugo, float pRangeAhead, float pRangeBehind, RangeType pRangeType = RangeType.Partial)
  {
    if (pRangeType == RangeType.Partial)
      return pDistToHugo - pRangeBehind < pTrackLayerScale * pAssetEnd && pDistToHugo + pRangeAhead > pTrackLayerScale * pAssetStart;
    else
      return pDistToHugo - pRangeBehind < pTrackLayerScale * pAssetStart && pDistToHugo + pRangeAhead > pTrackLayerScale * pAssetEnd;
  }

  /// <summary>
  /// pConfigFlag is a mask, so several configuration bits can be cleared at once on every object
  /// under the layer.
  /// </summary>
  public void ClearAllObjectsConfigFlags(int pConfigFlag)
  {
    var dataObjects = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectData>(gameObject);
    dataObjects.ToList().ForEach(d =>
    {
      d.activeConfigs &= ~pConfigFlag;
    });
  }

  /// <summary>
  /// Sets the given bits on every object under the layer and leaves its other bits as they are.
  /// </summary>
  public void SetAllObjectsConfigFlags(int pConfigFlag)
  {
    var dataObjects = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectData>(gameObject);
    dataObjects.ToList().ForEach(d =>
    {
      d.activeConfigs |= pConfigFlag;
    });
  }

  /// <summary>
  /// Dynamic references always qualify. Otherwise the reference needs exactly one input and one
  /// output, with equal lane counts, the same alignment, and each lane matching by index. The
  /// static branch needs refTrack to be set.
  /// </summary>
  public bool IsMirrorable()
  {
    if (refTrack is DynamicTrackRef)
    {
      return true;
    }
    if (refTrack.inputs.Count == 1 && refTrack.outputs.Count == 1 &&
        refTrack.inputs[0].laneCount == refTrack.outputs[0].laneCount)
    {
      // input and output must be the same pretty much.
      if (refTrack.inputs[0].GetAlignment() != refTrack.outputs[0].GetAlignment())
      {
        return false;
      }

      for (int i = 0; i < refTrack.inputs[0].laneCount; ++i)
      {
        if (refTrack.inputs[0].GetLane(i) != refTrack.outputs[0].GetLane(i))
        {
          return false;
        }
      }

      return true;
    }
    else
    {
      return false;
    }

  }

  /// <summary>
  /// For each original mirrorable configuration, appends a copy named with "(Mirrored)" and gives
  /// it mirrored duplicates of the eligible objects. The map makes an object that is in several
  /// mirrored configurations get one duplicate carrying several new bits.
  /// </summary>
  public System.Collections.IEnumerator MirrorConfigs(YieldTimer pYieldTimer, int pMaxInstantiatesPerYield = -1)
  {
    Dictionary<ITrackObjectData, ITrackObjectData> mirroredObjectMap = new Dictionary<ITrackObjectData, ITrackObjectData>();
    ITrackObjectData[] srcDatas = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectData>(gameObject);

    int mirroredCount = 0;

    // Fixing the bound before the loop keeps configurations appended during this call from being
    // mirrored again. srcDatas is likewise taken before any duplicates exist, so clones are never
    // used as sources.
    int originalConfigCount = this.configurationCount;

    // We will mirror any configurations that are 'mirroable'
    
    // NOTE: We must iterate by all existing configurations, because we're possibly going to change it.
    // Behaviour spefically, we're going to be adding to that existing array, find mirrored config, assign to it and then break
    // However when we get to the 'mirrored configurations' we're going to do the same thing.
    // Basically we are updating configurations form 0 to n, then we go again from 0 to n, which will clone the clones, but will leave the clones untouched.
    int instanteCounter = 0;
    for (int i = 0; i < originalConfigCount; ++i)
    {
      Configuration srcConfig = GetConfiguration(i);
      if (srcConfig.mirrorable == false) continue;

      // Index -1 appends with no swaps, so existing indices and object bits are untouched.
      int destConfigIdx = AddConfiguration(String.Empty, -1);     // The end one is ok because wew will mirror this.
      int destConfigFlag = 1 << destConfigIdx;
      int srcConfigFlag = 1 << i;

      var destConfig = GetConfiguration(destConfigIdx);

      destConfig.CopyFrom(srcConfig);
      destConfig.name = srcConfig.name + "(Mirrored)";

      for (int srcDataIdx = 0; srcDataIdx < srcDatas.Length; ++srcDataIdx)
      {
        ITrackObjectData srcData = srcDatas[srcDataIdx];
        // AddConfiguration does not clear object bits, so any bit already held at the new index is
        // removed here. Only the mirrored duplicates end up in the new configuration.
        srcData.activeConfigs &= ~destConfigFlag;
        if ((srcData.activeConfigs & srcConfigFlag) != srcConfigFlag)
        {
          continue;
        }
        // Only objects with no spline name, or one starting with "Align", are mirrored. Others are
        // logged and get no duplicate.
        if (!String.IsNullOrEmpty(srcData.splineName) && !srcData.splineName.StartsWith("Align"))
        {
          Debug.LogError("[TrackBuilder] Mirroring will probably not be about the track center if the object's spline:" + srcData.splineName + " is not a central alignment spline. TrackObjectData: " + srcData.name + " in layer:" + name, srcData.gameObject);
          continue;
        }

        ITrackObjectData mirrData;

        if (!mirroredObjectMap.TryGetValue(srcData, out mirrData))
        {
          // The clone is placed with the same parent and world pose as its source. Its first
          // ITrackObjectData is taken as the mirror.
          var dupe = Instantiate(srcData.gameObject);
          dupe.name = srcData.name;
          dupe.transform.parent = srcData.transform.parent;
          dupe.transform.position = srcData.transform.position;
          dupe.transform.rotation = srcData.transform.rotation;
          mirrData = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectData>(dupe)[0];
          mirroredObjectMap.Add(srcData, mirrData);
          // Zeroing the mask keeps the clone out of the source's configurations, so it only gains
          // the mirrored bits added below.
          mirrData.activeConfigs = 0;

          mirrData.MirrorAboutSpline();
          instanteCounter++;
        }

        mirrData.activeConfigs |= destConfigFlag;

        // One more for the traffic controller, after all that instantiating
        if (pYieldTimer.ShouldYield() || (pMaxInstantiatesPerYield > 0 && instanteCounter >= pMaxInstantiatesPerYield))
        {
          yield return null;
          pYieldTimer.ShouldYield();
          instanteCounter = 0;
        }
      }

      mirroredCount++;
    }
  }

  #region Configuration
  /// <summary>
  /// CopyFrom copies all five fields by hand, so a new field must be added there to carry over into
  /// mirrored configurations.
  /// </summary>
  [Serializable]
  public class Configuration
  {
    public string name;

    public bool ignore;

    // Max speed is measured in KPH, but just deal with it as a float (NOT an int)
    public float minSpeed;
    public float maxSpeed;
    public bool  mirrorable = true;

    public void CopyFrom(Configuration pSrc)
    {
      this.name       = pSrc.name;
      this.ignore     = pSrc.ignore;
      this.minSpeed   = pSrc.minSpeed;
      this.maxSpeed   = pSrc.maxSpeed;
      this.mirrorable = pSrc.mirrorable;
    }

    /// <summary>
    /// Both ends are inclusive, so with min 0 and max 100 a speed of 100 is in range. A minSpeed
    /// above maxSpeed matches nothing.
    /// </summary>
    public bool IsSpeedInRange(float pSpeed)
    {
      return pSpeed >= minSpeed && pSpeed <= maxSpeed;
    }
  }

  [Serializable]
  public class VisualisationDescriptor
  {
    public string themeIdentifier;
    public bool   transition;
    public int    subThemeIndex;
    public bool   altTheme;
  }
  #endregion

  #region Track Validation

  /// <summary>
  /// Checks every asset name from active objects against pTheme, skipping empty names. The result
  /// keeps ListAssets' key order.
  /// </summary>
  public string[] FindMissingAssets(ResourceMan.Context pTheme)
  {
    string[] existingAssets = ListAssets(int.MaxValue, int.MaxValue);

    var missingAssets = new List<string>();
    for (int i = 0; i < existingAssets.Length; ++i)
    {
      if (String.IsNullOrEmpty(existingAssets[i])) continue;
      if (!ResourceMan.ResMan.Instance.HasFile(pTheme, existingAssets[i]))
      {
        if (!missingAssets.Contains(existingAssets[i]))
          missingAssets.Add(existingAssets[i]);
      }
    }

    return missingAssets.ToArray();
  }

  /// <summary>
  /// True when any context entry appears in excludeThemes. An empty list returns false before
  /// pContext is read.
  /// </summary>
  public bool HasExcludedTheme(ResourceMan.Context pContext)
  {
    if (excludeThemes == null || excludeThemes.Length == 0)
    {
      return false;
    }
    for (int i = 0; i < pContext.count; ++i)
    {
      if (Array.IndexOf(excludeThemes, pContext[i]) != -1)
      {
        return true;
      }
    }
    return false;
  }

  public bool HasAnyThemeExclusions()
  {
    return excludeThemes != null && excludeThemes.Length > 0;
  }

  public bool HasAnyThemeRequirements()
  {
    return requiredThemes != null && requiredThemes.Length > 0;
  }

  /// <summary>
  /// No requirement list means every context passes. Otherwise at least one context entry must
  /// appear in requiredThemes.
  /// </summary>
  public bool HasRequiredTheme(ResourceMan.Context pContext)
  {
    if (requiredThemes == null || requiredThemes.Length == 0)
    {
      return true;
    }
    for (int i = 0; i < pContext.count; ++i)
    {
      if (Array.IndexOf(requiredThemes, pContext[i]) != -1)
      {
        return true;
      }
    }
    return false;
  }
  #endregion

  #region Validation
  /// <summary>
  /// Throws a ValidationException on the first failure. The theme context check only runs outside
  /// play mode.
  /// </summary>
  public void RunValidation()
  {
    if (!Application.isPlaying && !IsVisualisationThemeContextValid())
    {
      throw new ValidationException("TrackLayer visualisation Theme Context is not valid. Check for unset values", gameObject);
    }
    
    // For all speeds in the controller's velocity range
    float from = StaticTrackServiceProvider.Get().hugoController.MinVelocity;
    float to = StaticTrackServiceProvider.Get().hugoController.MaxVelocity;
    // Takes 21 samples across the controller's velocity range, endpoints included. For example, 0
    // to 100 samples 0, 5, … 95, 100. Each sample needs at least one non-ignored configuration
    // that covers it.
    for (int step = 0; step <= 20; ++step)
    {
      // The last sample uses to itself instead of a lerp result.
      float speed = step < 20 ? Mathf.Lerp(from, to, step / 20f) : to;
      bool found = false;
      for (int i = 0; i < this.configurations.Count; ++i)
      {
        if (GetConfiguration(i).ignore == false && GetConfiguration(i).IsSpeedInRange(speed))
        {
          found = true;
        }
      }
      if (!found)
      {
        throw new ValidationException("Expected all TrackLayers to have a config for all speed ranges between:" + from + " and " + to + " But there was no config for speed: " + speed + " Or it is set to be ignored.", gameObject);
      }
    }
    // Name checks are case-insensitive through ToUpper. A name containing both LEFT and RIGHT is
    // checked for the left bend only.
    if (name.ToUpper().Contains("CHICANE"))
    {
      if (name.ToUpper().Contains("LEFT") && !HasCategories(LayerCategory.RequiresBendLeft))
      {
        throw new ValidationException("Expected Chicane left to have LayerCategory.RequiresBendLeft: " + name, gameObject);
      }
      else if (name.ToUpper().Contains("RIGHT") && !HasCategories(LayerCategory.RequiresBendRight))
      {
        throw new ValidationException("Expected Chicane left to have LayerCategory.RequiresBendRight: " + name, gameObject);
      }
      // Every configuration on a chicane must have mirrorable set to false.
      for (int i = 0; i < this.configurationCount; ++i)
      {
        if (GetConfiguration(i).mirrorable)
        {
          throw new ValidationException("Expected chicane configurations to not be mirrorable: " + name, gameObject);
        }
      }
    }
  }

  /// <summary>
  /// Contexts lacking a required theme or having an excluded one are skipped. All missing assets
  /// are collected before a single exception is thrown, so every context is reported together. A
  /// context is only skipped on repeat once it has been recorded with missing assets.
  /// </summary>
  public void ValidateForThemes(ResourceMan.Context[] pContexts)
  {
    Dictionary<ResourceMan.Context, string[]> missingAssetsPerContext = new Dictionary<ResourceMan.Context, string[]>();

    int missingAssetCount = 0;
    for (int i = 0; i < pContexts.Length; ++i)
    {
      if (!HasRequiredTheme(pContexts[i]))
      { 
        // We're exempt from checking this theme.
        continue;
      }
      if (HasExcludedTheme(pContexts[i]))
      {
        // We definitely don't have to provide assets for this one.
        continue;
      }
      else if (!missingAssetsPerContext.ContainsKey(pContexts[i]))
      {
        string[] missingAssets = FindMissingAssets(pContexts[i]);
        if (missingAssets.Length > 0)
        {
          missingAssetsPerContext.Add(pContexts[i], missingAssets);
          missingAssetCount += missingAssets.Length;
        }
      }
    }

    if (missingAssetCount > 0)
    {
      // The header gives the total missing count. Each context then appears on its own line,
      // followed by its assets indented by two spaces.
      StringBuilder report = new StringBuilder(name + " is missing " + missingAssetCount + " assets in themes:\n");
      foreach (var kvp in missingAssetsPerContext)
      {
        report.AppendLine(kvp.Key.ToString());
        string[] assets = kvp.Value;
        for (int i = 0; i < assets.Length; ++i)
        {
          report.Append("  ");
          report.AppendLine(assets[i]);
        }
      }

      throw new ValidationException(report.ToString(), gameObject);
    }
  }
  #endregion
}
