/*
 * Singleton popup screen whose only addition is its screen name.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisclaimerPopup : UISingletonScreen<DisclaimerPopup>
{
    // inherited Properties ---

    protected override string m_ScreenName 
    {
        get { return "Disclaimer"; }
    }
}
