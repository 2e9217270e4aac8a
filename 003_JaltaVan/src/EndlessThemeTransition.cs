using UnityEngine;
using ResourceMan;

/// <summary>
/// A themetransition defines what theme to transition to and what row of 
/// effects to apply to the environment whilst you are transitioning to it.
/// </summary>
public class EndlessThemeTransition
{
    private EndlessThemeTransitionData data;
    public EndlessThemeTransition(EndlessThemeTransitionData pData)
    {
        data = pData;
    }

    public ResourceMan.Context themeContext { get { return data.themeContext; } }
    public string effectsName { get { return data.effectsName; } }
    public float curveBendXZMin { get { return data.curveBendXZMin; } }
    public float curveBendXZMax { get { return data.curveBendXZMax; } }
}
