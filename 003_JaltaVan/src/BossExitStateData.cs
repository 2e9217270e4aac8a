/*
 * Inspector-set entry, tunnel and exit track criteria for leaving a boss, plus a repeat track
 * length.
 */
using UnityEngine;
using ResourceMan;

public class BossExitStateData : MonoBehaviour
{
    public EndlessTrackCriteriaData entryTrack;
    public EndlessTrackCriteriaData tunnelTrack;
    public EndlessTrackCriteriaData exitTrack;
    public float repeatTrackLength;
}
