/// <summary>
/// Support Collision & Visualisation.
/// </summary>

using UnityEngine;
using Curve.Extension;
using System;
using ResourceMan;


public class SidePopperLayerView: TrackObjectLayerView
{
    /// <summary>
    /// These statics are shared by every instance. While enabled, each view's distance is the
    /// global track distance minus its own layerSplineDist; for example, 250 − 200 = 50.
    /// </summary>
    public static bool globalVisualisationEnabled = false;
    public static float globalVisualisationDistanceInTrack = 0.0f;

    /// <summary>
    /// This is the per-instance value used when the global setting is off. It is not serialized, so
    /// it does not survive reloads.
    /// </summary>
    [NonSerialized]
    private float _internalVisualiseDistanceToHugo;

    /// <summary>
    /// This array and carriageMeshes are parallel, indexed by carriage, and sized together in
    /// BuildVisualisation.
    /// </summary>
    private SidePopperCollision[] carriageCollision;
    private MeshVisualiser[] carriageMeshes;

    public SidePopperData data
	{
		get
        {
            return (SidePopperData)base.data;
		}
	}

    /// <summary>
    /// How far the layer should show visualisation at in meters (to mimic Hugo).
    /// </summary>
    public float visualiseDistanceToHugo
    {
        get
        {
            if (globalVisualisationEnabled) {
                return globalVisualisationDistanceInTrack - data.layerSplineDist;
            }
            else
            {
                return _internalVisualiseDistanceToHugo;
            }
        }
        set
        {
            // The setter always writes the private field. While the global setting is enabled,
            // that value is ignored by the getter.
            _internalVisualiseDistanceToHugo = value;
        }
    }

    public override void RefreshName()
    {
        if (data != null)
        {
            string suffix = string.Empty;
            if (data.carriages != null)
            {
                string carriageName = "Carriage";
                if (data.carriages.Length > 0 && data.carriages[0].model != null)
                {
                    carriageName = ResMan.PrettyAssetName(data.carriages[0].model);
                }

                // For example, 3 carriages whose first model is set give "<prefix> 3x <pretty
                // name>". With no carriages array the suffix is empty.
                suffix = string.Empty + data.carriages.Length + "x " + carriageName;
            }
            name = GetLayerPrefixName() + " " + suffix;
        }
    }

    protected override void RefreshData()
    {
        base.RefreshData();

         // Restrict start/ends.
        if (data.overrunDistance < 0)
        {
            data.overrunDistance = 0;
        }

        if (data.startDistance < 0)
        {
            data.startDistance = 0;
        }

        // Ensure normalized.
        if (Mathf.Abs(data.direction.magnitude - 1) > 0.01f)
        {
            data.direction.Normalize();
        }
    }

    protected override string GetTrackObjectTypeName()
    {
        return "Side";
    }

    public override Type GetExpectedModelType()
    {
        return typeof(SidePopperModel);
    }

    public override Type GetExpectedCollisionType()
    {
        return typeof(SidePopperCollision);
    }

    public override void DestroyVisualisation()
    {
        if (carriageMeshes != null)
        {
            for (int i = 0; i < carriageMeshes.Length; i++)
            {
                if (carriageMeshes[i] != null)
                {
                    carriageMeshes[i].DestroyMeshes();
                }
            }
        }

        // Clearing the collision array makes DrawCarriages skip all drawing until
        // BuildVisualisation runs again.
        carriageCollision = null;
    }

