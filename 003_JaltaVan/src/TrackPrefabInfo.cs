/*
 * Serializable pairing of a track prefab asset path with an instance count.
 */
using UnityEngine;
using ResourceMan;
using System;

[Serializable]
public class TrackPrefabInfo
{
    [ResManAsset("Prefabs/Track Prefabs/", ".prefab", null, null, null)]
    public string trackPrefabPath;
    public int instances;
}
