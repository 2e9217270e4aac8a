/*
 * Marker attribute with no data, for string fields that name a TrackParticleMgr entry.
 */
using UnityEngine;

public class TrackParticleName : PropertyAttribute
{
}
