/*
 * Wraps one theme context from its data object and hands it out, either as a one-item list or when
 * looked up by identifier.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossThemePackage {

    private BossThemePackageData data;

    public BossThemePackage(BossThemePackageData pData) {
        data = pData;
    }

    public ResourceMan.Context themeContext { get { return data.themeContext; } }

    public List<ResourceMan.Context> GetAllContexts() {
        return new List<ResourceMan.Context>() { themeContext };
    }

    public ResourceMan.Context FindTrackLayerVisualisation(string pIdentifier) {
        // Matching ignores case; every other identifier yields null.
        if(pIdentifier.ToLower() == "boss") {
            return themeContext;
        }
        return null;
    }
}
