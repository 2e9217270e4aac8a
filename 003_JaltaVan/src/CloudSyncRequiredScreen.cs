/*
 * Tells the player that saved progress was downloaded from the cloud and has to be applied. Its
 * one button (and the back button) hides it and starts the cloud-sync job that applies the
 * downloaded data, which ends back on the main menu.
 */
using System.Collections.Generic;
using CloudSyncScreens;
using UnityEngine;

public class CloudSyncRequiredScreen : UISingletonScreen<CloudSyncRequiredScreen>
{
    [SerializeField] private UILabel m_TitleLabel;
    [SerializeField] private UILabel m_BodyLabel;
    [SerializeField] private UIButton m_OkButton;

    protected override string m_ScreenName
    {
        get { return "CloudSyncRequired"; }
    }

    public override void ShowMenu()
    {
        base.ShowMenu();
        m_TitleLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.CloudSync_CloudSaveTitle.ToString());
        m_BodyLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.CloudSync_CloudSaveMessage.ToString());
        m_OkButton.onClick = new List<EventDelegate> { new EventDelegate(OkCallback) };
    }

    private void OkCallback()
    {
        if (!IsScreenActive)
        {
            return;
        }
        HideMenu();
        SingletonMonoBehaviour<GameController>.Instance.StartCloudSync(new SyncApplyDownloadedDataState());
    }

    protected override void BackButton()
    {
        OkCallback();
    }
}
