using UnityEngine;

[ExecuteInEditMode]
public class TrackObjectLayerView : MonoBehaviour, ITrackObjectLayerView
{
    public const string toolTipClampPositions = "Applied when object is selected, it will clamp movement to neared meter.";
    public static bool clampPositions = true;

    [SerializeField]
    private TrackObjectData _data = null;

    [System.NonSerialized] [HideInInspector] TrackLayer _parent = null;

    [HideInInspector]
    public TrackObjectData data
    {
        get
        {
            if (_data == null)
            {
                ITrackObjectData[] results = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectData>(this.gameObject, true);
                if (results.Length > 0)
                {
                    _data = (TrackObjectData)results[0];
                }
            }
            return _data;
        }
        set { _data = value; }
    }

    public MonoBehaviour viewMonoBehaviour
    {
        get
        {
            return this;
        }
    }

    public void SetData(ITrackObjectData pData)
    {
        this.data = (TrackObjectData)pData;
    }

    public TrackLayer parent { get { if (_parent == null) { RefreshParent(); } return _parent; } }

    protected MeshVisualiser visualiser = new MeshVisualiser();

    protected virtual void Awake()
    {
    }

    public virtual System.Type GetExpectedModelType()
    {
        return typeof(TrackObjectModel);
    }

    public virtual System.Type GetExpectedCollisionType()
    {
        return typeof(TrackObjectCollision);
    }

    public void RefreshParent()
    {
        _parent = GetComponentInParent<TrackLayer>();
    }


    public virtual ResourceMan.ResManAsset GetModelPrefabPathAttrib()
    {
        return new ResourceMan.ResManAsset()
        {
            extension = ".prefab",
        };
    }

    public virtual ResourceMan.ResManAsset GetCollisionPrefabPathAttrib()
    {
        return new ResourceMan.ResManAsset()
        {
            extension = ".prefab",
        };
    }

    public Vector3 GetPosition(float tf)
    {
        ICurvyBaked bake = FindCachedLocalSpline();

        Quaternion splinerot = bake.GetOrientationFast(tf);

        return (parent.transform.TransformPoint(bake.InterpolateFast(tf) + (splinerot * data.splineOffsetPos)));
    }

    public Quaternion GetRot(float tf)
    {
        ICurvyBaked bake = FindCachedLocalSpline();
        return (Matrix44_GetRotation.GetRotation(parent.transform.localToWorldMatrix) * bake.GetOrientationFast(tf) * Quaternion.Euler(data.splineOffsetRot));
    }

    public ICurvyBaked FindCachedLocalSpline()
    {
        if (parent)
        {
            return parent.FindCachedLocalSpline(data.splineName);
        }
        else
        {
            return null;
        }
    }

    public virtual GameObject GetModelPrefab()
    {
        if (parent == null)
            return null;
        return parent.LoadThemedPrefab<GameObject>(data.modelPrefabPath);
    }

    public virtual GameObject GetCollisionPrefab()
    {
        if (parent == null)
            return null;
        return parent.LoadThemedPrefab<GameObject>(data.collisionPrefabPath);
    }

    protected virtual string GetTrackObjectTypeName()
    {
        return "Obj";
    }

    public virtual string GetLayerPrefixName()
    {
        if (string.IsNullOrEmpty(data.contiguousGroup))
            return "[" + GetTrackObjectTypeName() + "]";
        else
            return "[" + data.contiguousGroup + "-" + GetTrackObjectTypeName() + "]";
    }

    public virtual void Update()
    {
        if (Application.isPlaying)
            return;

        // editor update
        RefreshAll();

    }

    public void RefreshAll(bool includeVisualisation = true)
    {
        RefreshParent();
        RefreshName();
        RefreshData();
        if (includeVisualisation)
            RefreshVisualisation();
    }

    protected virtual void RefreshData()
    {
        Vector3 posSnappedToSpline;
        Quaternion rotationSnappedToSpline;
        Vector2 posSplineLocal;
        float objectSplineDist;

        if (data == null)
            return;

        if (parent != null
            && CalcTrackObjectSplineOffset(parent, data.splineName, transform.position, transform.rotation, out posSnappedToSpline, out rotationSnappedToSpline, out posSplineLocal, out objectSplineDist)
            )
        {
            transform.position = posSnappedToSpline;
            transform.rotation = rotationSnappedToSpline;

            data.layerSplineDist = objectSplineDist;
        }

        float rangeMin;
        float rangeMax;

        CalculateRangesForThemes(data, new string[] { data.modelPrefabPath, data.collisionPrefabPath }, ResourceMan.ResMan.Instance.GetListOfLoadedThemes(), out rangeMin, out rangeMax);

        data.poolingRangeMin = (rangeMin);
        data.poolingRangeMax = (rangeMax);


    }

