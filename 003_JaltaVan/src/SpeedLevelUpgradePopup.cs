/*
 * Fills the speed-level upgrade popup with the previous and current speed level, then shows it.
 * The dial is rotated to the current level, both labels get localized level names, and both icons
 * get sprites named from the level index. Any widget left unassigned is skipped. base.ShowMenu
 * runs last, so the popup appears with its content already set.
 */
using UnityEngine;

public class SpeedLevelUpgradePopup : UISingletonScreen<SpeedLevelUpgradePopup>
{
    public UILabel m_OldLevelLabel;

    public UILabel m_NewLevelLabel;

    public UISprite m_OldLevelIcon;

    public UISprite m_NewLevelIcon;

    public Transform m_Dial;

    public int m_StartAngle;

    public int m_SegmentAngle;

    protected override string m_ScreenName
    {
        get
        {
            return "SpeedLevelUpgradeInner";
        }
    }

    public override void ShowMenu()
    {
        if (this.m_Dial != null)
        {
            // The angle is StartAngle plus SegmentAngle times (SpeedLevelIndex - 1), so level
            // index 1 sits at StartAngle; for example, start 90, segment -30 and index 3 give 90 -
            // 60 = 30 degrees.
            this.m_Dial.localRotation = Quaternion.Euler(0f, 0f, (float)(this.m_StartAngle + this.m_SegmentAngle * (SingletonMonoBehaviour<MissionManager>.Instance.SpeedLevelIndex - 1)));
        }
        if (this.m_OldLevelLabel != null)
        {
            this.m_OldLevelLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(SingletonMonoBehaviour<MissionManager>.Instance.SpeedLevelNamePrev);
        }
        if (this.m_NewLevelLabel != null)
        {
            this.m_NewLevelLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(SingletonMonoBehaviour<MissionManager>.Instance.SpeedLevelName);
        }
        if (this.m_OldLevelIcon != null)
        {
            // The old icon uses the index minus one: index 3 gives "speedLevel2" here and
            // "speedLevel3" for the new icon.
            SingletonMonoBehaviour<UI>.Instance.SetSprite(this.m_OldLevelIcon, string.Format("speedLevel{0}", SingletonMonoBehaviour<MissionManager>.Instance.SpeedLevelIndex - 1));
        }
        if (this.m_NewLevelIcon != null)
        {
            SingletonMonoBehaviour<UI>.Instance.SetSprite(this.m_NewLevelIcon, string.Format("speedLevel{0}", SingletonMonoBehaviour<MissionManager>.Instance.SpeedLevelIndex));
        }
        base.ShowMenu();
    }
}
