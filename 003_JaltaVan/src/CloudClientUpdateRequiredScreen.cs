/*
 * Tells the player that the cloud save needs a newer version of the game. The update button
 * opens the app store; either button closes the screen, which raises OnScreenDismissed.
 * HasShownRecently is true for m_RepeatSeconds after the screen was last shown, so the notice is
 * not repeated on every sync.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CloudClientUpdateRequiredScreen : UISingletonScreen<CloudClientUpdateRequiredScreen>
{
    [SerializeField] private UILabel m_TitleLabel;
    [SerializeField] private UILabel m_BodyLabel;
    [SerializeField] private UIButton m_UpdateButton;
    [SerializeField] private UIButton m_CloseButton;
    [SerializeField] private float m_RepeatSeconds = 600f;

    private float m_LastShownTime = -1f;

    public event Action OnScreenDismissed;

    protected override string m_ScreenName
    {
        get { return "CloudClientUpdateRequired"; }
    }

    public bool HasShownRecently()
    {
        return m_LastShownTime >= 0f && Time.realtimeSinceStartup - m_LastShownTime < m_RepeatSeconds;
    }

    public override void ShowMenu()
    {
        base.ShowMenu();
        m_LastShownTime = Time.realtimeSinceStartup;
        m_TitleLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.CloudSync_UpdateTitle.ToString());
        m_BodyLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.CloudSync_UpdateMessage.ToString());
        m_UpdateButton.onClick = new List<EventDelegate> { new EventDelegate(UpdateCallback) };
        m_CloseButton.onClick = new List<EventDelegate> { new EventDelegate(HideMenu) };
    }

    private void UpdateCallback()
    {
        UISingletonScreen<RateMeScreen>.Instance.OpenAppStoreURL();
        HideMenu();
    }

    public override void HideMenu()
    {
        bool lWasActive = IsScreenActive;
        base.HideMenu();
        // Covered by another screen it is still up; only closing it dismisses it.
        if (lWasActive && !UIScreen.IsScreenInStack(this) && OnScreenDismissed != null)
        {
            OnScreenDismissed();
        }
    }
}
