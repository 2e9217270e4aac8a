/*
 * A singleton that counts, per frame and per data type, how many track objects were enabled and
 * disabled, and checks those counts against per-type limits. Awake maps each type to eObjectType
 * by its index in kObjectDataTypes and builds a ring buffer of FrameInfo slots. Calls made during
 * a frame write to the current slot. LateUpdate folds that slot into a running maximum, then
 * advances to the next slot and clears it. Awake must run before any counting or limit call, since
 * it creates the map and the buffer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TrackOptimiser : SingletonMonoBehaviour<TrackOptimiser>
{
  /// <summary>
  /// Values serve as array indices in kObjectDataTypes order, and the count arrays are sized by
  /// kObjectDataTypes.Length.
  /// </summary>
  public enum eObjectType
  {
    TrackObject,
    Breakable,
    JumpPath,
    LaneWalker,
    PickupPath,
    RespawnTrigger,
    SidePopper,
    Train,
    TriggerObject,
    PlaceholderPickup,
    GrindObject,
  }

  private Dictionary<Type, eObjectType> objectTypeMap;

  [HideInInspector] [SerializeField] public FrameInfo frameHistoryMax;
  [SerializeField] [HideInInspector] private FrameInfo[] frameHistory;
  private int frameHistoryPos;
  /// <summary>
  /// Indexed by eObjectType; -1 means unlimited. Otherwise the current frame's count must stay
  /// below the limit, e.g. a limit of 2 with 2 already enabled this frame refuses a third.
  /// </summary>
  [HideInInspector] public int[] enableLimits = new int[kObjectDataTypes.Length];
  [HideInInspector] public int[] disableLimits = new int[kObjectDataTypes.Length];

  /// <summary>
  /// Read when Awake sizes the buffer and again when Reset walks it, so both expect it to match the
  /// buffer length.
  /// </summary>
  public int frameHistorySize = 20;

  [NonSerialized]
  public bool useLimits = true;

  public static Type[] kObjectDataTypes =
  {
    typeof (TrackObjectData),
    typeof (BreakableObjectData),
    typeof (JumpPathData),
    typeof (LaneWalkerData),
    typeof (PickupPathData),
    typeof (RespawnTriggerData),
    typeof (SidePopperData),
    typeof (TrainData),
    typeof (TriggerObjectData),
    typeof (PlaceholderPickupData),
  };

  [Serializable]
  public class TypeCounts
  {
    public int[] typeCounts = new int[kObjectDataTypes.Length];

    public void Reset()
    {
      for (int i = 0; i < typeCounts.Length; i++)
        typeCounts[i] = 0;
    }

    /// <summary>
    /// Element-wise maximum into this instance, walking this array's length over pOther's array.
    /// </summary>
    public void Max(TypeCounts pOther)
    {
      for (int i = 0; i < typeCounts.Length; i++)
      {
        if (pOther.typeCounts[i] > typeCounts[i])
        {
          typeCounts[i] = pOther.typeCounts[i];
        }
      }
    }
  }

  [Serializable]
  public class FrameInfo
  {
    public int totalEnabled;
    public int totalDisabled;
    public int[] enabled = new int[kObjectDataTypes.Length];
    public int[] disabled = new int[kObjectDataTypes.Length];

    /// <summary>
    /// Zeroes both totals as well as the given array, so Reset clears the totals twice, which is
    /// harmless.
    /// </summary>
    private void Reset(ref int[] counts)
    {
      totalEnabled = totalDisabled = 0;
      for (int i = 0; i < counts.Length; i++)
      {
        counts[i] = 0;
      }
    }

    /// <summary>
    /// Raises each target entry to the reference entry where the reference is larger, walking the
    /// target's length.
    /// </summary>
    public void Max(ref int[] pTarget, int[] pReference)
    {
      for (int i = 0; i < pTarget.Length; i++)
      {
        if (pReference[i] > pTarget[i])
          pTarget[i] = pReference[i];
      }
    }

    public void Reset()
    {
      Reset(ref enabled);
      Reset(ref disabled);
    }

    /// <summary>
    /// Folds another frame into this one as a per-field high-water mark.
    /// </summary>
    public void Max(FrameInfo pOther)
    {
      if (pOther.totalEnabled > totalEnabled)
        totalEnabled = pOther.totalEnabled;

      if (pOther.totalDisabled > totalDisabled)
        totalDisabled = pOther.totalDisabled;

      Max(ref enabled, pOther.enabled);
      Max(ref disabled, pOther.disabled);
    }
  }

  public override void Awake()
  {
    base.Awake();

    // build our lookup table!
    objectTypeMap = new Dictionary<Type, eObjectType>();
    // Each enum value equals the type's position in the list; Dictionary.Add throws if a type
    // appears twice.
    for (int i = 0; i < kObjectDataTypes.Length; i++)
    {
      objectTypeMap.Add(kObjectDataTypes[i], (eObjectType) i);
    }

    frameHistory = new FrameInfo[frameHistorySize];
    for (int i = 0; i < frameHistorySize; i++)
      frameHistory[i] = new FrameInfo();

    frameHistoryMax = new FrameInfo();
  }

  public void OnTrackObjectEnabled(ITrackObjectData pData)
  {
    eObjectType pType;
    // Lookup is by exact runtime type, so a subclass of a listed type is neither counted nor
    // limited.
    if (!objectTypeMap.TryGetValue(pData.GetType(), out pType))
      return;

    FrameInfo lFrame = PeekFrameInfo();
    lFrame.totalEnabled++;
    lFrame.enabled[(int) pType]++;
  }

  public bool CanEnableThisFrame(ITrackObjectData pData)
  {
    if(!useLimits)
      return true;

    eObjectType pType;
    if (!objectTypeMap.TryGetValue(pData.GetType(), out pType))
      return true;

    // Compares against this frame's count only, e.g. limit 3 with 2 enabled so far allows one
    // more.
    return enableLimits[(int) pType] == -1 || enableLimits[(int) pType] > PeekFrameInfo().enabled[(int) pType];
  }

  public bool CanDisableThisFrame(ITrackObjectData pData)
  {
    if(!useLimits)
      return true;

    eObjectType pType;
    if (!objectTypeMap.TryGetValue(pData.GetType(), out pType))
      return true;

    return disableLimits[(int) pType] == -1 || disableLimits[(int) pType] > PeekFrameInfo().disabled[(int) pType];
  }

  public void OnTrackObjectDisabled(ITrackObjectData pData)
  {
    eObjectType pType;
    if (!objectTypeMap.TryGetValue(pData.GetType(), out pType))
      return;

    FrameInfo lFrame = PeekFrameInfo();
    lFrame.disabled[(int) pType]++;
    lFrame.totalDisabled++;
  }

  public FrameInfo PeekFrameInfo()
  {
    return frameHistory[frameHistoryPos];
  }

  /// <summary>
  /// Records the finished frame in the maximum before moving on. The position wraps at the buffer's
  /// end, e.g. with 20 slots, 19 goes to 0, and the new slot is cleared before reuse.
  /// </summary>
  private FrameInfo DequeueFrameInfo()
  {
    // find the max count to date
    frameHistoryMax.Max(PeekFrameInfo());

    // move to next position
    frameHistoryPos++;
    if (frameHistoryPos >= frameHistory.Length)
      frameHistoryPos = 0;

    // and clear it
    FrameInfo frame = frameHistory[frameHistoryPos];
    frame.Reset();
    return frame;
  }

  void LateUpdate()
  {
    // LateUpdate runs after every Update in a frame, so enable and disable calls made in Update
    // land in the slot closed here.
    DequeueFrameInfo();
  }

  public void Reset()
  {
    // Clears the maximum and every slot but leaves the write position where it is.
    frameHistoryMax.Reset();
    for (int i = 0; i < frameHistorySize; i++)
      frameHistory[i].Reset();
  }
}
