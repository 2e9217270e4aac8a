/*
 * Wraps a loaded AssetBundle with its database info and a reference count that starts at one.
 * Unload passes straight through to the bundle.
 */
using UnityEngine;

namespace BrivaRo.LorraNor
{
    public class LoadedAssetBundle
    {
        public AssetBundle m_AssetBundle;
        public AssetBundleInfo m_DatabaseInfo;
        public int m_ReferencedCount;

        public LoadedAssetBundle(AssetBundle assetBundle, AssetBundleInfo databaseInfo)
        {
            m_AssetBundle = assetBundle;
            m_DatabaseInfo = databaseInfo;
            m_ReferencedCount = 1;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            m_AssetBundle.Unload(unloadAllLoadedObjects);
        }
    }
}
