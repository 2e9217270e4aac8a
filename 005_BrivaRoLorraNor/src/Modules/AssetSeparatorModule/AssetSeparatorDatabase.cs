/*
 * Asset that holds the separator's databases for meshes, animations, textures and misc files, its
 * resource file list and bundled asset list, and the bundle name and index path it records.
 * AssetFile pairs an asset path with its GUID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrivaRo.LorraNor.Modules.AssetSeparatorModule
{
    [Serializable]
    public class AssetFile
    {
        public string m_AssetPath;
        public string m_Guid;
    }

    public class AssetSeparatorDatabase : ScriptableObject
    {
        public string m_DatabaseBundleName = null;

        public string m_BundleIndexPath = null;
        public MeshDatabase m_MeshDatabase = null;
        public AnimationDatabase m_AnimDatabase = null;
        public TextureDatabase m_TextureDatabase = null;
        public MiscFileDatabase m_MiscFileDatabase = null;

        public List<ResourceFile> m_ResourceFiles = new List<ResourceFile>();
        public List<string> m_BundledAssetList = new List<string>();
    }
}
