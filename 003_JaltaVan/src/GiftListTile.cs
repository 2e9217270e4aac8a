/*
 * Fills one gift row from a GiftBulletin: it starts loading the sender's picture, writes a
 * localized line with the sender's name and adds the collect callback. Destroying the row frees
 * the picture and stops the load.
 */
using System;
using EvneDor.MiderelTrollRace2.Gifting;
using UnityEngine;

public class GiftListTile : MonoBehaviour
{
    [SerializeField]
    private UITexture m_Avatar;

    [SerializeField]
    private UILabel m_Label;

    [SerializeField]
    private UIButton m_Button;

    public void Init(GiftBulletin lData, EventDelegate lOnCollect)
    {
        if (lData != null)
        {
            StartCoroutine(FacebookLoginManager.LoadSocialNetworkProfilePictureAsync(lData.Sender.ImageUrl, m_Avatar, null, "GiftListTile"));

            // The SentYouA text must hold {0} for the sender name and {1} for the gift word.
            m_Label.text = String.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.SentYouA), lData.Sender.DisplayName,
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Gift)); //GiftID of Data is only valid for thank gifts.

            // onClick.Add appends, so calling Init twice on one tile fires the callback twice.
            m_Button.onClick.Add(lOnCollect);
        }
    }

    public void OnDestroy()
    {
        MoonBug.LogWarning("[UI]Destroying textures from leaderboard tile.", false);
        FacebookLoginManager.DeleteProfielPicture(m_Avatar);
        StopAllCoroutines();
    }
}
