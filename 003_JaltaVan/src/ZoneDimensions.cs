/*
 * Serializable description of one zone: approximate zone and transition lengths, the highest
 * mission level it is available at, and LayerCategory lane item flags to require or exclude.
 */
using UnityEngine;
using System;

[Serializable]
public class ZoneDimensions
{
    [Header("~~ Zone ~~")]
    public float approxZoneLength;
    public float approxZoneTransitionLength;
    [Tooltip("Set this to 0 to be available at all mission levels. Used to set beginner tracks")]
    public float maxMissionLevel;
    [EnumFlags(typeof(LayerCategory))]
    public LayerCategory laneItemsRequire;
    [EnumFlags(typeof(LayerCategory))]
    public LayerCategory laneItemsExclude;
}