    public override void BuildVisualisation()
    {
		if (parent != null &&
		    data.carriages != null)
		{
			carriageMeshes = new MeshVisualiser[data.carriages.Length];

			// Full collision including movements is only done in FramePostUpdate.
			// Still we want to build that collision so we can do a pre-emptive check and be extra safe.
			carriageCollision = new SidePopperCollision[data.carriages.Length];

			for (int i = 0; i < data.carriages.Length; i++)
			{
				ModelCollisionPaths gid = data.carriages[i];

				// If a model fails to load, both slots stay null: the mesh entry is skipped, and
				// the collision entry is never assigned.
				GameObject model = parent.LoadThemedPrefab<GameObject>(gid.model);
				if(model == null) {
					continue;
				}

                carriageMeshes[i] = new MeshVisualiser();
				carriageMeshes[i].BuildGameObject(model, model.transform.worldToLocalMatrix);

				GameObject collisionGameObject = parent.LoadThemedPrefab<GameObject>(gid.collision);
				// The collision entry is null when its prefab is missing or has no
				// SidePopperCollision component.
				carriageCollision[i] = collisionGameObject != null ? collisionGameObject.GetComponent<SidePopperCollision>() : null;
			}
		}
	}

    protected override void DrawVisualisation()
    {
		DrawCarriages (false);
    }

    void DrawCarriages(bool gizmoMode)
    {
        if (data.direction.magnitude == 0.0f)
        {
            return;
        }

	    // Creator is running on the editor.
        if (parent && 
		    parent.refTrack &&
		    carriageCollision != null &&
            !string.IsNullOrEmpty(data.splineName))
        {
            ICurvyBaked spline = FindCachedLocalSpline();

			float distFact = spline.DistanceToTF(data.layerSplineDist);
			Quaternion splineRotation = spline.GetOrientationFast (distFact);
			Vector3 splinePos = spline.InterpolateFast (distFact);

            Vector3 layerOffsetPos;
            Quaternion layerOffsetRot;
            data.GetSidePopperSplineOffset(visualiseDistanceToHugo, out layerOffsetPos, out layerOffsetRot);

            float carriageOffset = 0.0f;

            // Carriage 0 sits at offset 0. Each following carriage moves back along direction by
            // half the sum of its own length and the previous one's, so the carriages sit end to
            // end. For example, lengths 10, 6 and 8 give offsets 0, -8 and -15.
            for (int i = 0; i < carriageCollision.Length; i++)
            {
                if (carriageCollision[i] == null)
                {
                    // Spacing needs every earlier carriage's length, so the first missing
                    // collision ends the row.
                    break;
                }

                if (i > 0)
                {
                    carriageOffset -= 0.5f * (carriageCollision[i - 1].length + carriageCollision[i].length);
                }

				// A carriage without a mesh is skipped only after its offset has been counted, so
				// the carriages after it keep their places.
				if (carriageMeshes [i] == null) {
					continue;
				}

                Vector3 tmpOffset = data.direction * carriageOffset;

                // The carriage offset and the layer offset are added in the spline's frame at
                // layerSplineDist, then rotated and moved into world space by the parent's matrix.
                Matrix4x4 mat = parent.transform.localToWorldMatrix * 
								Matrix4x4.TRS (splinePos + splineRotation * (layerOffsetPos + tmpOffset), 
                                               splineRotation * layerOffsetRot, 
                                               Vector3.one);

                if (!gizmoMode)
                {
					carriageMeshes [i].DrawMeshes(mat);
                }
                else
                {
					Gizmos.color = new Color(0, 1, 0, 0.1f);
                    carriageMeshes[i].DrawGizmos(mat);
                    TrackObjectLayerView.DrawCollisionGizmos(mat, carriageCollision[i].gameObject);
                }
            }
        }
    }

