/*
 * Contract for combiners run on each loaded object: they get its resource path, the object and all
 * loaded bundle assets, and report failure through lError.
 */
using System.Collections.Generic;

using UnityEngine;

namespace BrivaRo.LorraNor.Modules.AssetSeparatorModule.Combiners
{
	/// Because some asset seperator modules combine assets with prefabs at load time they should implement this
	internal interface ICombiner
	{
		void OnProjectPrefabLoaded(string lResourcePath, UnityEngine.Object lPrefab, Dictionary<string, UnityEngine.Object> lLoadedAssets, out string lError);
	}
}
