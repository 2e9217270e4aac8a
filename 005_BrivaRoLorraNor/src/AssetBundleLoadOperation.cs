/*
 * Defines the common shape of bundle loading operations and the arguments their completion
 * callbacks receive.
 */
using BrivaRo.TalnoDex;
using System;
using System.Collections;

namespace BrivaRo.LorraNor
{
    public class AssetBundleLoadedArgs
    {
        public LoadedAssetBundle loadedBundle;
        public AssetBundleLoadOperation operation;
        public string bundleName;
        public AssetBundleLoadedArgs(LoadedAssetBundle bundle, AssetBundleLoadOperation operation, string bundleName)
        {
            loadedBundle = bundle;
            this.operation = operation;
            this.bundleName = bundleName;
        }
    }

    /// <summary>
    /// Usable as a coroutine: MoveNext returns true until IsDone does, and Current is null, so
    /// Unity resumes the waiting coroutine on the next frame each time.
    /// </summary>
    public abstract class AssetBundleLoadOperation : IResourceAsyncOperation, IEnumerator
    {
        public string m_AssetBundleName;
        /// <summary>
        /// Set by the subclass constructors that take a callback; subclasses check it for null
        /// before calling it.
        /// </summary>
        protected System.Action<AssetBundleLoadedArgs> _onComplete;

        public object Current
        {
            get
            {
                return null;
            }
        }

        public bool MoveNext()
        {
            return !IsDone();
        }

        public void Reset()
        {
        }

        public abstract bool Update();
        public abstract bool IsDone();
        public abstract void OnComplete();

        public abstract float Progress();
        public abstract bool AllowSceneActivation { get; set; }
        public abstract int Priority { get; set; }
    }
}
