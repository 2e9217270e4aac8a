/*
 * Builds a preview of a breakable track object. The layer view reports which model and collision
 * types it expects. BuildVisualisation finds the BreakableObjectModel, takes its original or
 * broken object according to one shared static switch, and passes that object to the visualiser.
 */
using System;
using UnityEngine;

public class BreakableObjectLayerView : TrackObjectLayerView
{
	public enum VisualisationState
	{
		Original,
		Broken
	}
	/// <summary>
	/// Static, so one setting covers every instance of this view at once.
	/// </summary>
	public static VisualisationState visualiseState;

	public override Type GetExpectedModelType()
	{
		return typeof(BreakableObjectModel);
	}

	public override Type GetExpectedCollisionType()
	{
		return typeof(BreakableObjectCollision);
	}

	protected override string GetTrackObjectTypeName()
	{
		return "Break";
	}

	public override void BuildVisualisation()
	{
		// A missing parent, game object or model component each ends the build quietly, with
		// nothing built.
		if (parent == null)
		{
			return;
		}
		GameObject modelObj = GetGameObjectForVisualisation();
		if (modelObj == null)
		{
			return;
		}
		BreakableObjectModel bom = modelObj.GetComponent<BreakableObjectModel>();
		if (bom == null)
		{
			return;
		}
		// If the field for the chosen state is unset, nothing is built; the other state is not
		// used in its place.
		GameObject visualiseObj = (visualiseState == VisualisationState.Original) ? bom.original : bom.broken;
		if (visualiseObj != null)
		{
			visualiser.BuildGameObject(visualiseObj, bom.transform.worldToLocalMatrix);
		}
	}

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
	}

	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();
	}

	public override void Update()
	{
		base.Update();
	}
}
