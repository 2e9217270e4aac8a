/*
 * Inspector-set track node data paired with track criteria, split into intro entries, one
 * repeating zone entry switched by useZoneTracks, and outro entries.
 */
using System;
using UnityEngine;
public class EndlessTransitionCriteria : MonoBehaviour {
	[Serializable]
	public class TrackData
	{
		[SerializeField]
		private string debugName;

		public EndlessTrackNodeData trackNodeData;

		public EndlessTrackCriteriaData trackCriteria;
	}

	[Header("~ Intro ~")]
	public TrackData[] intro;
	[Header("~ Zone/Repeating ~")]
	public bool useZoneTracks;
	public TrackData zone;
	[Header("~ Outro ~")]
	public TrackData[] outro;
}
