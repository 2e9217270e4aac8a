/*
 * A Unity component that holds inspector-set configuration for the endless track controller: track
 * builder data, a speed curve, one data asset per endless state, the coin stream prefab, pool size
 * multipliers, and visibility ranges.
 */
using UnityEngine;
using System;
/// <summary>
/// Used to hold the debug variables for the EndlessTrackController
/// </summary>
public class EndlessTrackControllerData : MonoBehaviour
{
    public TrackBuilderData builderData;
    public SpeedTimeCurve timeSpeedCurve;

    [Header("State Data")]
    public EndlessStateData endlessStateData;
    public ThemeSelectStateData themeTransitionStateData;
    public ThemeLoadStateData themeLoadStateData;
    public BossExitStateData bossExitStateData;

    [Header("Controllers")]
    public CoinStreamController coinStreamPrefab;

    [Header("Pool Multipliers")]
    [Tooltip("Values that tweak the calculated asset requirements of the track layers.\n These should be as low as you can go without getting errors about exhausting the pools")]
    public float assetPoolMultiplier = 1.0f;
    public float objectPoolMultiplier = 1.0f;

    /// <summary>
    /// Object ranges are set wider than asset ranges on both sides: 180 ahead and 30 behind,
    /// against 120 ahead and 10 behind.
    /// </summary>
    [Header("Asset/Object Visible Ranges")]
    public float objectRangeAhead = 180;
    public float objectRangeBehind = 30; //Keeping coins around for collections
    public float assetRangeAhead = 120;
    public float assetRangeBehind = 10;
}
