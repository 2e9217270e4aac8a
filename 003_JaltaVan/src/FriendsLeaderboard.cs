/*
 * The friends leaderboard screen opened from the main menu. Showing it brings up its panel, whose
 * friends page (a SocialPageBase) then loads the rows, together with the inner social menu and the
 * gifts page that the main menu's gift badges lead to.
 */
using UnityEngine;

public class FriendsLeaderboard : UISingletonScreen<FriendsLeaderboard>
{
    private static readonly string[] kInnerPanels = { "InnerSocialMenu", "Gifts" };

    protected override string m_ScreenName
    {
        get { return "FriendsLeaderboard"; }
    }

    public override void ShowMenu()
    {
        base.ShowMenu();
        foreach (string lPanel in kInnerPanels)
        {
            DisplayPanel(lPanel, true);
        }
    }

    public override void HideMenu()
    {
        base.HideMenu();
        foreach (string lPanel in kInnerPanels)
        {
            DisplayPanel(lPanel, false);
        }
    }
}
