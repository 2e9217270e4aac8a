/*
 * Base for operations that yield a single asset; GetAsset casts it with as, giving null when the
 * asset is missing or of another type.
 */
using BrivaRo.TalnoDex;
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BrivaRo.LorraNor
{
    public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation, IResourceAdapterRequest
    {
        public abstract Object Asset { get; }

        public T GetAsset<T>() where T : Object
        {
            return Asset as T;
        }
    }
}
