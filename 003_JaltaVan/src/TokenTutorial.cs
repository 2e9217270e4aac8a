/*
 * Singleton popup screen whose only addition is its screen name.
 */
using UnityEngine;

public class TokenTutorial : UISingletonScreen<TokenTutorial>
{
    // inherited member variables ---

    protected override string m_ScreenName 
    {
        get { return "TokenTutorialPopup"; }
    }
}
