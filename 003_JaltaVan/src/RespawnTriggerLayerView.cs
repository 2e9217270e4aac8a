/*
 * Marks a respawn trigger in the editor. On top of the base trigger box, it draws a solid green
 * sphere with radius 1 at the object's world position, and it reports the track object type name
 * "Respawn".
 */
using UnityEngine;


public class RespawnTriggerLayerView : TriggerObjectLayerView
{
    public RespawnTriggerData data
    {
        get
        {
            return (RespawnTriggerData)base.data;
        }
    }

    protected override string GetTrackObjectTypeName ()
	{
		return "Respawn";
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

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected override void DrawGizmos(bool selected)
	{
		base.DrawGizmos (selected);

        Gizmos.color = Color.green;
        // The base DrawGizmos leaves Gizmos.matrix at the trigger's TRS. It is reset because
        // transform.position is already in world space.
        Gizmos.matrix = Matrix4x4.identity;
		Gizmos.DrawSphere(transform.position, 1f);
	}
}
