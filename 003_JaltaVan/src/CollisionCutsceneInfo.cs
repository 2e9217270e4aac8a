/*
 * Which death cutscene a collider plays when the player crashes into it, and the marker the
 * cutscene is lined up with. ColliderMeta holds one. CutsceneType.NONE is the "no cutscene" value
 * under the name ColliderMeta's validation uses.
 */
using System;
using UnityEngine;

[Serializable]
public class CollisionCutsceneInfo
{
	public static class CutsceneType
	{
		public const eCollisionCutsceneType NONE = eCollisionCutsceneType.None;
	}

	public eCollisionCutsceneType type = eCollisionCutsceneType.None;
	public Transform marker;
}
