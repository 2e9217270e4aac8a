/*
 * Loads every asset of one type from a bundle once the bundle manager reports that bundle loaded.
 * Update creates the asynchronous request the first time a loaded bundle is available, IsDone and
 * Progress follow that request, and OnComplete hands the bundle and this operation to the
 * callback.
 */
using System;
using UnityEngine;

namespace BrivaRo.LorraNor
{
    public class AssetBundleLoadAllAssetsOperationFull : AssetBundleLoadAssetsOperation
    {
        protected string m_DownloadingError;
        protected AssetBundleRequest m_Request;

        protected System.Type m_Type;

        /// <summary>
        /// Applied to the request when it is created, and pushed to it whenever Priority is set
        /// afterwards.
        /// </summary>
        protected int m_Priority;

        public AssetBundleLoadAllAssetsOperationFull(string bundleName, System.Type type, Action<AssetBundleLoadedArgs> onComplete)
        {
            m_AssetBundleName = bundleName;
            m_Type = type;
            _onComplete = onComplete;
        }

        public override bool Update()
        {
            // Once the request exists, Update never polls the bundle manager again.
            if (m_Request != null)
                return false;

            LoadedAssetBundle bundle = AssetBundleManager.Instance.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
            if (bundle != null)
            {
                m_Request = bundle.m_AssetBundle.LoadAllAssetsAsync(m_Type);
                m_Request.priority = m_Priority;

                return false;
            }
            else
            {
                // Returns true while no loaded bundle is available yet, whether or not an error
                // was reported.
                return true;
            }
        }

        public override bool IsDone()
        {
            // An error with no request ends the operation at once and logs the error; Progress
            // then stays 0.
            if (m_Request == null && m_DownloadingError != null)
            {
                Debug.LogError(m_DownloadingError);
                return true;
            }

            return m_Request != null && m_Request.isDone;
        }

        public override void OnComplete()
        {
            if (m_AssetBundleName == null)
            {
                if (_onComplete != null)
                    _onComplete(new AssetBundleLoadedArgs(null, this, m_AssetBundleName));
            }
            else
            {
                // The bundle is looked up again so the callback receives the current
                // LoadedAssetBundle, which may be null.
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
                if (m_Request != null)
                {
                    m_Request.priority = value;
                }
            }
        }
    }
}
