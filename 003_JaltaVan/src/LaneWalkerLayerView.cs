/*
 * Draws the editor gizmos for one lane-walker layer on its parent's spline. It takes the layer's
 * start distance and the activator offset from the data, turns both into points on the cached
 * local spline, and marks them. The lane curve is always drawn. The activator box and the start
 * line are drawn only when this object itself is selected. The model and collision types it
 * expects are reported to the base view through the two type overrides.
 */
using UnityEngine;
using System;


[ExecuteInEditMode]
public class LaneWalkerLayerView : TrackObjectLayerView
{
    public LaneWalkerData data
    {
        get
        {
            return (LaneWalkerData)base.data;
        }
    }

    public LaneWalkerLayerView()
    {

    }

    protected override string GetTrackObjectTypeName ()
    {
        return "WalkerV2";
    }

    public override Type GetExpectedModelType()
    {
        return typeof(LaneWalkerModel);
    }

    public override Type GetExpectedCollisionType()
    {
        return typeof(LaneWalkerCollision);
    }


    // Editor.
    protected override void OnDrawGizmos()
    {
        DrawGizmos(false);
    }

    // Editor.
    protected override void OnDrawGizmosSelected()
    {
        DrawGizmos(true);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    public override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// Draws nothing when there is no parent or track, when the parent hides gizmos, or when no
    /// local spline is cached.
    /// </summary>
    protected override void DrawGizmos (bool selected)
    {
        base.DrawGizmos (selected);

		if (parent == null ||
		    parent.refTrack == null ||
		    parent.hideGizmos == true)
			return;

		ICurvyBaked spline = FindCachedLocalSpline ();
		if (spline == null)
			return;

        // Both distances are in meters along the track. For example, layerSplineDist 100 and
        // startOffset 5 give 105, and an activator offset of 20 then gives an intersection at 125.
        float targetLayerDistInTrack = data.layerSplineDist + data.startOffset;
        float intersectionDist = targetLayerDistInTrack + data.CalculateActivatorOffsetFromStart();

		// General gizmo visualisation.
		Gizmos.color = selected ? Color.blue : new Color(1,1,1,0.25f);

        // Draw the gizmo straight down the middle of the lane.
        data.DrawGizmoSplineOffsetCurve(spline, parent.transform.localToWorldMatrix);

		// Draw the activator.
		Color activatorDebugColor = new Color (0, 1, 0, 0.1f);

        if (selected && IsSelectedDirectly())
        {
            // Draw the handle in the centre of the lane.
            DrawHandle(transform.localToWorldMatrix, selected, transform.up * LaneWalkerData.kDefaultActivatorSize.y * 0.5f,
                       "Intersection");

			// The spline is sampled by TF, not by meters, so both track distances are converted
			// before positions and rotations are looked up.
			float intersectionDistInTrack = spline.DistanceToTF(intersectionDist);
			float wantedCenterDistInTrack = spline.DistanceToTF(targetLayerDistInTrack);
        	float activatorOutsideTrackDist = 0.0f;
			// This keeps the part of the distance that falls outside the spline. With the example
			// above on a 120 m spline, 125 leaves 5, and a distance of -3 leaves -3. The box is
			// then pushed that far along the parent's rotated z axis.
			if (intersectionDist < 0.0f)
				activatorOutsideTrackDist = intersectionDist;
			else if (intersectionDist > spline.Length)
				activatorOutsideTrackDist = intersectionDist - spline.Length;

            // Draw the activator.
            Vector3 kActivatorSize = new Vector3(15f, 1, 0.05f);
            // The gizmo matrix places the activator box at the intersection point, using the
            // spline's rotation there, so the cube can be drawn around the origin.
            Gizmos.matrix = Matrix4x4.TRS (GetPosition(intersectionDistInTrack) + (parent.transform.rotation * new Vector3(0, 0, activatorOutsideTrackDist)),
                                           GetRot (intersectionDistInTrack),
                                           Vector3.one);
            Gizmos.color = activatorDebugColor;
            Gizmos.DrawCube (Vector3.zero, kActivatorSize);
            Gizmos.color = new Color (0, 1, 0, 0.5f);
            Gizmos.DrawWireCube (Vector3.zero, kActivatorSize);
            DrawHandle (Gizmos.matrix, selected, Vector3.up + Vector3.up * kActivatorSize.y * 0.5f,
                        "Activator");


            // Draw the 'start' AKA target layer line.
			float startOutsideTrackDist = 0.0f;
			// This is the same overshoot rule as for the activator, applied to the start line at
			// targetLayerDistInTrack.
			if (targetLayerDistInTrack < 0.0f)
				startOutsideTrackDist = targetLayerDistInTrack;
			else if (targetLayerDistInTrack > spline.Length)
				startOutsideTrackDist = targetLayerDistInTrack - spline.Length;

            Gizmos.color = activatorDebugColor;
            float activatorSize = 1.5f;
            Gizmos.matrix = Matrix4x4.TRS (GetPosition(wantedCenterDistInTrack) + (parent.transform.rotation * new Vector3(0, 0, startOutsideTrackDist)),
                                           GetRot (wantedCenterDistInTrack),
                                           Vector3.one);
            // The start marker is a thin, flat, tall cube facing along the track, 1.5 wide and 10
            // high.
            Gizmos.DrawCube (Vector3.zero, new Vector3 (activatorSize, 10, 0.05f));
            DrawHandle (Gizmos.matrix, selected, Vector3.up + Vector3.up * kActivatorSize.y * 0.5f,
                        "Start");
        }
        // The matrix is reset here because the selected branch leaves it at the last TRS. Without
        // the reset, gizmos drawn later would be moved.
        Gizmos.matrix = Matrix4x4.identity;
    }

    public static void DrawHandle(Matrix4x4 mat, bool isSelected, Vector3 offset, string label)
    {
    }
}
