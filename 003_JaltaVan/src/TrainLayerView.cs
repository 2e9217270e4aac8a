/*
 * Builds and draws an editor-side preview of a train layer. For each carriage in TrainData it
 * loads the themed model, collision and optional pickup prefabs, and wraps the model and pickup in
 * MeshVisualiser objects. BuildVisualisation must run before drawing. DrawCarriages then lays the
 * built carriages back along the layer's baked spline and either draws meshes or, when called from
 * DrawGizmos, collision gizmos and outlines. DestroyVisualisation frees the meshes, and
 * RefreshName labels the layer from the carriage count and the first carriage's model.
 */
using UnityEngine;
using ResourceMan;
using Curvy;

public class TrainLayerView : LaneWalkerLayerView
{
    /// <summary>
    /// Both this property and data return the base data cast to TrainData.
    /// </summary>
    public TrainData trainData { get { return data; } }
    private TrainCarriageModel[]     carriageModels;
    private TrainCarriageCollision[] carriageCollision;
    private MeshVisualiser[]         carriageMeshes;
    private MeshVisualiser[] pickupMeshes;

    public new TrainData data { get { return (TrainData)base.data; } }

    protected override string GetTrackObjectTypeName() {
        return "TrainV2";
    }
    public override void RefreshName()
    {
        if (this.data != null) {
            string trainDes = string.Empty;
            if (this.data.carriageData != null) {
                string carriageName = "Carriage";
                if (this.data.carriageData.Length > 0 && this.data.carriageData[0].carriageModel != null)
                    carriageName = ResourceMan.ResMan.PrettyAssetName(this.data.carriageData[0].carriageModel);
                // Example: three carriages with a first model set give the layer prefix, then "3x
                // " and that model's pretty asset name.
                trainDes = string.Empty + this.data.carriageData.Length + "x " + carriageName;
            }
            this.name = this.GetLayerPrefixName() + " " + trainDes;
        }
    }

    public override void DestroyVisualisation()
    {
        if (this.carriageMeshes != null) {
            for (int i = 0; i < this.carriageMeshes.Length; i++) {
                if (this.carriageMeshes[i] != null) this.carriageMeshes[i].DestroyMeshes();
            }
        }
        this.carriageModels = null;
        this.carriageCollision = null;
        if (this.pickupMeshes != null) {
            for (int i = 0; i < this.pickupMeshes.Length; i++) {
                if (this.pickupMeshes[i] != null) this.pickupMeshes[i].DestroyMeshes();
            }
        }
        this.pickupMeshes = null;
    }

    public override void BuildVisualisation()
    {
        if (this.parent == null) return;
        if (this.trainData.carriageData != null) {
            // All four arrays share the carriage count so that one index addresses a carriage in
            // each; an entry stays null when its prefab fails to load.
            this.carriageMeshes = new MeshVisualiser[this.trainData.carriageData.Length];
            this.pickupMeshes = new MeshVisualiser[this.trainData.carriageData.Length];
            this.carriageModels = new TrainCarriageModel[this.carriageMeshes.Length];
            this.carriageCollision = new TrainCarriageCollision[this.carriageMeshes.Length];
            for (int i = 0; i < this.trainData.carriageData.Length; i++) {
                TrainData.Carriage carriage = this.trainData.carriageData[i];
                GameObject modelGameObject = this.parent.LoadThemedPrefab<GameObject>(carriage.carriageModel);
                // A missing model or collision prefab skips the whole carriage and leaves its mesh
                // slot null, and drawing skips null slots.
                if (modelGameObject == null) continue;
                GameObject collisionGameObject = parent.LoadThemedPrefab<GameObject>(carriage.carriageCollision);
                if (collisionGameObject == null) continue;
                this.carriageModels[i] = modelGameObject.GetComponent<TrainCarriageModel>();
                this.carriageCollision[i] = collisionGameObject.GetComponent<TrainCarriageCollision>();
                this.carriageMeshes[i] = new MeshVisualiser();
                this.carriageMeshes[i].BuildGameObject(modelGameObject, modelGameObject.transform.worldToLocalMatrix);
                // Pickup meshes are optional for each carriage.
                if (string.IsNullOrEmpty(carriage.pickupModel)) continue;
                GameObject pickupGameObject = this.parent.LoadThemedPrefab<GameObject>(carriage.pickupModel);
                if (pickupGameObject == null) continue;
                this.pickupMeshes[i] = new MeshVisualiser();
                this.pickupMeshes[i].BuildGameObject(pickupGameObject, pickupGameObject.transform.worldToLocalMatrix);
            }
        }
    }

    protected override void DrawVisualisation() {
        this.DrawCarriages(false);
    }

