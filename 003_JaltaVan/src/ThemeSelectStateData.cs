/*
 * Inspector-set data for theme selection: entry track output offsets, the entrance model asset
 * path, entry track criteria for the transition-only, boss and boss-unlocked cases, and a tunnel
 * bend limit.
 */
using UnityEngine;
using ResourceMan;

public class ThemeSelectStateData : MonoBehaviour
{
    public Vector2[] entryTrackOutputOffsets;

    [ResManAsset(null, ".model.prefab", null, null, null)]
    public string entranceModelPath;

    [Header("Entry Track")]
    public EndlessTrackCriteriaData entryTrackTransitionOnly;
    public EndlessTrackCriteriaData entryTrackBoss;
    public EndlessTrackCriteriaData entryTrackBossUnlocked;

    [Tooltip("Bend up and down while in the tunnel")]
    public float maxBendXZ = 3;
}
