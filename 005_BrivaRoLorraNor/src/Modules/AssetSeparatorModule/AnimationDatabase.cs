/*
 * Serializable tables describing animation on prefabs. Clip entries sit in one flat list, and each
 * prefab entry lists components that refer to clips by index into that list. At runtime the prefab
 * entries are keyed by resource path in a dictionary, which Unity cannot serialize. The
 * serialization callbacks therefore copy that dictionary to and from a plain array.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace BrivaRo.LorraNor.Modules.AssetSeparatorModule
{
    [Serializable]
    public class AnimationClipEntry
    {
        public string m_ClipName;
        public AssetFile m_OriginalAnimFile;
        public bool m_IsOriginalFBX;

        public string m_AnimationComponentPath;
        public string m_ReplacementClipPath;
    }
    [Serializable]
    public class AnimationComponentEntry
    {
        public string m_ComponentPath;
        /// <summary>
        /// Index into m_AnimEntries of the component's default clip; -1 means none is set.
        /// </summary>
        public int m_RootAnimClipIndex;
        public List<int> m_AnimClipIndices = new List<int>();
    }
    [Serializable]
    public class AnimationPrefabEntry
    {
        public string m_ResourcePath;
        public AssetFile m_ProjectFile;

        public List<AnimationComponentEntry> m_Components = new List<AnimationComponentEntry>();
    }

    [Serializable]
    public class AnimationDatabase : ISerializationCallbackReceiver
    {
        [SerializeField]
        private AnimationPrefabEntry[] m_AnimGameObjectList = null;

        public Dictionary<string, AnimationPrefabEntry> AnimPrefabs { get; private set; }
        public List<AnimationClipEntry> m_AnimEntries = new List<AnimationClipEntry>();

        public AnimationDatabase()
        {
            AnimPrefabs = new Dictionary<string, AnimationPrefabEntry>();
        }

        public void OnAfterDeserialize()
        {
            AnimPrefabs = new Dictionary<string, AnimationPrefabEntry>();
            if (m_AnimGameObjectList != null)
            {
                for (int i = 0; i < m_AnimGameObjectList.Length; ++i)
                {
                    // Dictionary.Add throws on a repeated resource path, so paths in the saved
                    // array must be unique.
                    AnimPrefabs.Add(m_AnimGameObjectList[i].m_ResourcePath, m_AnimGameObjectList[i]);
                }
            }
        }

        public void OnBeforeSerialize()
        {
            m_AnimGameObjectList = AnimPrefabs.Values.ToArray();
        }
    }
}
