/*
 * Maps each track object data type to the view component type that presents it, and adds that
 * component to a GameObject on request. A single shared instance is built statically, and its
 * constructor fills the table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TrackObjectTrackViewFactory
{
  public static TrackObjectTrackViewFactory Instance = new TrackObjectTrackViewFactory();
  Dictionary<Type,Type> dataTypeMap;

  public TrackObjectTrackViewFactory()
  {
    dataTypeMap = new Dictionary<Type, Type>();
    AddViewType(typeof(BreakableObjectData), typeof(BreakableObjectTrackView));
    AddViewType(typeof(SidePopperData), typeof(SidePopperTrackView));
    AddViewType(typeof(RespawnTriggerData), typeof(RespawnTriggerTrackView));
    AddViewType(typeof(TriggerObjectData), typeof(TriggerObjectTrackView));
    AddViewType(typeof(PlaceholderPickupData), typeof(PlaceholderPickupTrackView));
    AddViewType(typeof(JumpPathData), typeof(JumpPathTrackView));
    AddViewType(typeof(PickupPathData), typeof(PickupPathTrackView));
    AddViewType(typeof(TrackObjectData), typeof(TrackObjectTrackView));
    AddViewType(typeof(LaneWalkerData), typeof(LaneWalkerTrackView));
    AddViewType(typeof(TrainData), typeof(TrainTrackView));
  }

  private void AddViewType(Type pDataType, Type pTrackViewType)
  {
    dataTypeMap.Add(pDataType, pTrackViewType);
  }

  /// <summary>
  /// Matches the exact runtime type and returns null for unlisted types, including subclasses of
  /// listed ones.
  /// </summary>
  public Type ViewTypeForData(ITrackObjectData data)
  {
    Type lViewType;
    if(dataTypeMap.TryGetValue(data.GetType(), out lViewType))
      return lViewType;
    return null; //if we get here, we are broken!
  }

  public ITrackObjectTrackView AddViewForData(GameObject target, ITrackObjectData data)
  {
    Type lViewType = ViewTypeForData(data);
    // The result is cast to ITrackObjectTrackView, so every registered view type must implement
    // that interface.
    ITrackObjectTrackView lViewInterface = (ITrackObjectTrackView) target.gameObject.AddComponent(lViewType);
    return lViewInterface;
  }
}
