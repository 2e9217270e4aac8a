using System;
using UnityEngine;

namespace BrivaRo.LorraNor
{
	public abstract class LoadAssetBundleOperation : AssetBundleLoadOperation
	{
		protected LoadAssetBundleOperation()
		{
		}
	}

	public class LoadAssetBundleOperationFull : LoadAssetBundleOperation
	{
		protected string m_DownloadingError;
		protected LoadedAssetBundle m_Bundle;

        public LoadAssetBundleOperationFull (string bundleName, Action<AssetBundleLoadedArgs> onComplete)
		{
			m_AssetBundleName = bundleName;
			this._onComplete = onComplete;
			m_Bundle = null;
		}

        // if IsDone is true, after this update loop, we will do a final check to see if we have what we want.
		public override bool Update ()
		{
            if(m_AssetBundleName == null)
                return false;

            m_Bundle = SingletonMonoBehaviour<AssetBundleManager>.Instance.GetLoadedAssetBundle(
                            m_AssetBundleName, out m_DownloadingError);

            if (m_Bundle != null)
                return false;	// done with this operation

            // if we have an error, we are completely done with this operation
            if (m_DownloadingError != null)
                return false;

            // if we don't have an error, and have not validated the bundle object, we need do one more cycle.
			return true;
		}

		public override bool IsDone ()
		{
            // Return if meeting downloading error.
            // m_DownloadingError might come from the dependency downloading.
            if (m_DownloadingError != null)
            {
                Debug.LogError(m_DownloadingError);
                return true;
            }
            // if m_AssetBundleName is null, then we should be ok, but the user will not be able to retrieve the assets.
            return m_AssetBundleName == null || m_Bundle != null;
		}

        /// <summary>
        /// Invoke any callbacks
        /// </summary>
        public override void OnComplete()
        {
            if (m_AssetBundleName == null)
            {
                // error in creation of the bundle name, seems odd to have done a load operation but ok..
                if (_onComplete != null)
                {
                    _onComplete(new AssetBundleLoadedArgs(null, this, m_AssetBundleName));
                }
            }
            else
            {
                LoadedAssetBundle lResult = SingletonMonoBehaviour<AssetBundleManager>.Instance.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);

                if (_onComplete != null)
                {
                    _onComplete(new AssetBundleLoadedArgs(lResult, this, m_AssetBundleName));
                }
            }
        }

        public override float Progress()
        {
            return (m_DownloadingError == null && IsDone()) ? 1.0f : 0.0f;
        }

        public override bool AllowSceneActivation { get; set; }

        public override int Priority { get; set; }
    }
}
