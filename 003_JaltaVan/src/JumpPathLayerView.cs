/*
 * Previews a jump path on the track in the editor. It computes points along the layer's spline
 * with the data's CalcSplineJumpPositions at a chosen speed, then draws a mesh at each point.
 * BuildVisualisation loads one mesh set per coin-jump upgrade pickup path, plus a placeholder set
 * stacked from the data's fallback and placeholder paths. DrawJumpVisualisation then picks a
 * visualiser for each point. Gizmos trace the arc at minimum, maximum and blended speed, or at
 * rocket boost speed for sky jumps.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using ResourceMan;

public class JumpPathLayerView : TrackObjectLayerView
{

    /// <summary>
    /// Static, so every jump view previews the same upgrade level; it is passed to
    /// GetCoinJumpPickup to choose the pickup each boost-jump point shows.
    /// </summary>
    public static int viewCoinJumpUpgradeLevel = 0;

    /// <summary>
    /// Blend factor between the controller's MinVelocity and MaxVelocity for the previewed arc; for
    /// example min 10 and max 20 at 0.5 give 15.
    /// </summary>
    public static float viewVelocityPercentage = 0.5f;

    MeshVisualiser placeholderPickupVisualiser;
    /// <summary>
    /// Keyed by pickup asset path, so each path is built once; the dictionary is emptied in
    /// DestroyVisualisation.
    /// </summary>
    Dictionary<string, MeshVisualiser> pickupVisualisers;

    public JumpPathData jumpData { get { return (JumpPathData)data; } }

    public static float viewVelocity { get { return Mathf.Lerp(StaticTrackServiceProvider.Get().hugoController.MinVelocity, StaticTrackServiceProvider.Get().hugoController.MaxVelocity, viewVelocityPercentage); } }

    public override ResManAsset GetModelPrefabPathAttrib()
    {
        return new ResourceMan.ResManAsset()
        {
            extension = ".prefab",
        };
    }

    public override ResManAsset GetCollisionPrefabPathAttrib()
    {
        return new ResourceMan.ResManAsset()
        {
            extension = ".prefab",
        };
    }

    /// <summary>
    /// Label used in the layer prefix name; missing data and unlisted jump types fall back to
    /// "Jump".
    /// </summary>
    protected override string GetTrackObjectTypeName()
    {
        if (jumpData != null)
        {
            switch (jumpData.jumpType)
            {
                case JumpPathData.eJumpType.Standard:
                    return "Jump";
                case JumpPathData.eJumpType.BoostJump:
                    return "JumpBoost";
                case JumpPathData.eJumpType.SkyJump:
                    return "JumpSky";
            }
        }
        return "Jump";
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

    /// <summary>
    /// Clears the dictionary as well as destroying meshes, so the next BuildVisualisation loads
    /// every pickup path again.
    /// </summary>
    public override void DestroyVisualisation()
    {
        base.DestroyVisualisation();

        // Destroy the pickup visualisers
        if (pickupVisualisers != null)
        {
            foreach (KeyValuePair<string, MeshVisualiser> pair in pickupVisualisers)
            {
                pair.Value.DestroyMeshes();
            }

            pickupVisualisers.Clear();
        }

        if (placeholderPickupVisualiser != null)
            placeholderPickupVisualiser.DestroyMeshes();
    }

    public override void BuildVisualisation()
    {
        base.BuildVisualisation();

        if (pickupVisualisers == null)
            pickupVisualisers = new Dictionary<string, MeshVisualiser>();

        // Without a parent layer nothing can be loaded, so the dictionary stays empty and inner
        // boost-jump points draw nothing.
        if (parent)
        {
            var manager = StaticTrackServiceProvider.Get().pickupManager;
  
            // Build the visualisers for each pickup in this jump
            foreach ( PickupManager.CoinJumpUpgrade upgrade in manager.m_CoinJumpUpgrades)
            {
                foreach(var path in upgrade.m_Pickups.Select(level => level.m_PickupPath))
                {
                    // Several upgrade levels may name the same pickup path; the check keeps one
                    // visualiser per path.
                    if (!pickupVisualisers.ContainsKey(path))
                    {
                        GameObject pickupPrefab = parent.LoadThemedPrefab<GameObject>(path);

                        // A failed load is logged and skipped, so points that map to that path
                        // find no visualiser and are not drawn.
                        if (pickupPrefab == null)
                        {
                            Debug.LogError("Couldn't load pickup:" + path, gameObject);
                        }
                        else
                        {
                            MeshVisualiser vis = new MeshVisualiser();

                            // The prefab root's worldToLocalMatrix makes mesh placement relative
                            // to the prefab root, not to where the asset sits in the world.
                            vis.BuildGameObject(pickupPrefab, pickupPrefab.transform.worldToLocalMatrix);

                            pickupVisualisers.Add(path, vis);

                        }
                    }

                }

            }
        }

        // Build The PlaceholderPickup visualiser
        if (placeholderPickupVisualiser == null)
            placeholderPickupVisualiser = new MeshVisualiser();

        // The placeholder visualiser is created before this return, so it exists even when there
        // is no parent.
        if (!parent)
        {
            return;
        }

        List<string> paths = new List<string>();

        // When present, the fallback goes first, so it gets slot 0 in the vertical stack; when
        // empty, the placeholder paths move down one slot.
        if (!string.IsNullOrEmpty(jumpData.fallbackPlaceholderPickup))
            paths.Add(jumpData.fallbackPlaceholderPickup);

        paths.AddRange(jumpData.placeholderPickups);

        PlaceholderPickupLayerView.BuildPlaceholderPickupMeshVisualiser(placeholderPickupVisualiser, parent, paths);
    }


    protected override void DrawVisualisation()
    {
        DrawJumpVisualisation(true);
    }

    void DrawJumpVisualisation(bool drawMeshNotGizmo)
    {
        if (parent == null || parent.refTrack == null)
            return;

        ICurvyBaked layerBake = FindCachedLocalSpline();

        if (layerBake == null)
            return;

        // Sky jumps are previewed at rocket boost speed; other types use the blended view speed,
        // as in viewVelocity.
        float velocity;

        if (jumpData.jumpType == JumpPathData.eJumpType.SkyJump)
        {
            velocity = StaticTrackServiceProvider.Get().hugoController.m_RocketBoostSpeed;
        }
        else
        {
            velocity = Mathf.Lerp(StaticTrackServiceProvider.Get().hugoController.MinVelocity, StaticTrackServiceProvider.Get().hugoController.MaxVelocity, viewVelocityPercentage);
        }

        List<Vector3> pointsPos = new List<Vector3>();
        List<Quaternion> pointsRot = new List<Quaternion>();

        // we always calc whole range, as we can't guarantee frame consistency
        jumpData.CalcSplineJumpPositions(ref pointsPos, ref pointsRot, velocity, layerBake, 0, float.MaxValue, 1f);

        // Drawing depends on this count: for boost jumps the last index is the placeholder point.
        int pointsCount = pointsPos.Count;
        for (int i = 0; i < pointsPos.Count; i++)
        {
            Matrix4x4 objectMatrix = parent.transform.localToWorldMatrix 
                * Matrix4x4.TRS(pointsPos[i], pointsRot[i], Vector3.one);

            MeshVisualiser visualiserToUse = null;
            // For a boost jump, the last point shows the placeholder stack instead of a coin
            // pickup.
            if( jumpData.jumpType == JumpPathData.eJumpType.BoostJump &&
                i == (pointsCount - 1)  )
            {
                // Last pickup of a jump path is the PlaceholderPickup
                visualiserToUse = placeholderPickupVisualiser;
            }

            // Non-boost jumps draw the base model at every point and override the choice made just
            // above.
            if ( jumpData.jumpType != JumpPathData.eJumpType.BoostJump )
                visualiserToUse = visualiser;
            else
            if( i < pointsCount-1)
            {
                // Fraction along the path; with 5 points, i = 2 gives 2/4 = 0.5. The last point
                // never reaches this line, so a one-point path never divides by zero.
                float percentage = i / (float)(pointsCount - 1);
                string pickup = StaticTrackServiceProvider.Get().pickupManager.GetCoinJumpPickup( viewCoinJumpUpgradeLevel, percentage );

                // If the pickup path was never loaded, TryGetValue leaves visualiserToUse null and
                // the point is skipped.
                if (pickupVisualisers != null)
                    pickupVisualisers.TryGetValue(pickup, out visualiserToUse);
            }

            if (visualiserToUse != null)
            {
                // True when called from DrawVisualisation and false from DrawGizmos, so the same
                // per-point choice serves both.
                if( drawMeshNotGizmo )
                    visualiserToUse.DrawMeshes(objectMatrix);
                else
                    visualiserToUse.DrawGizmos(objectMatrix);
            }
        }
    }

    protected override void DrawGizmos(bool selected)
    {
        {
            // Unlike the base gizmo drawing, this does not check IsConfigActive or
            // TrackSystemHelper.hideTrackGizmos; it draws its own arcs.
            if (parent == null || parent.refTrack == null || parent.hideGizmos)
                return;

            ICurvyBaked layerBake = FindCachedLocalSpline();

            if (layerBake == null)
                return;

            List<Vector3> pointsPos = new List<Vector3>();
            List<Quaternion> pointsRot = new List<Quaternion>();

            // A sky jump has a single speed, so one green line is drawn.
            if (jumpData.jumpType == JumpPathData.eJumpType.SkyJump)
            {
                Gizmos.matrix = parent.transform.localToWorldMatrix;
                Gizmos.color = Color.green;
                jumpData.CalcSplineJumpPositions(ref pointsPos, ref pointsRot, StaticTrackServiceProvider.Get().hugoController.m_RocketBoostSpeed, layerBake, 0, layerBake.Length, 1);
                TrackLayer.GizmosDrawLine(pointsPos);
            }
            else
            {
                // draw as a range
                float min = StaticTrackServiceProvider.Get().hugoController.MinVelocity;
                float max = StaticTrackServiceProvider.Get().hugoController.MaxVelocity;

                Gizmos.matrix = parent.transform.localToWorldMatrix;

                Gizmos.color = Color.green;
                // Green is the arc at minimum speed, red the arc at maximum speed and grey the
                // previewed blend. Together they show the spread of possible landings.
                jumpData.CalcSplineJumpPositions(ref pointsPos, ref pointsRot, min, layerBake, 0, layerBake.Length, 1);
                TrackLayer.GizmosDrawLine(pointsPos);

                Gizmos.color = Color.red;
                jumpData.CalcSplineJumpPositions(ref pointsPos, ref pointsRot, max, layerBake, 0, layerBake.Length, 1);
                TrackLayer.GizmosDrawLine(pointsPos);

                Gizmos.color = Color.grey;
                jumpData.CalcSplineJumpPositions(ref pointsPos, ref pointsRot, Mathf.Lerp(min, max, viewVelocityPercentage), layerBake, 0, layerBake.Length, 1);
                TrackLayer.GizmosDrawLine(pointsPos);

                Gizmos.matrix = Matrix4x4.identity;
            }

            // Sets the default colour before the per-point gizmos are drawn.
            Gizmos.color = GetDefaultGizmoColour(selected);

            DrawJumpVisualisation(false);

            if (selected && IsSelectedDirectly())
            {
                DrawPoolingRangeGizmos();
            }
        }
    }
}
