/*
 * Places a row of pickups along one stretch of the parent's spline and draws them in the editor.
 * RefreshData fills targetLayerPos and targetLayerRot with one pose per pickup, stored in the
 * parent's local space. The poses are spaced pathData.spacing meters apart, from layerSplineDist
 * to the end of the zone. BuildVisualisation creates a thin tube mesh along the zone and loads the
 * pickup prefab into a MeshVisualiser. DrawVisualisation and DrawGizmos then draw that visualiser
 * once for each stored pose, multiplied by the parent's localToWorldMatrix, along with the tube
 * mesh. Both the poses and the tube use GetPickupSplineOffset with the distance from the zone
 * start, so the line follows the pickups.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using ResourceMan;


public class PickupPathLayerView : TrackObjectLayerView
{
	private Mesh lineVisualisation;
	private MeshVisualiser pickupVisualiser;
	/// <summary>
	/// This list and targetLayerRot are parallel, one entry per pickup. Both are rebuilt from
	/// scratch on each refresh.
	/// </summary>
	[HideInInspector] public List<Vector3> targetLayerPos;
	[HideInInspector] public List<Quaternion> targetLayerRot;

	public PickupPathData pathData
    {
        get
        {
            return (PickupPathData)data;
        }
    }

    public PickupPathLayerView()
	{
    }

	protected override string GetTrackObjectTypeName ()
    {
        // Sky pickups report a different track object type name from ground pickups.
        if (pathData.skyPickup)
        {
            return "PathSky";
        }
        return "Path";
    }

	public override Type GetExpectedModelType()
    {
        // We use a hardcoded path normally.
        return null;
    }

    public override Type GetExpectedCollisionType()
    {
        // We don't have collision.
        return null;
    }

    public override ResManAsset GetModelPrefabPathAttrib()
    {
        return new ResManAsset(null, ".prefab");
    }

    public override ResManAsset GetCollisionPrefabPathAttrib()
    {
        return new ResManAsset(null, ".prefab");
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected override void Awake()
    {
        base.Awake();
	}

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos ();
	}

	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected ();
	}

	public override void Update()
	{
		base.Update ();
    }

    protected override void RefreshData()
    {
        base.RefreshData();

        if (parent != null &&
            FindCachedLocalSpline() != null)
        {
            // Poses are recomputed only when a parent and a cached spline both exist. Otherwise
            // the previous lists are kept.
            UpdateTargetPositions(this.transform, FindCachedLocalSpline(), parent.transform.localToWorldMatrix);
        }
    }

    /// <summary>
    /// Samples run from layerSplineDist up to min(spline.Length, layerSplineDist + zoneLength), and
    /// both ends are included. For example, a start of 10, a zone of 5 and spacing 2 give samples
    /// at 10, 12 and 14, so three pickups at local distances 0, 2 and 4. If the start is past the
    /// spline's end, the lists stay empty.
    /// </summary>
    void UpdateTargetPositions(Transform targetTransform, ICurvyBaked spline, Matrix4x4 splineTransform)
    {
        targetLayerPos = new List<Vector3>();
        targetLayerRot = new List<Quaternion>();
        float targetLayerDistInTrack = pathData.layerSplineDist;

        float distance = 0.0f;
        float maxZoneLength = Mathf.Min(spline.Length, targetLayerDistInTrack + pathData.zoneLength);
        while (targetLayerDistInTrack <= maxZoneLength)
        {
			float distValue = spline.DistanceToTF(targetLayerDistInTrack);

			// The spline point is taken to world space by splineTransform and then back into the
			// parent's local space. Rotation is treated the same way, so the stored pose is
			// parent-relative.
			Vector3 splineWorldPos = spline.InterpolateFast (distValue);
            splineWorldPos = splineTransform.MultiplyPoint(splineWorldPos);
            splineWorldPos = parent.transform.InverseTransformPoint(splineWorldPos);
			Quaternion worldRotation = Quaternion.Inverse (parent.transform.rotation) *
                                         splineTransform.GetRotation() *
										 spline.GetOrientationFast(distValue);

			Vector3 layerOffsetPos;
            Quaternion layerOffsetRot;
			// The offset is looked up by the distance from the zone start, not by the track
			// distance.
			pathData.GetPickupSplineOffset(distance, out layerOffsetPos, out layerOffsetRot);
			
			// The layer offset is given in the spline's frame, so it is rotated by the spline
			// orientation before it is added.
			Vector3 worldPos = splineWorldPos + worldRotation * layerOffsetPos;

            targetLayerPos.Add(worldPos);
            targetLayerRot.Add(worldRotation * layerOffsetRot);
            distance += pathData.spacing;
			targetLayerDistInTrack += pathData.spacing;

            // Incase we are asked for spacing 0 due to some development error.
            if (pathData.spacing < 0.1f)
            {
                // Spacing below 0.1, including zero or a negative value, stops the loop after the
                // first pickup instead of running forever.
                break;
            }
        }
    }

    /// <summary>
    /// The object's pose is the pickup offset at distance 0, moved by this transform. Scale stays
    /// one because the spacing defines the layout.
    /// </summary>
    public override void GetObjectPosition(out Vector3 pos, out Quaternion rot, out Vector3 scale)
    {
        pathData.GetPickupSplineOffset(0, out pos, out rot);
        pos = transform.localToWorldMatrix.MultiplyPoint(pos);
        rot = transform.localToWorldMatrix.GetRotation() * rot;
        scale = Vector3.one; // The 'scale' is defined by how the user spaces pickups out.
    }

    public override void DestroyVisualisation()
    {
        base.DestroyVisualisation();
        if (lineVisualisation != null)
        {
            // The mesh is cleared rather than dropped, because UpdateLineVisualisation appends to
            // whatever vertices the mesh already holds.
            lineVisualisation.Clear();
        }
        if (pickupVisualiser != null)
        {
            pickupVisualiser.DestroyMeshes();
        }
    }

	public override void BuildVisualisation()
	{
		ICurvyBaked spline = FindCachedLocalSpline();
        if (spline == null ||
            !parent)
		{
			return;
		}

		// The timeframe of generating a visualisation is not really fast...considering initialisation of game.
        float layerDistInTF	= spline.DistanceToTF(pathData.layerSplineDist);
        float endLayerDistInTF	= spline.DistanceToTF(pathData.layerSplineDist + pathData.zoneLength);

        // Mesh generation - line.
        if (lineVisualisation == null)
        {
            lineVisualisation = new Mesh();
        }
		// The first pass builds the offset line with five samples per started meter; for example,
		// a zone of 4.2 gives 25 samples and 26 rings. A zone of zero gives 0 samples, and no line
		// is built.
		UpdateLineVisualisation(lineVisualisation, spline, 
                                parent.transform.localToWorldMatrix,
								layerDistInTF,
				                endLayerDistInTF,
				                Mathf.CeilToInt (pathData.zoneLength) * 5, 0.05f, true);
		// The second pass appends an unoffset centre line to the same mesh with two samples per
		// meter, so the mesh holds two tubes.
		UpdateLineVisualisation(lineVisualisation, spline, 
                                parent.transform.localToWorldMatrix,
                                layerDistInTF,
                                endLayerDistInTF,
                                Mathf.CeilToInt(pathData.zoneLength) * 2, 0.05f, false);

        // Mesh generation - pickups.
        GameObject go = GetModelPrefab();
        if (go != null)
        {
            if (pickupVisualiser == null)
            {
                pickupVisualiser = new MeshVisualiser();
            }
            pickupVisualiser.BuildGameObject(go, go.transform.worldToLocalMatrix);
        }
    }

    protected override void DrawVisualisation()
    {
		base.DrawVisualisation ();
		if (targetLayerPos == null ||
            parent == null)
			return;

        if (pickupVisualiser != null)
        {
            // Each stored pose is parent-local, so the parent's localToWorldMatrix is applied in
            // front of it.
            for (int i = 0; i < targetLayerPos.Count; i++)
            {
				Matrix4x4 matrix = parent.transform.localToWorldMatrix * Matrix4x4.TRS (targetLayerPos [i], targetLayerRot [i], Vector3.one);
                pickupVisualiser.DrawMeshes(matrix);
            }
        }

        // Line Visualisation.
        if (lineVisualisation != null)
        {
            // The tube vertices were built in the parent's local space, so they are drawn with the
            // parent's matrix.
            DrawMesh(lineVisualisation, parent.transform.localToWorldMatrix);
        }
    }

	protected override void DrawGizmos(bool selected)
    {
        base.DrawGizmos(selected);

        if (pickupVisualiser == null ||
            parent == null)
            return;

        Gizmos.color = GetDefaultGizmoColour(selected);

        for (int i = 0; i < targetLayerPos.Count; i++)
        {
            Matrix4x4 matrix = parent.transform.localToWorldMatrix * Matrix4x4.TRS(targetLayerPos[i], targetLayerRot[i], Vector3.one);
            pickupVisualiser.DrawGizmos(matrix);
        }
    }

    void DrawMesh(Mesh mesh, Matrix4x4 transform)
    {
        // This issues one Graphics.DrawMesh per submesh index.
        for (int i = 0; i < mesh.subMeshCount; i++)
        {
            Graphics.DrawMesh(mesh, transform,
                              null, 0, null, i);
        }
    }

    /// <summary>
    /// Appends a square tube with sides of length width to the mesh. At each of samples+1 TF
    /// values, evenly spaced, it places a 4-vertex square. Each square is capped with 2 triangles
    /// and joined to the previous square by 4 quads. For example, 10 samples add 44 vertices and
    /// 11×2 + 10×8 = 102 triangles.
    /// </summary>
    void UpdateLineVisualisation(Mesh mesh, ICurvyBaked spline, Matrix4x4 splineTransform, float startTf, float endTf, int samples, float width, bool useOffset)
    {
        if (samples == 0)
        {
            return;
        }

        List<Vector3> verts = new List<Vector3>();
        List<int> tris = new List<int>();
        List<Vector3> normals = new List<Vector3>();
        verts.AddRange(mesh.vertices);
        normals.AddRange(mesh.normals);
        // The existing triangles are read only when the mesh has vertices, so an empty mesh starts
        // with an empty index list.
        if (mesh.vertexCount > 0)
        {
            tris.AddRange(mesh.GetTriangles(0));
        }

        Vector3[] rectDef = new Vector3[]
        {
            new Vector3 (-width*0.5f, -width*0.5f, 0.0f),
            new Vector3 (-width*0.5f, width*0.5f, 0.0f),
            new Vector3 (width*0.5f, width*0.5f, 0.0f),
            new Vector3 (width*0.5f, -width*0.5f, 0.0f),
        };
        int[] prevIndices = null;

        float originDist = spline.TFToDistance(startTf);

        for (int i = 0; i <= samples; i++)
        {
            // The steps are even in TF, not in meters, so the ring spacing in meters can vary
            // along the spline.
            float tfi = ((endTf - startTf) * (i / (float)samples)) + startTf;
            float disti = spline.TFToDistance(tfi);
            // Spline-space points go through splineTransform to world space and then through the
            // parent's inverse to parent-local space, matching how DrawVisualisation draws the
            // mesh.
            Vector3 pos = (parent.transform.worldToLocalMatrix * splineTransform).MultiplyPoint(spline.InterpolateFast(tfi));
            Quaternion rot = parent.transform.worldToLocalMatrix.GetRotation() * splineTransform.GetRotation() * spline.GetOrientationFast(tfi);

            // Get a smooth offset based on interpolating the track.
            Vector3 posOffset;
            Quaternion rotOffset;
            if (useOffset)
            {
                // The offset distance is measured from the tube's start, just as pickups use their
                // distance from the zone start.
                pathData.GetPickupSplineOffset(disti - originDist, out posOffset, out rotOffset);
            }
            else
            {
                posOffset = Vector3.zero;
                rotOffset = Quaternion.identity;
            }

            Vector3[] meshPts = new Vector3[4];
            int[] curIndices = new int[4];
            for (int j = 0; j < 4; j++)
            {
                // The offset is added to each corner before rotating, so the square is moved
                // within the spline's frame.
                meshPts[j] = pos + rot * (rectDef[j] + posOffset);
                curIndices[j] = verts.Count;
                verts.Add(meshPts[j]);
                normals.Add(new Vector3(0, 0, 1));
            }

            {
                // These two triangles fill the ring's own square face.
                tris.Add(curIndices[2]);
                tris.Add(curIndices[1]);
                tris.Add(curIndices[0]);
                tris.Add(curIndices[0]);
                tris.Add(curIndices[3]);
                tris.Add(curIndices[2]);
            }
            if (prevIndices != null)
            {
                // The four side faces connect this ring to the previous one. Each face is two
                // triangles over corner pairs 1-0, 2-3, 1-2 and 0-3.
                tris.Add(curIndices[1]);
                tris.Add(prevIndices[1]);
                tris.Add(prevIndices[0]);
                tris.Add(curIndices[0]);
                tris.Add(curIndices[1]);
                tris.Add(prevIndices[0]);

                tris.Add(curIndices[2]);
                tris.Add(prevIndices[3]);
                tris.Add(prevIndices[2]);
                tris.Add(curIndices[2]);
                tris.Add(curIndices[3]);
                tris.Add(prevIndices[3]);

                tris.Add(curIndices[1]);
                tris.Add(prevIndices[2]);
                tris.Add(prevIndices[1]);
                tris.Add(curIndices[1]);
                tris.Add(curIndices[2]);
                tris.Add(prevIndices[2]);

                tris.Add(curIndices[0]);
                tris.Add(prevIndices[0]);
                tris.Add(prevIndices[3]);
                tris.Add(curIndices[3]);
                tris.Add(curIndices[0]);
                tris.Add(prevIndices[3]);
            }

            prevIndices = curIndices;
        }

        mesh.vertices = verts.ToArray();
        mesh.SetTriangles(tris.ToArray(), 0);
        mesh.normals = normals.ToArray();
        // The fixed (0,0,1) normals added above are overwritten here by recalculated ones.
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.Optimize();
    }
}
