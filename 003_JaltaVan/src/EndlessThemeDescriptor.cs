/*
 * Describes one endless-mode segment: either a transition or a theme/sub-theme selection with an
 * alternate flag, stored as indices into an EndlessThemePackage. The package is passed to each
 * lookup to resolve the theme, sub-theme, resource context and effects name. Instances are made
 * through the two factory methods or FromJson and can be written back with ToJson.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class EndlessThemeDescriptor
{
    [SerializeField]
    bool _isTransition;
    public bool isTransition { get { return _isTransition; } }

    [SerializeField]
    int _themeIndex = -1;
    public int themeIndex { get { return _themeIndex; } }

    [SerializeField]
    int _subThemeIndex = -1;
    public int subThemeIndex { get { return _subThemeIndex; } }

    [SerializeField]
    bool _isAltTheme;
    public bool isAltTheme { get { return _isAltTheme; } }

    public static EndlessThemeDescriptor CreateTransition()
    {
        EndlessThemeDescriptor ret = new EndlessThemeDescriptor();
        ret._isTransition = true;
        // Transitions carry -1 indices, so any lookup that indexes the package must check
        // isTransition first.
        ret._themeIndex = -1;
        ret._subThemeIndex = -1;
        ret._isAltTheme = false;

        return ret;
    }

    public static EndlessThemeDescriptor CreateTheme(int pThemeIndex, int pSubThemeIndex, bool pIsAltTheme = false)
    {
        EndlessThemeDescriptor ret = new EndlessThemeDescriptor();
        ret._isTransition = false;
        ret._themeIndex = pThemeIndex;
        ret._subThemeIndex = pSubThemeIndex;
        ret._isAltTheme = pIsAltTheme;

        return ret;
    }

    public float GetDifficultyDistanceScale()
    {
        // Transitions contribute 0 to difficulty distance, and themed segments contribute 1.
        return isTransition ? 0 : 1;
    }

    public void FromJson(string pJson)
    {
        Dictionary<string, object> data = MiniJSON.Json.Deserialize(pJson) as Dictionary<string, object>;

        this._isTransition = (bool)data["_isTransition"];
        // MiniJSON returns whole numbers as long, so they are unboxed as long before narrowing to
        // int. A missing key throws KeyNotFoundException.
        this._themeIndex = (int)((long)data["_themeIndex"]);
        this._subThemeIndex = (int)((long)data["_subThemeIndex"]);
        this._isAltTheme = (bool)data["_isAltTheme"];
    }

    public string ToJson()
    {
        Dictionary<string, object> data = new Dictionary<string, object>
        {
            { "_isTransition", this._isTransition },
            { "_themeIndex", this._themeIndex },
            { "_subThemeIndex", this._subThemeIndex },
            { "_isAltTheme", this._isAltTheme },
        };

        return MiniJSON.Json.Serialize(data);
    }

    public string ToString(EndlessThemePackage pPackage)
    {
        // Returns before indexing the package, because a transition's -1 indices would be out of
        // range.
        if (isTransition)
        {
            return "Transition";
        }

        return string.Format("Theme:{0} SubTheme:{1} IsAlt:{2}", pPackage.themes[themeIndex].identifier, pPackage.themes[themeIndex].subThemes[subThemeIndex].ToString(), isAltTheme ? "True" : "False");
    }

    public EndlessSubTheme GetSubTheme(EndlessThemePackage pPackage)
    {
        return pPackage.themes[themeIndex].subThemes[subThemeIndex];
    }

    public EndlessTheme GetTheme(EndlessThemePackage pPackage)
    {
        return pPackage.themes[themeIndex];
    }

    public ResourceMan.Context GetThemeContext(EndlessThemePackage pPackage)
    {
        // Transition wins over the alternate flag, and the alternate flag selects themeContextAlt
        // on the sub-theme.
        if (isTransition)
        {
            return pPackage.transition.themeContext;
        }
        else if (isAltTheme)
        {
            return GetSubTheme(pPackage).themeContextAlt;
        }
        else
        {
            return GetSubTheme(pPackage).themeContext;
        }
    }

    public string GetEffectsName(EndlessThemePackage pPackage)
    {
        if (isTransition)
        {
            return pPackage.transition.effectsName;
        }

        return GetSubTheme(pPackage).effectsName;
    }

    public bool IsValidForThemePackage(EndlessThemePackage pPackage)
    {
        // Checks that themeIndex is within the theme array and that subThemeIndex is below that
        // theme's sub-theme count; a transition's -1 themeIndex fails.
        return themeIndex >= 0 && pPackage.themes.Length > (themeIndex) && pPackage.themes[themeIndex].subThemes.Length > (subThemeIndex);
    }

}
