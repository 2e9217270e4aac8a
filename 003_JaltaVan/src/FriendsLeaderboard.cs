/*
 * The friends leaderboard screen opened from the main menu. Showing it brings up its panel, whose
 * friends page (a SocialPageBase) then loads the rows.
 */
using UnityEngine;

public class FriendsLeaderboard : UISingletonScreen<FriendsLeaderboard>
{
    protected override string m_ScreenName
    {
        get { return "FriendsLeaderboard"; }
    }
}
