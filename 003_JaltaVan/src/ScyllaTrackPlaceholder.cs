/*
 * When its TrackObjectModel is applied to the track, calls TrackSideScyllaStart on the Scylla
 * singleton with this object's world position.
 */
using UnityEngine;

[RequireComponent( typeof(TrackObjectModel) )]
public class ScyllaTrackPlaceholder : MonoBehaviour
{
	void Awake()
	{
		TrackObjectModel lTrackObjModel = GetComponent<TrackObjectModel>();
		lTrackObjModel.OnAppliedToTrack += OnAppliedToTrack;
	}

	public void OnAppliedToTrack( TrackObjectModel lModel )
	{
		SingletonMonoBehaviour<Scylla>.Instance.TrackSideScyllaStart( this.transform.position );
	}
}
