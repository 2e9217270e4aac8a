/*
 * Base component for an object placed on a track layer spline. It stores asset paths, spline name
 * and distance, position and rotation offsets, a pooling range, config and quality masks, and a
 * list of pickup rules. EvaluateBehaviours combines those rules with PickupManager's current state
 * to decide show or hide. The Add and Remove delegate methods subscribe a callback to every pickup
 * the rules name. Subclasses override the virtual properties and the offset, requirement and
 * mirroring methods, and asset needs are summed into a shared path-to-count dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TrackObjectData : MonoBehaviour, ValidationUtility.IValidatable, ISerializationCallbackReceiver, ITrackObjectData {
  #region Fields

  [SerializeField] private string _contiguousGroup;
  [SerializeField] private bool   _indestructable;

  // assets
  [SerializeField, HideInInspector]
  private string _modelPrefabPath;
  [SerializeField, HideInInspector]
  private string _collisionPrefabPath;

  // position
  [SerializeField] [TrackLayerSplinePopup(false)]
  private string  _splineName;
  [SerializeField]
  private float   _layerSplineDist;
  [SerializeField] [HideInInspector]
  private float   _poolingRangeMin;
  [SerializeField] [HideInInspector]
  private float   _poolingRangeMax;
  [SerializeField]
  private Vector2 _splineOffsetPos;
  [SerializeField]
  private Vector3 _splineOffsetRot;
  [SerializeField]
  private bool _usePipeBend;

  // behaviour
  public PickupBehaviour[] pickupBehaviour;

  [TrackLayerConfigAttribute]
  [SerializeField]                            private int                  _activeConfigs = 134217727;
  /// <summary>
  /// OnAfterDeserialize replaces a None mask here with all flags set.
  /// </summary>
  [SerializeField] [EnumFlags(typeof(DecorationLevelFlags))] private DecorationLevelFlags _activeQualities = (DecorationLevelFlags)134217727;
  [Range(0, 1)]
  [SerializeField] private float _chance = 1;
  #endregion

  #region Statics
  /// <summary>
  /// Only these seven track pickups convert; ConvertToPickup indexes the dictionary directly, so
  /// any other value throws KeyNotFoundException.
  /// </summary>
  private static Dictionary<eTrackObjectPickup, ePickups> trackPickupMap;

  static TrackObjectData()
  {
    trackPickupMap = new Dictionary<eTrackObjectPickup, ePickups>();
    trackPickupMap.Add(eTrackObjectPickup.Rocket,           ePickups.Trollcopter);
    trackPickupMap.Add(eTrackObjectPickup.Magnet,           ePickups.Magnet);
    trackPickupMap.Add(eTrackObjectPickup.ScoreMultiplier,  ePickups.ScoreMultiplier);
    trackPickupMap.Add(eTrackObjectPickup.CoinMultiplier,   ePickups.CoinMultiplier);
    trackPickupMap.Add(eTrackObjectPickup.CoinJump,         ePickups.CoinJump);
    trackPickupMap.Add(eTrackObjectPickup.DoubleJump,       ePickups.DoubleJump);
    trackPickupMap.Add(eTrackObjectPickup.BoostStart,       ePickups.BoostStart);
  }

  public static ePickups ConvertToPickup(eTrackObjectPickup pTrackObjectPickup)
  {
    return trackPickupMap[pTrackObjectPickup];
  }
#endregion

  #region Public Interface
  // properties
  public string modelPrefabPath
  {
    get { return _modelPrefabPath; }
    set { _modelPrefabPath = value; }
  }
  public string collisionPrefabPath
  {
    get { return _collisionPrefabPath; }
    set { _collisionPrefabPath = value; }
  }
  public float chance
  {
    get { return _chance; }
    set { _chance = value; }
  }
  public bool indestructable
  {
    get { return _indestructable; }
    set { _indestructable = value; }
  }

  // "virtual" properties
  public virtual eTrackObjectSkyMode skyMode { get { return eTrackObjectSkyMode.Floor; } }
  public virtual bool visibleDuringBoost { get { return true; } }
  public virtual bool destroyOnBoostEnd { get { return true; } }

  // config
  public int activeConfigs
  {
    get { return _activeConfigs; }
    set { _activeConfigs = value; }
  }

  public DecorationLevelFlags activeQualityFlags
  {
    get { return _activeQualities; }
    set { _activeQualities = value; }
  }

  // position in environment
  public string splineName
  {
    get { return _splineName; }
    set { _splineName = value; }
  }
  public float layerSplineDist
  {
    get { return _layerSplineDist; }
    set { _layerSplineDist = value; }
  }

  // "virtual" properties
  public virtual float poolingRangeMin
  {
    get { return _poolingRangeMin; }
    set { _poolingRangeMin = value; }
  }

  public virtual float poolingRangeMax
  {
    get { return _poolingRangeMax; }
    set { _poolingRangeMax = value; }
  }

  public Vector2 splineOffsetPos
  {
    get { return _splineOffsetPos; }
    set { _splineOffsetPos = value; }
  }
  public Vector3 splineOffsetRot
  {
    get { return _splineOffsetRot; }
    set { _splineOffsetRot = value; }
  }
  public bool usePipeBend
  {
    get { return _usePipeBend; }
    set { _usePipeBend = value; }
  }

  public string contiguousGroup
  {
    get { return _contiguousGroup; }
    set { _contiguousGroup = value; }
  }

  // make public versions of protected/ private members
  public virtual void GetTotalSplineOffset(out Vector3 posOffset, out Quaternion rotOffset)
  {
    // With pipe bend, the pipe offset at x gives a base position and rotation, y is applied along
    // that rotation, then splineOffsetRot is applied. GetPipeOffset as shown returns zero and
    // identity, so this yields (0, y, 0) and the Euler rotation.
    if (usePipeBend)
    {
      GetPipeOffset(splineOffsetPos.x, out posOffset, out rotOffset);
      posOffset = posOffset + rotOffset * new Vector3(0, splineOffsetPos.y, 0);
      rotOffset = rotOffset * Quaternion.Euler(splineOffsetRot);
    }
    else
    {
      // The Vector2 widens to a Vector3 with z = 0.
      posOffset = splineOffsetPos;
      rotOffset = Quaternion.Euler(splineOffsetRot);
    }
  }

  /// <summary>
  /// Reserves one of each asset; pMaxViewableDistance is not used here.
  /// </summary>
  public virtual void AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance)
  {
    AddAssetRequirement(ref pAssetCounts, modelPrefabPath, 1);
    AddAssetRequirement(ref pAssetCounts, collisionPrefabPath, 1);
  }

  /// <summary>
  /// Adds the asset requirement to the dictionary, increasing it by the delta. 
  /// </summary>
  /// <param name="pAssetCounts"></param>
  /// <param name="prefabPath"></param>
  public static void AddAssetRequirement(ref Dictionary<string, int> pAssetCounts, string prefabPath, int delta = 1)
  {
    // Null or empty paths add nothing; otherwise the count grows by delta, e.g. an existing 2 with
    // delta 1 becomes 3, and a new path starts at delta.
    if (string.IsNullOrEmpty(prefabPath))
    {
      return;
    }

    int value;
    if (pAssetCounts.TryGetValue(prefabPath, out value))
    {
      pAssetCounts[prefabPath] = value + delta;
    }
    else
    {
      pAssetCounts.Add(prefabPath, delta);
    }
  }

  public virtual void AddObjectTypeRequirements(ref Dictionary<System.Type, int> pObjectCounts)
  {
  }

  public static void GetPipeOffset(float splineOffsetX, out Vector3 transformedOffset, out Quaternion rotation)
  {
    transformedOffset = Vector3.zero;
    rotation          = Quaternion.identity;
  }

  /// <summary>
  /// Rules are walked in order, and a rule with limitToSameTrack is skipped unless the controller's
  /// current node is on pParentTrack. The first rule whose inclusive upgrade range holds the
  /// current upgrade decides: its own behaviour if that pickup is enabled, the opposite if not. If
  /// no rule decides, the opposite of the first rule is returned. E.g. one Show rule for Magnet
  /// upgrades 1..3: at upgrade 2 an enabled magnet gives Show and a disabled one Hide, and upgrade
  /// 4 falls through to Hide.
  /// </summary>
  public eTrackObjectBehaviour EvaluateBehaviours(TrackBase pParentTrack)
  {
    if (pickupBehaviour == null || pickupBehaviour.Length == 0)
    {
      return eTrackObjectBehaviour.Show;
    }

    eTrackObjectBehaviour lDefaultBehaviour = eTrackObjectBehaviour.Show;
    for (int i = 0; i < pickupBehaviour.Length; ++i)
    {
      // we need the upgrade levels!
      ePickups lPickup = ConvertToPickup(pickupBehaviour[i].pickup);
      // The upgrade is read before the same-track check, for every rule reached.
      int lUpgrade = SingletonMonoBehaviour<PickupManager>.Instance.GetPickupUpgrade(lPickup);
      if (i == 0)
      {
        // Set from the first rule even when that rule is later skipped or out of range.
        lDefaultBehaviour = (pickupBehaviour[i].behaviour == eTrackObjectBehaviour.Show) ? eTrackObjectBehaviour.Hide : eTrackObjectBehaviour.Show;
      }

      // Are we limited to the same track we're placed on?
      if (pickupBehaviour[i].limitToSameTrack && SingletonMonoBehaviour<GameController>.Instance.endlessTrackController.currentNode.trackInstance != pParentTrack)
      {
        continue;
      }

      // check the upgrade is good
      if (pickupBehaviour[i].minUpgrade <= lUpgrade && lUpgrade <= pickupBehaviour[i].maxUpgrade)
      {
        // Yes? Then use this...
        bool lEnabled = SingletonMonoBehaviour<PickupManager>.Instance.IsPickupEnabled(lPickup);
        if (lEnabled)
        {
          return (pickupBehaviour[i].behaviour == eTrackObjectBehaviour.Show) ? eTrackObjectBehaviour.Show : eTrackObjectBehaviour.Hide;
        }
        return (pickupBehaviour[i].behaviour == eTrackObjectBehaviour.Show) ? eTrackObjectBehaviour.Hide : eTrackObjectBehaviour.Show;
      }
    }

    // if we get here, return the default behaviour
    return lDefaultBehaviour;
  }

  /// <summary>
  /// Null entries are skipped, and the delegate is passed once per rule, so a pickup named by two
  /// rules receives it twice.
  /// </summary>
  public void AddPickupDelegateForBehaviours(PickupManager.PickupStateChanged pDelegate)
  {
    if (pickupBehaviour == null || pickupBehaviour.Length == 0)
    {
      return;
    }

    for (int i = 0; i < pickupBehaviour.Length; ++i)
    {
      if (pickupBehaviour[i] == null)
      {
        continue;
      }

      ePickups lPickup = ConvertToPickup(pickupBehaviour[i].pickup);
      SingletonMonoBehaviour<PickupManager>.Instance.AddPickupEventDelegate(lPickup, pDelegate);
    }
  }

  public void RemovePickupDelegateForBehaviours(PickupManager.PickupStateChanged pDelegate)
  {
    // Does nothing when there is no PickupManager instance or no rule array.
    if (SingletonMonoBehaviour<PickupManager>.Instance != null && pickupBehaviour != null)
    {
      for (int i = 0; i < pickupBehaviour.Length; ++i)
      {
        if (pickupBehaviour[i] == null)
        {
          continue;
        }

        ePickups lPickup = ConvertToPickup(pickupBehaviour[i].pickup);
        SingletonMonoBehaviour<PickupManager>.Instance.RemovePickupEventDelegate(lPickup, pDelegate);
      }
    }    
  }

  /// <summary>
  /// Each asset path field is passed as both the input and the output of TryMirrorAssetPath; the
  /// sideways offset is negated and the rotation mirrored across the YZ plane.
  /// </summary>
  public virtual void MirrorAboutSpline()
  {
    // asset offsets
    TrackSystemHelper.TryMirrorAssetPath(_modelPrefabPath, out _modelPrefabPath);
    TrackSystemHelper.TryMirrorAssetPath(_collisionPrefabPath, out _collisionPrefabPath);

    // position
    this.splineOffsetPos = new Vector2(-splineOffsetPos.x, splineOffsetPos.y);
    this.splineOffsetRot = QuaternionExtenstions.MirrorYZPlane(Quaternion.Euler(splineOffsetRot)).eulerAngles;
  }

  #endregion

  // so that we can soldier on on legacy trackobjects
  [Serializable]
  public class PickupBehaviour
  {
    /// <summary>
    /// minUpgrade and maxUpgrade bound the upgrade level inclusively in EvaluateBehaviours.
    /// </summary>
    public eTrackObjectPickup     pickup;
    public int                    minUpgrade;
    public int                    maxUpgrade;
    public eTrackObjectBehaviour  behaviour;
    public bool                   limitToSameTrack;
  }

  public virtual void RunValidation()
  {
  }

  public void OnAfterDeserialize()
  {
    // We've had no quality chosen so set it to all levels.
    if (_activeQualities == DecorationLevelFlags.None)
    {
      // int.MaxValue sets every flag bit, so the object is active at all quality levels.
      _activeQualities = (DecorationLevelFlags)int.MaxValue;
    }
  }

  public void OnBeforeSerialize()
  {
  }

  /// <summary>
  /// Sums like AddAssetRequirement but without the empty check; a null key makes ContainsKey throw
  /// ArgumentNullException.
  /// </summary>
  public static void AddRequirement(ref System.Collections.Generic.Dictionary<string, int> pAssetCounts, string key, int valueDelta = 1)
  {
    if (pAssetCounts.ContainsKey(key))
    {
      pAssetCounts[key] += valueDelta;
    }
    else
    {
      pAssetCounts.Add(key, valueDelta);
    }
  }

  // ITrackObjectData
  string ITrackObjectData.name
  {
    // The interface's name reads and writes the GameObject's name.
    get { return gameObject.name; }
    set { gameObject.name = value; }
  }

  GameObject ITrackObjectData.gameObject
  {
    get { return gameObject; }
  }

  Transform ITrackObjectData.transform
  {
    get { return transform; }
  }
}