    public static bool CalcTrackObjectSplineOffset(TrackLayer layer, string splineName, Vector3 objectWorldPos, Quaternion objectWorldRot, out Vector3 clampedObjectWorldPos, out Quaternion clampedObjectWorldRot, out Vector2 posSplineLocal, out float objectSplineDist)
    {
        clampedObjectWorldPos = Vector3.zero;
        clampedObjectWorldRot = Quaternion.identity;
        posSplineLocal = Vector3.zero;
        objectSplineDist = 0;

        ICurvyBaked layerBake = layer.FindCachedLocalSpline(splineName);

        if (layerBake == null)
            return false;

        if (layer.refTrack is DynamicTrackRef && layer.dynamicLength <= 0.1f)
            return false;

        // make it relative to the track
        Transform parentTransform = layer.transform;

        Vector3 localObjPos = parentTransform.worldToLocalMatrix.MultiplyPoint(objectWorldPos);

        // snap it towards the spline
        float objTF;
        Vector3 snapTrackSplineLocalPos = layerBake.GetNearestPointOnApproximation(localObjPos, out objTF);

        Quaternion snapSplineRot = layerBake.GetOrientationFast(objTF);

        // calc object spline's pos in terms of the layer's localspace, so we can serialize it
        Vector3 splineLocalZRot = Quaternion.Inverse(snapSplineRot) * (localObjPos - snapTrackSplineLocalPos);

        // Allow the track object to behave like a vector,
        // cull it if it is behind the track start, or ahead of the end, depending on direction
        if (objTF >= 1 && splineLocalZRot.z > 0)
        {
            return false;
        }

        if (objTF <= 0 && splineLocalZRot.z < 0)
        {
            return false;
        }

        // cull objects outside of the track
        if (objTF < 0 || objTF > 1)
        {
            return false;
        }

        snapTrackSplineLocalPos = parentTransform.localToWorldMatrix.MultiplyPoint(snapTrackSplineLocalPos);
        clampedObjectWorldPos = snapTrackSplineLocalPos;

        // calc the offsets
        clampedObjectWorldRot = Matrix44_GetRotation.GetRotation(parentTransform.localToWorldMatrix) * layerBake.GetOrientationFast(objTF); // objects store the orientation with it reinserted.
        posSplineLocal = splineLocalZRot;
        objectSplineDist = layerBake.TFToDistance(objTF);

        return true;
    }

    public virtual void RefreshName()
    {
        if (data != null)
        {
            string niceAssetNameFromModel;
            if( !string.IsNullOrEmpty(data.modelPrefabPath) )
            {
                niceAssetNameFromModel = ResourceMan.ResMan.PrettyAssetName(
                    data.modelPrefabPath
                );
            }
            else if( !string.IsNullOrEmpty(data.collisionPrefabPath) )
            {
                niceAssetNameFromModel = ResourceMan.ResMan.PrettyAssetName(data.collisionPrefabPath);
            }
            else
            {
                niceAssetNameFromModel = string.Empty;
            }

            name = GetLayerPrefixName() + " " + niceAssetNameFromModel;
        }
    }

    public void RefreshVisualisation()
    {
        RefreshParent();

        DestroyVisualisation();
        BuildVisualisation();

        {
            if (gameObject.activeInHierarchy && parent != null)
            {
                if (IsConfigActive())
                {
                    DrawVisualisation();
                }
            }
        }
    }

    public bool IsConfigActive()
    {
        if (parent.configurationCount == 0)
            return true;

        return ((parent.visualisationConfigMask & data.activeConfigs) != 0 &&
            ((1 << (int)parent.visualisationQuality) & ((int)data.activeQualityFlags)) != 0
            );
    }

    protected virtual void OnDestroy()
    {
        DestroyVisualisation();
    }

    public virtual GameObject GetGameObjectForVisualisation()
    {
        return GetModelPrefab();
    }

    public virtual void DestroyVisualisation()
    {
        if (visualiser != null)
            visualiser.DestroyMeshes();
    }

    public virtual void BuildVisualisation()
    {
        if (parent != null)
        {
            GameObject gameObj = GetGameObjectForVisualisation();

            if (gameObj)
                visualiser.BuildGameObject(gameObj, gameObj.transform.worldToLocalMatrix);
        }
    }

