/*
 * Maps each track object data component type to the view component type that displays it in a
 * layer, and attaches that view to a GameObject. The shared Instance is built with a fixed table
 * of pairs; AddViewForData looks up the data's type, adds the matching component and hands it the
 * data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TrackObjectLayerViewFactory
{
    Dictionary<Type, Type> dataTypeMap;
    
    public static TrackObjectLayerViewFactory Instance = new TrackObjectLayerViewFactory();

    public TrackObjectLayerViewFactory() {
		dataTypeMap = new Dictionary<Type, Type>();
        AddViewType(typeof(BreakableObjectData), typeof(BreakableObjectLayerView));
        AddViewType(typeof(SidePopperData), typeof(SidePopperLayerView));
        AddViewType(typeof(RespawnTriggerData), typeof(RespawnTriggerLayerView));
        AddViewType(typeof(TrackObjectData), typeof(TrackObjectLayerView));
        AddViewType(typeof(PlaceholderPickupData), typeof(PlaceholderPickupLayerView));
        AddViewType(typeof(JumpPathData), typeof(JumpPathLayerView));
        AddViewType(typeof(PickupPathData), typeof(PickupPathLayerView));
        AddViewType(typeof(TriggerObjectData), typeof(TriggerObjectLayerView));
        AddViewType(typeof(LaneWalkerData), typeof(LaneWalkerLayerView));
        AddViewType(typeof(TrainData), typeof(TrainLayerView)); 
	}

    /// <summary>
    /// Dictionary.Add throws if a data type is registered twice.
    /// </summary>
    void AddViewType(Type pDataType, Type pTrackViewType) {
        dataTypeMap.Add(pDataType, pTrackViewType);
	}

    /// <summary>
    /// Looks up the exact runtime type, so a subclass of a registered data type gets null.
    /// </summary>
    public Type ViewTypeForData(ITrackObjectData data)
    {
        Type viewType;
        if (dataTypeMap.TryGetValue(data.GetType(), out viewType))
        {
			return viewType;
		}
		return null;
	}
	
    public ITrackObjectLayerView AddViewForData( GameObject target, ITrackObjectData data ) {
        Type viewType = ViewTypeForData( data );

        ITrackObjectLayerView viewObject = (ITrackObjectLayerView)target.gameObject.AddComponent( viewType );

        // The view receives its data before it is returned to the caller.
        viewObject.SetData(data);

        return viewObject;
    }
}
