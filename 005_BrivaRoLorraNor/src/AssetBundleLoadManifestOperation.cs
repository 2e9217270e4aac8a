/*
 * Loads the bundle manifest and, once the request finishes, stores it on
 * AssetBundleManager.Instance. Update returns false only after that; every earlier call returns
 * true, whatever the base returned.
 */
using UnityEngine;

namespace BrivaRo.LorraNor
{
    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull
    {
        public AssetBundleLoadManifestOperation(string bundleName, string assetName, System.Type type)
        : base(bundleName, assetName, type, null)
        {
        }

        public override bool Update()
        {
            base.Update();

            if (m_Request != null && m_Request.isDone)
            {
                AssetBundleManager.Instance.AssetBundleManifestObject = GetAsset<AssetBundleManifest>();
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