    public virtual void GetObjectPosition(out Vector3 pos, out Quaternion rot, out Vector3 scale)
    {
        data.GetTotalSplineOffset(out pos, out rot);
        pos = transform.localToWorldMatrix.MultiplyPoint(pos);
        rot = Matrix44_GetRotation.GetRotation(transform.localToWorldMatrix) * rot;
        scale = Vector3.one;
    }

    protected virtual void DrawVisualisation()
    {
        if (parent && parent.refTrack)
        {
            {
                Vector3 objectPos, objectScale;
                Quaternion objectRot;

                GetObjectPosition(out objectPos, out objectRot, out objectScale);

                visualiser.DrawMeshes(
                    Matrix4x4.TRS(objectPos, objectRot, objectScale)
                );
            }
        }
    }

    public void CalculateRangesForThemes(ITrackObjectData pData, string[] pModels, string[] pThemes, out float pRangeMin, out float pRangeMax)
    {
        float minDist = float.MaxValue;
        float maxDist = float.MinValue;
        int calcCount = 0;

        foreach (string model in pModels)
        {
            if (string.IsNullOrEmpty(model))
                continue;

            foreach (string theme in pThemes)
            {
                GameObject modelObj = ResourceMan.ResMan.Instance.LoadObjectWithTheme<GameObject>(theme, model);

                if (modelObj)
                {
                    float min;
                    float max;

                    CalculateRangeAndOriginFromModel(modelObj, out min, out max);

                    minDist = Mathf.Min(minDist, min);
                    maxDist = Mathf.Max(maxDist, max);

                    calcCount++;
                }
            }
        }

        if (calcCount > 0)
        {
            pRangeMin = minDist;
            pRangeMax = maxDist;
        }
        else
        {
            pRangeMin = 0;
            pRangeMax = 0;
        }

    }

    public virtual void CalculateRangeAndOriginFromModel(GameObject model, out float min, out float max)
    {
        CalculateRangeAndOriginFromModel(
            model,
            data.splineOffsetPos,
            Quaternion.Euler(data.splineOffsetRot),
            Vector3.one, // note: do not modify this scale, as we don't use it later when we draw the track objects.
            out min,
            out max);
    }

    // Outputs the range the object occupies from its origin on either side
    public static void CalculateRangeAndOriginFromModel(GameObject model, Vector3 splineOffsetPos, Quaternion splineOffsetRot, Vector3 scale, out float min, out float max)
    {
        Matrix4x4 totalMat = Matrix4x4.TRS(splineOffsetPos, splineOffsetRot, scale);

        min = float.MaxValue;
        max = float.MinValue;

        if (model)
        {
            MeshFilter[] meshFilters = model.GetComponentsInChildren<MeshFilter>(true);

            if (meshFilters.Length > 0)
            {
                Bounds bounds = GameObject_Bounds.MeshBounds(meshFilters, totalMat * model.transform.worldToLocalMatrix);

                min = Mathf.Min(min, bounds.min.z);
                max = Mathf.Max(max, bounds.max.z);
            }

            BoxCollider[] boxColliders = model.GetComponentsInChildren<BoxCollider>(true);

            if (boxColliders.Length > 0)
            {
                Bounds bounds = GameObject_Bounds.ColliderBounds(boxColliders, totalMat * model.transform.worldToLocalMatrix);

                min = Mathf.Min(min, bounds.min.z);
                max = Mathf.Max(max, bounds.max.z);
            }
        }

        if (Mathf.Approximately(min, float.MaxValue) && Mathf.Approximately(max, float.MinValue))
        {
            min = 0;
            max = 0;
        }
        else
        {
            if (min > 0)
                min = 0;

            if (max < 0)
                max = 0;
        }
    }

    protected bool ShouldDrawGizmos()
    {
        if (parent == null || parent.refTrack == null || visualiser == null || parent.hideGizmos)
            return false;

        if (!IsConfigActive())
            return false;

        return true;
    }

    protected virtual void OnDrawGizmos()
    {
        if (ShouldDrawGizmos())
        {
            DrawGizmos(false);
        }

    }

    protected virtual void OnDrawGizmosSelected()
    {
        if (ShouldDrawGizmos())
        {
            DrawGizmos(true);
        }
    }

    protected bool IsSelectedDirectly()
    {
#if UNITY_EDITOR
        return UnityEditor.Selection.activeGameObject == gameObject;
#else
        return false;
#endif
    }

