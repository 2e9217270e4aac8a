/*
 * Checks the death name and cutscene settings set on a game object, throwing a ValidationException
 * that names that object at the first broken rule; both gizmo callbacks route to one drawing
 * method with a selected flag.
 */
using UnityEngine;
using System.Linq;

public class ColliderMeta : MonoBehaviour, ValidationUtility.IValidatable
{
	public string metricDeathName;
	public CollisionCutsceneInfo cutsceneInfo;

#region IValidatable implementation
	public void RunValidation()
	{
		if (string.IsNullOrEmpty(metricDeathName)) {
			throw new ValidationException("Expected metricDeathName to be set", this.gameObject);
		}
		
		if (cutsceneInfo.type != CollisionCutsceneInfo.CutsceneType.NONE && cutsceneInfo.marker == null) {
			throw new ValidationException("Expected cutscene marker to be setup as it is flagged to be used", this.gameObject);
		}
		
		// The search includes inactive descendants and this object's own transform, so a marker
		// placed on the object itself also passes.
		if (cutsceneInfo.type != CollisionCutsceneInfo.CutsceneType.NONE && cutsceneInfo.marker != null && !this.gameObject.GetComponentsInChildren<Transform>(true).Contains(cutsceneInfo.marker)) {
			throw new ValidationException("Expected cutscene marker to be a child of this object", this.gameObject);
		}
		
		// A marker left set while the type is NONE also fails.
		if (cutsceneInfo.type == CollisionCutsceneInfo.CutsceneType.NONE && cutsceneInfo.marker != null) {
			throw new ValidationException("Expected cutscene marker to be null as it is NOT flagged to be used", this.gameObject);
		}
	}
#endregion

	public void OnDrawGizmos()
	{
		DrawGizmos(false);
	}

	public void OnDrawGizmosSelected()
	{
		DrawGizmos(true);
	}
	
	private void DrawGizmos(bool pSelected)
	{
	}
}
