/*
 * Base view for trigger layers. It names the object from the data's triggerName, takes its track
 * object type from the data's tag, and draws a green box of data.size at the pose returned by
 * GetObjectPosition. Subclasses such as RespawnTriggerLayerView call DrawGizmos and then draw on
 * top of it.
 */
using ResourceMan;
using UnityEngine;


public class TriggerObjectLayerView : TrackObjectLayerView
{
    public TriggerObjectData data
    {
        get
        {
            return (TriggerObjectData)base.data;
        }
    }

    protected override void RefreshData()
    {
        base.RefreshData();
    }

    public override void RefreshName()
    {
        if (data == null)
            return;
        if (string.IsNullOrEmpty(data.triggerName))
        {
            // A trigger with no name gets a conspicuous marker in its name, so it stands out in
            // the hierarchy.
            name = GetLayerPrefixName() + " !!! UNNAMED !!!";
        }
        else
        {
            name = GetLayerPrefixName() + " " + data.triggerName;
        }
    }

    protected override string GetTrackObjectTypeName()
    {
        // An empty or null tag falls back to "Trigger".
        if (string.IsNullOrEmpty(data.tag))
        {
            return "Trigger";
        }
        return data.tag;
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

    protected override void DrawGizmos(bool selected)
    {
        base.DrawGizmos(selected);

        Vector3 pos;
        Vector3 scale;
        Quaternion rotation;
        GetObjectPosition(out pos, out rotation, out scale);
        // Gizmos.matrix is left at this TRS after the method returns, so callers that draw in
        // world space afterwards have to reset it.
        Gizmos.matrix = Matrix4x4.TRS(pos, rotation, scale);

        Gizmos.color = new Color(0, 1, 0, 0.05f);
        Gizmos.DrawCube(Vector3.zero, data.size);

        Gizmos.color = new Color(0, 1, 0, 1);
        Gizmos.DrawWireCube(Vector3.zero, data.size);
    }
}
