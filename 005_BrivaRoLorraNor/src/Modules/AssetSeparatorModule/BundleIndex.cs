/*
 * Maps resource paths to the bundle path that holds each asset. Code reads the dictionary at
 * runtime, but Unity serializes only the array. OnBeforeSerialize copies the map's values out, and
 * OnAfterDeserialize rebuilds the map keyed by each entry's resource path.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

namespace BrivaRo.LorraNor.Modules.AssetSeparatorModule
{
    [Serializable]
    public class BundleIndex : ISerializationCallbackReceiver
    {
        [Serializable]
        public class AssetEntry
        {
            public string m_ResourcePath;
            public string m_BundlePath;
        }

        [SerializeField]
        private AssetEntry[] m_AssetList = new AssetEntry[0];

        public Dictionary<string, AssetEntry> ResourceBundlePathMap = new Dictionary<string, AssetEntry>();

        public void OnAfterDeserialize()
        {
            ResourceBundlePathMap = new Dictionary<string, AssetEntry>();
            for (int i = 0; i < m_AssetList.Length; ++i)
            {
                // A repeated resource path makes Add throw.
                ResourceBundlePathMap.Add(m_AssetList[i].m_ResourcePath, m_AssetList[i]);
            }
        }

        public void OnBeforeSerialize()
        {
            m_AssetList = ResourceBundlePathMap.Values.ToArray();
        }
    }
}
