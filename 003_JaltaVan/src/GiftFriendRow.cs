/*
 * Fills a row for choosing a gift recipient from a leaderboard entry. The name label falls back to
 * the localised Me text for the player when the entry has no display name. The picture is taken
 * from the entry's image or, failing that, loaded from the image URL by a coroutine run on the
 * owning page. OnDestroy releases the picture, but StopAllCoroutines only stops coroutines started
 * on this row, which happens only when Init received no page.
 */
using UnityEngine;
using Telririo.Games.MiderelTrollRace;
using EvneDor.MiderelTrollRace2.LeaderboardOverride;
using EvneDor.Leaderboards.Standard;
using SSTools;

public class GiftFriendRow : MonoBehaviour
{
#pragma warning disable 0649
    public UITexture m_ProfilePicture;
    public UILabel m_PlayerName;
#pragma warning restore 0649
    public UIButton button;
    private Texture2D m_LoadedProfilePic;

    private LeaderboardEntry m_Data;
    static Texture2D m_StaticTempTexture = null;

    internal void Init(LeaderboardEntry leaderboardEntry, string name, Color rowColour, Color rowFgColor, MonoBehaviour giftBoxPage)
    {
        // With no page given, the row runs the picture-loading coroutine itself.
        if (giftBoxPage == null)
        {
            giftBoxPage = this;
        }

        m_Data = leaderboardEntry;

        if (string.IsNullOrEmpty(m_Data.User.DisplayName) && m_Data.IsMe)
        {
            m_PlayerName.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Me.ToString());
        }
        else
        {
            m_PlayerName.text = m_Data.User.DisplayName;
        }

        m_PlayerName.color = rowFgColor;
        gameObject.SetActive(true);

        if (m_Data.Image != null)
        {
            m_ProfilePicture.mainTexture = leaderboardEntry.Image;
        }
        else
        {
            // StartCoroutine needs an active object, so an inactive page means no picture is
            // loaded.
            if (giftBoxPage.gameObject.activeInHierarchy)
                giftBoxPage.StartCoroutine(FacebookLoginManager.LoadSocialNetworkProfilePictureAsync(m_Data.User.ImageUrl, m_ProfilePicture, null, "GiftFriendRow"));
        }
    }

    public void OnDestroy()
    {
        FacebookLoginManager.DeleteProfielPicture(m_ProfilePicture);
        StopAllCoroutines();
    }
}