    public override void CalculateRangeAndOriginFromModel(GameObject model, out float min, out float max)
    {
        // The true argument includes inactive children.
        MeshFilter[] filters = model.GetComponentsInChildren<MeshFilter>(true);
        if (filters.Length > 0)
        {
            // A zero direction falls back to the identity rotation, because there is no look
            // direction to build from.
            Quaternion inRotation = data.direction.magnitude > 0 ?
                                    Quaternion.LookRotation(data.direction) :
                                    Quaternion.identity;

            // We use origins instead of raw points in case a side popper has its own offset.
            Matrix4x4 localStartMat = Matrix4x4.TRS(data.startOffset + (Vector3)data.splineOffsetPos, inRotation * Quaternion.Euler(data.splineOffsetRot), Vector3.one);
            Matrix4x4 localEndMat = Matrix4x4.TRS(data.endOffset + (Vector3)data.splineOffsetPos, inRotation * Quaternion.Euler(data.splineOffsetRot), Vector3.one);

            // We collect all the points from both sides.
            Bounds localStartBounds = GameObject_Bounds.MeshBounds(filters, localStartMat * (Matrix4x4)model.transform.worldToLocalMatrix);
            Bounds localEndBounds = GameObject_Bounds.MeshBounds(filters, localEndMat * (Matrix4x4)model.transform.worldToLocalMatrix);
            localStartBounds.Encapsulate(localEndBounds);

            // We return the localspace ranges of the model VALIDATION: Origin still 0,0,0.
            min = localStartBounds.min.z;
            max = localStartBounds.max.z;
        }
        else
        {
            // With no mesh filters, the range is empty at zero.
            min = 0;
            max = 0;
        }
    }

    protected override void DrawGizmos(bool selected)
    {
        base.DrawGizmos(selected);

		DrawCarriages (true);

        Vector3 offsetPos;
        Quaternion offsetRot;
        data.GetSidePopperSplineOffset(data.startOffset, out offsetPos, out offsetRot);
        Vector3 endPos;
        Quaternion endRot;
        data.GetSidePopperSplineOffset(data.endOffset, out endPos, out endRot);
        // The side popper start point.
        offsetPos = transform.localToWorldMatrix.MultiplyPoint(offsetPos + Vector3.up);
        endPos = transform.localToWorldMatrix.MultiplyPoint(endPos + Vector3.up);
        offsetRot = transform.localToWorldMatrix.GetRotation() * offsetRot;
        endRot = transform.localToWorldMatrix.GetRotation() * endRot;

        Gizmos.color = Color.yellow;
        Gizmos.DrawRay(offsetPos, endPos - offsetPos);

        if (selected)
        {
            // Show the side position offset.
            ICurvyBaked splineLayer = parent.FindCachedLocalSpline(data.splineName);
            // The trigger box sits at the layer distance plus the intersection offset and the
            // start offset.
            float splinePositionInTrack = this.data.layerSplineDist + data.intersectionOffset + this.data.GetStartOffset();
            float splinePositionInTF = splineLayer.DistanceToTF(splinePositionInTrack);

            Color boundsColour;
            // A position before the spline start is shown in orange; otherwise it is shown in
            // green.
            if (splinePositionInTrack < 0.0f)
            {
                boundsColour = new Color(1, 0.6f, 0);
            }
            else
            {
                boundsColour = Color.green;
            }

            Gizmos.matrix = parent.transform.localToWorldMatrix * Matrix4x4.TRS(splineLayer.Interpolate(splinePositionInTF),
                                                                              splineLayer.GetOrientationFast(splinePositionInTF), Vector3.one);
            Gizmos.color = new Color(boundsColour.r, boundsColour.g, boundsColour.b, 1f);
            Gizmos.DrawWireCube(Vector3.zero, TriggerObjectData.kDefaultTriggerSize);
            Gizmos.color = new Color(boundsColour.r, boundsColour.g, boundsColour.b, 0.1f);
            Gizmos.DrawCube(Vector3.zero, TriggerObjectData.kDefaultTriggerSize);

            // Show the distance to track.
            splinePositionInTF = splineLayer.DistanceToTF(this.data.layerSplineDist + visualiseDistanceToHugo);
            Gizmos.color = new Color(boundsColour.r, boundsColour.g, boundsColour.b, 1f);
            Gizmos.matrix = parent.transform.localToWorldMatrix * Matrix4x4.TRS(splineLayer.Interpolate(splinePositionInTF),
                                                                              splineLayer.GetOrientationFast(splinePositionInTF),
                                                                              Vector3.one);
            Gizmos.DrawSphere(Vector3.up, 1f);
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
    }

    protected override void OnDrawGizmosSelected()
    {
        base.OnDrawGizmosSelected();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    public override void Update()
    {
        base.Update();
    }
}
