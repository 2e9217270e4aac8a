/*
 * Fills one leaderboard row from a LeaderboardEntry. Name, score, rank and colours switch between
 * the player's own row and everyone else's, and a medal sprite is tinted for decorated entries.
 * The profile picture is either the entry's cached image or loaded on a coroutine owner.
 * Destroying the tile frees the picture.
 */
using EvneDor.Leaderboards.Standard;
using EvneDor.MiderelTrollRace2.LeaderboardOverride;
using UnityEngine;

public class LeaderboardTile : MonoBehaviour
{
    [Header("-Player Data_")]
    public UILabel m_PlayerPos;
    public UITexture m_ProfilePicture;
    public UILabel m_PlayerName;
    public UILabel m_ResultLabel;
    public UISprite m_Award;


    [Header("-General Display-")]
    public UISprite m_BackgroundSprite;

    private LeaderboardEntry m_Data;

    public virtual void Init(LeaderboardEntry lData, string rank, Color rowColour, Color rowFgColor, Color meRowColor, Color meRowFGColor, MonoBehaviour coroutineOwner = null)
    {
        m_Data = lData;

        // Another owner lets the load run while this tile is inactive; StopAllCoroutines in
        // OnDestroy only stops loads started on the tile itself.
        if (coroutineOwner == null)
        {
            coroutineOwner = this;
        }
        
        // The localized "Me" text is used only for the player's own row when its name is empty;
        // other empty names stay blank.
        if (string.IsNullOrEmpty(m_Data.User.DisplayName) && m_Data.IsMe)
        {
            m_PlayerName.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Me.ToString());
        }
        else
        {
            m_PlayerName.text = m_Data.User.DisplayName;
        }

        m_PlayerName.color = m_Data.IsMe ? meRowFGColor : rowFgColor;
        m_ResultLabel.text = m_Data.Score.ToString();
        m_ResultLabel.color = m_Data.IsMe ? meRowFGColor : rowFgColor;

        if (m_PlayerPos != null)
        {
            m_PlayerPos.text = rank;
            m_PlayerPos.color = m_Data.IsMe ? meRowFGColor : rowFgColor;
        }

        m_BackgroundSprite.color = m_Data.IsMe ? meRowColor : rowColour; 

        // Activating the tile first lets a tile that owns its own coroutine pass the
        // activeInHierarchy check when its parents are active.
        gameObject.SetActive(true);

        if( m_Data is DecoratedLeaderboardEntry && m_Award!=null )
        {
            m_Award.gameObject.SetActive(true);
            // Each medal name has its own tint and there is no default, so any other name shows
            // the sprite with whatever colour it had last.
            switch (((DecoratedLeaderboardEntry)m_Data).MedalType)
            {
                case "Platinum":
                    {
                        m_Award.color = new Color(0.9f, 0.9f, 0.9f);
                        break;
                    }
                case "Gold":
                    {
                        m_Award.color = new Color(1f, 0.843f, 0f);
                        break;
                    }
                case "Silver":
                    {
                        m_Award.color = new Color(0.65f, 0.65f, 0.65f);
                        break;
                    }
                case "Bronze":
                    {
                        m_Award.color = new Color(0.804f, 0.498f, 0.196f);
                        break;
                    }
            }
        }
        else if (m_Award != null)
        {
            m_Award.gameObject.SetActive(false);
        }

        if (m_ProfilePicture != null)
        {
            if (m_Data.Image != null)
            {
                // A cached image is used as it is; otherwise a load starts only if the owner is
                // active, and if it is not, the picture keeps its previous texture.
                m_ProfilePicture.mainTexture = lData.Image;
            }
            else if (coroutineOwner.gameObject.activeInHierarchy)
            {
                coroutineOwner.StartCoroutine(FacebookLoginManager.LoadSocialNetworkProfilePictureAsync(m_Data.User.ImageUrl, m_ProfilePicture, null, "LeaderboardTile"));
            }
        }
    }

    public virtual void OnDestroy()
    {
        FacebookLoginManager.DeleteProfielPicture(m_ProfilePicture);
        StopAllCoroutines();
    }
}
