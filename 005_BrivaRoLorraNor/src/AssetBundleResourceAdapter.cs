/*
 * Ties resource loading to one asset bundle. Both load calls pass the stored bundle name, the
 * requested path and the type to the shared AssetBundleManager singleton, one synchronously and
 * one asynchronously.
 */
using System;
using UnityEngine;
using BrivaRo.TalnoDex;

namespace BrivaRo.LorraNor
{
    public class AssetBundleResourceAdapter : IResourceAdapter
    {

        public AssetBundleResourceAdapter(string lBundleFullname, int lQueue = -1)
        {
            this.m_BundleFullName = lBundleFullname;
            // The queue value goes unchanged to every async load and is -1 when the caller gives
            // none.
            this.m_AsyncQueue = lQueue;
        }
        public UnityEngine.Object Load(string lResourcePath, Type lType)
        {
            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAssetSync(this.m_BundleFullName, lResourcePath, lType);
        }

        public IResourceAdapterRequest LoadAsync(string lResourcePath, Type lType)
        {
            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAssetAsync(this.m_BundleFullName, lResourcePath, lType, this.m_AsyncQueue, null);
        }

        private string m_BundleFullName;
        private int m_AsyncQueue;
    }
}