    private void DrawCarriages(bool gizmoMode)
    {
        // Drawing needs a reference track, built meshes and a spline name; a missing baked spline
        // is logged and nothing is drawn.
        if (this.parent && this.parent.refTrack && this.carriageMeshes != null && !string.IsNullOrEmpty(this.trainData.splineName)) {
            float trainLength = TrainData.GetTotalTrainLength(this.carriageCollision);
            ICurvyBaked spline = this.FindCachedLocalSpline();
            if (spline == null) {
                Debug.LogError("Baked Spline not found: " + this.data.splineName, this.gameObject);
                return;
            }
            Quaternion carriageRotation = this.trainData.speedFactor > 0 ? Quaternion.Euler(0, 180, 0) : Quaternion.identity;
            float carriageTotalDistance = 0;
            float carriageScaleZ = this.data.CalculateScaleZRelativeToHugo();
            bool inReverse = this.data.speedFactor > 1;
            int prevCarriageIndex = -1;
            for (int i = 0; i < this.carriageMeshes.Length; i++) {
                int index;
                if (!inReverse) index = i;
                else index = this.carriageMeshes.Length - 1 - i;
                if (this.carriageMeshes[index] == null) continue;
                // Each carriage centre lies half its own length plus half the previously drawn
                // carriage's length further back, scaled by carriageScaleZ. Example: lengths 10
                // and 8 at scale 1 give totals 5 and 14. Skipped carriages do not update
                // prevCarriageIndex, so the spacing follows the last carriage actually drawn.
                float newCarriageDistance = this.carriageCollision[index].carriageLength * 0.5f;
                if (prevCarriageIndex != -1) newCarriageDistance += this.carriageCollision[prevCarriageIndex].carriageLength * 0.5f;
                newCarriageDistance *= carriageScaleZ;
                carriageTotalDistance += newCarriageDistance;
                // The running total is subtracted along trainData.direction from the layer's
                // spline distance, then converted to a TF for the spline lookups.
                float carriageDistance = this.trainData.layerSplineDist - this.trainData.direction * carriageTotalDistance;
                float carriageTF = spline.DistanceToTF(carriageDistance);
                Vector3 splineOffset;
                Quaternion rotationOffset;
                // The lane walker offset is evaluated at startDistance minus the running total, so
                // each carriage gets its own offset and rotation.
                this.trainData.GetLaneWalkerTotalSplineOffset(this.data.startDistance - carriageTotalDistance, out splineOffset, out rotationOffset);
                Quaternion splineOrientation = spline.GetOrientationFast(carriageTF);
                Vector3 carriagePos = spline.InterpolateFast(carriageTF) + splineOrientation * splineOffset;
                Quaternion carriageOrientation = splineOrientation * rotationOffset;
                // The parent's world matrix is already applied here, which is why DrawGizmos
                // resets Gizmos.matrix to identity; Abs keeps the Z scale non-negative.
                Matrix4x4 carriageMatrix = this.parent.transform.localToWorldMatrix * Matrix4x4.TRS(carriagePos, carriageOrientation * carriageRotation, new Vector3(1, 1, Mathf.Abs(carriageScaleZ)));
                if (gizmoMode) {
                    if (!string.IsNullOrEmpty(this.trainData.carriageData[index].carriageCollision)) {
                        // In gizmo mode the collision prefab is loaded on every draw so its
                        // colliders can be outlined at the carriage matrix.
                        GameObject pickupObj = this.parent.LoadThemedPrefab<GameObject>(this.trainData.carriageData[index].carriageCollision);
                        if (pickupObj != null) TrackObjectLayerView.DrawCollisionGizmos(carriageMatrix, pickupObj);
                    }
                    this.carriageMeshes[index].DrawGizmos(new Color(0, 1, 0, 0), carriageMatrix);
                } else {
                    this.carriageMeshes[index].DrawMeshes(carriageMatrix);
                }
                if (this.pickupMeshes != null && this.pickupMeshes[index] != null) {
                    var carriage = this.trainData.carriageData[index];
                    var pickupCount = carriage.pickupCount;
                    for (int pickupIndex = 0; pickupIndex < pickupCount; pickupIndex++) {
                        // The Y offset comes from the pickup manager and the Z offset from the
                        // carriage's pickup spacing over its collision's pickup length.
                        Vector3 pickupOffset = new Vector3(0, StaticTrackServiceProvider.Get().pickupManager.m_PickupYOffset, carriage.GetPickupOffsetZ(pickupIndex, carriageCollision[index].carriagePickupLength));
                        // The pickup point is brought into the model's local space so it can be
                        // composed with carriageMatrix, and then raised by pickupOffsetY.
                        Vector3 pickupPos = carriageModels[index].gameObject.transform.InverseTransformPoint(carriageModels[index].GetPickupPosFromOffset(carriageCollision[index], pickupOffset));
                        Matrix4x4 pickupMatrix = carriageMatrix * Matrix4x4.TRS(pickupPos + new Vector3(0, carriage.pickupOffsetY, 0), Quaternion.identity, Vector3.one);
                        if (gizmoMode) {
                            this.pickupMeshes[index].DrawGizmos(new Color(0, 1, 0, 0), pickupMatrix);
                        } else {
                            this.pickupMeshes[index].DrawMeshes(pickupMatrix);
                        }
                    }
                }
                prevCarriageIndex = index;
            }
        }
    }

    protected override void DrawGizmos(bool selected)
    {
        if (this.parent == null || this.parent.refTrack == null || this.visualiser == null || this.parent.hideGizmos || !this.IsConfigActive()) return;
        ICurvyBaked spline = this.FindCachedLocalSpline();
        if (spline == null) return;
        base.DrawGizmos(selected);
        if (string.IsNullOrEmpty(this.trainData.splineName)) return;
        if (this.carriageMeshes == null) return;
        // Carriage gizmos are drawn only when every carriage mesh was built; one missing entry
        // skips them all, while the base gizmos above are still drawn.
        for (int i = 0; i < this.carriageMeshes.Length; i++) if (this.carriageMeshes[i] == null) return;

        Gizmos.matrix = Matrix4x4.identity;
        this.DrawCarriages(true);
    }

    protected override void OnDrawGizmos() {
        base.OnDrawGizmos();
    }

    protected override void OnDrawGizmosSelected() {
        base.OnDrawGizmosSelected();
    }

    protected override void OnDestroy() {
        base.OnDestroy();
    }

    public override void Update() {
        base.Update();
    }
}
