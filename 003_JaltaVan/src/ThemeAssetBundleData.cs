/*
 * Maps theme names to asset bundle names from an array set up in the inspector. It can build a
 * lookup dictionary or search the array linearly.
 */
using UnityEngine;
using System.Collections.Generic;

public class ThemeAssetBundleData : MonoBehaviour
{
    [System.Serializable]
    public class ThemeEntry
    {
        [ResourceMan.ResManThemePopup]
        public string themeName;
        public string assetBundleName;
    }

    public ThemeEntry[] themeBundleData;

    public Dictionary<string, string> CreateThemeNameBundleNameDict()
    {
        Dictionary<string, string> ret = new Dictionary<string, string>();

        for(int i = 0; i  < themeBundleData.Length; i++)
        {
            // Dictionary.Add throws ArgumentException if two entries share a theme name.
            ret.Add(themeBundleData[i].themeName, themeBundleData[i].assetBundleName);
        }

        return ret;
    }

    public ThemeEntry FindEntryForTheme(string lThemeName)
    {
        // Returns the first entry with an exactly matching name, or null if none matches.
        for(int i = 0; i < themeBundleData.Length; i++)
        {
            if(themeBundleData[i].themeName == lThemeName)
                return themeBundleData[i];
        }
        return null;
    }
}
