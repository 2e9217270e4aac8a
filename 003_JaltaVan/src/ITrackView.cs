/*
 * Gives any track view access to its Unity transform and game object.
 */
using UnityEngine;

public interface ITrackView
{
	Transform transform { get; }

	GameObject gameObject { get; }
}
