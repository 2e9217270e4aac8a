/*
 * Helpers shared by the bundle manager: a lazily cached bundle database read from the manager
 * singleton, and a lookup that splits a full bundle name into name and variant.
 */
namespace BrivaRo.LorraNorShared
{
	internal class AssetBundleInterface
	{
		public const string kProjectModulesFolder = "Assets/BrivaRoEngine/LorraNor/Modules";
		public const string kAssetBundleTemporaryDirectory = "Assets/BrivaRoEngine/LorraNor/Generated/";

		static BrivaRo.LorraNor.AssetBundleDatabase _assetBundles;

		public static BrivaRo.LorraNor.AssetBundleDatabase AssetBundles
		{
			get {
				// If the singleton has no database, the error is logged and the cache stays null,
				// so every later access repeats the check.
				if (_assetBundles == null) {
					if(SingletonMonoBehaviour<BrivaRo.LorraNor.AssetBundleManager>.Instance.AssetDatabase == null) {
						UnityEngine.Debug.LogError("AssetDatabase is not assigned on AssetBundleManager object");
					}
					_assetBundles = (BrivaRo.LorraNor.AssetBundleDatabase)SingletonMonoBehaviour<BrivaRo.LorraNor.AssetBundleManager>.Instance.AssetDatabase;
				}
				return _assetBundles;
			}
		}

		public static BrivaRo.LorraNor.AssetBundleInfo GetAssetBundleInfoFromName(string fullName)
		{
			// Lowercased, then the last dot marks the variant. Example: "Ui.Menu.Hd" looks up name
			// "ui.menu" with variant "hd", and "Ui" gives "ui" with an empty variant.
			fullName = fullName.ToLower();
			string[] bundleNameArray = fullName.Split('.');
			if (bundleNameArray.Length == 1)
			{
				return AssetBundles.FindBundleInfoNameVariant(fullName, "");
			}
			else if (bundleNameArray.Length == 2)
			{
				return AssetBundles.FindBundleInfoNameVariant(bundleNameArray[0], bundleNameArray[1]);
			}
			else
			{
				fullName = bundleNameArray[0];
				for (int i = 1; i < bundleNameArray.Length - 1; i++)
				{
					fullName = fullName + "." + bundleNameArray[i];
				}
				return AssetBundles.FindBundleInfoNameVariant(fullName, bundleNameArray[bundleNameArray.Length - 1]);
			}
		}

		public static void SyncAssetBundleData() {
		}
	}
}
