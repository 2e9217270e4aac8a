/*
 * Loads one named asset of a given type from a bundle. Update waits until the bundle manager
 * reports the bundle loaded, then starts one asynchronous request. Asset, IsDone and Progress read
 * that request, and OnComplete passes the bundle and this operation to the callback. A null bundle
 * name makes the operation finish at once with no request.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BrivaRo.LorraNor
{
    public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
    {
        protected string m_AssetName;
        protected string m_DownloadingError;
        protected System.Type m_Type;
        protected AssetBundleRequest m_Request;

        protected int m_Priority;

        public override Object Asset
        {
            get
            {
                // Null until the request has finished, even though the request exists earlier.
                if (m_Request != null && m_Request.isDone)
                {
                    return m_Request.asset;
                }

                return null;
            }
        }

        public AssetBundleLoadAssetOperationFull(string bundleName, string assetName, System.Type type, Action<AssetBundleLoadedArgs> onComplete)
        {
            m_AssetBundleName = bundleName;
            m_AssetName = assetName;
            m_Type = type;
            _onComplete = onComplete;
        }

        public override bool Update()
        {
            if (m_Request != null)
                return false;

            // With no bundle name there is nothing to load, and IsDone already reports true for
            // this case.
            if (m_AssetBundleName == null)
                return false;
            LoadedAssetBundle bundle = AssetBundleManager.Instance.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
            if (bundle != null)
            {
                m_Request = bundle.m_AssetBundle.LoadAssetAsync(m_AssetName, m_Type);
                m_Request.priority = m_Priority;

                return false;
            }
            else
            {
                // While the bundle is not loaded, a reported download error gives false and no
                // error gives true.
                if (m_DownloadingError != null)
                    return false;
                return true;
            }
        }

        public override bool IsDone()
        {
            if (m_Request == null && m_DownloadingError != null)
            {
                Debug.LogError(m_DownloadingError);
                return true;
            }

            // A null bundle name counts as done; otherwise the operation is done only when the
            // request has finished.
            return m_AssetBundleName == null ? true : m_Request != null && m_Request.isDone;
        }

        public override void OnComplete()
        {
            // With no bundle name the callback still runs, with a null bundle and a null name.
            if (m_AssetBundleName == null)
            {
                if (_onComplete != null)
                    _onComplete(new AssetBundleLoadedArgs(null, this, m_AssetBundleName));
            }
            else
            {
                LoadedAssetBundle bundle = AssetBundleManager.Instance.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
                if (_onComplete != null)
                    _onComplete(new AssetBundleLoadedArgs(bundle, this, m_AssetBundleName));
            }
        }

        public override float Progress()
        {
            if (m_Request != null && m_DownloadingError == null)
            {
                return m_Request.progress;
            }

            return 0;
        }

        public override bool AllowSceneActivation { get; set; }

        public override int Priority
        {
            get
            {
                return m_Priority;
            }

            set
            {
                m_Priority = value;
                // Keeps a request that is already running in step with the stored priority; before
                // the request exists, the value waits for Update to apply it.
                if (m_Request != null)
                {
                    m_Request.priority = m_Priority;
                }
            }
        }
    }
}
