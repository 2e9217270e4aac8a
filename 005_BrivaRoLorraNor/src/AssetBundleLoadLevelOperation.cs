/*
 * Loads a scene whose bundle the bundle manager has loaded, either additively or replacing the
 * open scenes. Update starts the scene load once the bundle is available and carries over any
 * priority and activation setting chosen beforehand. IsDone and Progress then follow Unity's
 * AsyncOperation.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BrivaRo.LorraNor
{
    public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
    {
        protected string m_LevelName;
        protected bool m_IsAdditive;
        protected string m_DownloadingError;
        protected AsyncOperation m_Request;

        protected int m_Priority;

        /// <summary>
        /// Defaults to true, so the scene activates as soon as it finishes loading unless a caller
        /// holds it back.
        /// </summary>
        protected bool m_AllowSceneActivation = true;

        public AssetBundleLoadLevelOperation(string assetbundleName, string levelName, bool isAdditive)
        {
            m_AssetBundleName = assetbundleName;
            m_LevelName = levelName;
            m_IsAdditive = isAdditive;
        }

        public override bool Update()
        {
            if (m_Request != null)
                return false;

            // The bundle is only checked for presence; the scene is then loaded by name through
            // SceneManager.
            LoadedAssetBundle bundle = AssetBundleManager.Instance.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
            if (bundle != null)
            {
                if (m_IsAdditive)
                {
                    m_Request = SceneManager.LoadSceneAsync(m_LevelName, LoadSceneMode.Additive);
                }
                else
                {
                    m_Request = SceneManager.LoadSceneAsync(m_LevelName, LoadSceneMode.Single);
                }
                // Settings made before the request existed are applied here; later changes go
                // straight to the request through the properties.
                m_Request.allowSceneActivation = m_AllowSceneActivation;
                m_Request.priority = m_Priority;

                return false;
            }
            else
            {
                // Returns true while the bundle is not loaded yet.
                return true;
            }
        }

        public override bool IsDone()
        {
            // Return if meeting downloading error.
            if (m_Request == null && m_DownloadingError != null)
            {
                Debug.LogError(m_DownloadingError);
                return true;
            }

            // While scene activation is off, Unity holds the load near 0.9 progress and isDone
            // stays false, so this stays false too.
            return m_Request != null && m_Request.isDone;
        }

        public override void OnComplete()
        {
            // The callback gets the bundle as looked up now, which may be null.
            LoadedAssetBundle bundle = AssetBundleManager.Instance.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
            if (_onComplete != null)
                _onComplete(new AssetBundleLoadedArgs(bundle, this, m_AssetBundleName));
        }

        public override float Progress()
        {
            if (m_Request != null && m_DownloadingError == null)
            {
                return m_Request.progress;
            }

            return 0;
        }

        public override bool AllowSceneActivation
        {
            get
            {
                return m_AllowSceneActivation;
            }

            set
            {
                m_AllowSceneActivation = value;
                if (m_Request != null)
                {
                    m_Request.allowSceneActivation = value;
                }
            }
        }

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