    public Color GetDefaultGizmoColour(bool selected)
    {
        if (selected)
            return new Color(0, 0, 1, 0.1f);
        else
            return new Color(0, 0, 1, 0);
    }

    protected virtual void DrawGizmos(bool selected)
    {
        if (TrackSystemHelper.hideTrackGizmos)
            return;

        Color gizmoCol = GetDefaultGizmoColour(selected);

        Vector3 objectPos, objectScale;
        Quaternion objectRot;

        GetObjectPosition(out objectPos, out objectRot, out objectScale);

        Matrix4x4 gizmoMatrix = Matrix4x4.TRS(objectPos, objectRot, objectScale);
        visualiser.DrawGizmos(gizmoCol, Matrix4x4.TRS(objectPos, objectRot, objectScale));

        if (visualiser.modelCount == 0)
        {
            Gizmos.color = selected ? Color.blue : new Color(0, 0, 1, 0.5f);
            Gizmos.DrawWireSphere(objectPos, 0.5f);
        }

        GameObject collisionPrefab = GetCollisionPrefab();
        GameObject modelPrefab = GetModelPrefab();

        if ((selected && IsSelectedDirectly()) || modelPrefab == null)
        {
            if (collisionPrefab)
            {
                DrawCollisionGizmos(gizmoMatrix, collisionPrefab);
            }

            if (modelPrefab)
            {
                DrawCollisionGizmos(gizmoMatrix, modelPrefab);
            }
        }

        if (selected && IsSelectedDirectly())
        {
            DrawPoolingRangeGizmos();
        }
    }

    protected void DrawPoolingRangeGizmos()
    {
        ICurvyBaked layerBake = FindCachedLocalSpline();

        float minTF = layerBake.DistanceToTF(data.layerSplineDist + data.poolingRangeMin);
        float maxTF = layerBake.DistanceToTF(data.layerSplineDist + data.poolingRangeMax);

        Gizmos.color = new Color(0, 1, 0, 0.5f);
        Gizmos.matrix = parent.transform.localToWorldMatrix * Matrix4x4.TRS(layerBake.InterpolateFast(minTF), layerBake.GetOrientationFast(minTF), Vector3.one);
        Gizmos.DrawCube(Vector3.zero, new Vector3(5, 5, 0));
        TrackLayer.DrawHandle(Gizmos.matrix, parent.transform.up * 5, "Pooling Range Min");

        Gizmos.matrix = parent.transform.localToWorldMatrix * Matrix4x4.TRS(layerBake.InterpolateFast(maxTF), layerBake.GetOrientationFast(maxTF), Vector3.one);
        Gizmos.DrawCube(Vector3.zero, new Vector3(5, 5, 0));
        TrackLayer.DrawHandle(Gizmos.matrix, parent.transform.up * 5, "Pooling Range Max");
    }

    public static void DrawCollisionGizmos(Matrix4x4 pGizmoTransform, GameObject pSourceObject)
    {
        Matrix4x4 gizmoMatrix = pGizmoTransform;

        BoxCollider[] boxColliders = pSourceObject.GetComponentsInChildren<BoxCollider>(true);

        foreach (BoxCollider col in boxColliders)
        {
            Gizmos.matrix = gizmoMatrix * pSourceObject.transform.worldToLocalMatrix *
                col.transform.localToWorldMatrix;
            Gizmos.color = new Color(0, 1, 0, 0.1f);
            Gizmos.DrawCube(col.center, col.size);
            Gizmos.color = new Color(0, 1, 0, 1);
            Gizmos.DrawWireCube(col.center, col.size);
        }

        SphereCollider[] sphereColliders = pSourceObject.GetComponentsInChildren<SphereCollider>(true);

        foreach (SphereCollider col in sphereColliders)
        {
            Gizmos.matrix = gizmoMatrix * pSourceObject.transform.worldToLocalMatrix *
                col.transform.localToWorldMatrix;
            Gizmos.color = new Color(0, 1, 0, 0.1f);
            Gizmos.DrawSphere(col.center, col.radius);
            Gizmos.color = new Color(0, 1, 0, 1);
            Gizmos.DrawWireSphere(col.center, col.radius);
        }

        Gizmos.matrix = Matrix4x4.identity;
    }

    #region ITrackObjectLayerView explicit interface
    bool ITrackObjectLayerView.enabled { get { return this.enabled; } }
    GameObject ITrackObjectLayerView.gameObject { get { return this.gameObject; } }
    #endregion
}
