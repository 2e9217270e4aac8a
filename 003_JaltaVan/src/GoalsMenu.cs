/*
 * Goals screen that shows the platform achievements button only after FFAchievementManager reports
 * a login, and opens the system achievements view on request.
 */
using UnityEngine;

public class GoalsMenu : UISingletonScreen<GoalsMenu>
{
    [SerializeField]
    private GameObject m_GameCenterButton;

    protected override string m_ScreenName
    {
        get { return "GoalsInner"; }
    }

    public override void ShowMenu()
    {
        if (m_GameCenterButton != null)
        {
            // This is checked on every show, so a later login takes effect the next time the menu
            // opens.
            m_GameCenterButton.SetActive(FFAchievementManager.Instance.LoggedIn);
        }

        base.ShowMenu();
    }

    public override void HideMenu()
    {
        base.HideMenu();
    }

    public void OSAchievements()
    {
        FFAchievementManager.Instance.ShowAchievements();
    }
}
