/*
 * Inspector-set data for loading a theme: lead-in track criteria for the left and right tunnels, a
 * repeat and exit track for each tunnel, and a per-frame time budget for loading resources.
 */
using UnityEngine;
using System;
using ResourceMan;

public class ThemeLoadStateData : MonoBehaviour
{
    public EndlessTrackCriteriaData leadinLeftTunnel;
    public EndlessTrackCriteriaData leadinRightTunnel;

    public Tunnel tunnelTrackLeft;
    public Tunnel tunnelTrackRight;

    [Serializable]
    public class Tunnel
    {
        public EndlessTrackCriteriaData repeatTrack;
        public EndlessTrackCriteriaData exitTrack;
    }

    [Tooltip("How much time in seconds should the game spend loading in resources each frame. ")]
    public float yieldTime = 0.016f;
}
