/*
 * Base of the social list pages (the friends leaderboard and the gifts). Whenever the page's panel
 * is shown it clears the old rows and, if the player is signed in with Facebook, shows the loading
 * indicator and calls OnConnected, where the page requests and builds its list; otherwise it shows
 * the connect prompt in the error label. _DisplayError replaces the loading indicator with a
 * message.
 */
using UnityEngine;

public class SocialPageBase : MonoBehaviour
{
    [Header("-= List =-")]
    [SerializeField] protected FFGrid m_FFGrid;
    [SerializeField] protected GameObject m_ListTemplate;
    [SerializeField] protected GameObject m_DragControll;
    [SerializeField] protected UITable m_ItemTable;

    [Header("-= State =-")]
    [SerializeField] protected GameObject m_LoadingIndicator;
    [SerializeField] protected UILabel m_ErrorLabel;

    protected virtual void OnEnable()
    {
        Generic.DestroyChildren(m_FFGrid.transform);
        m_DragControll.SetActive(false);
        m_ErrorLabel.gameObject.SetActive(false);

        if (SingletonMonoBehaviour<HugoFacebookMgr>.Instance.IsLoggedIn())
        {
            OnConnected();
        }
        else
        {
            _DisplayError(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Leaderboards_Connect.ToString()));
        }
    }

    protected virtual void OnConnected()
    {
        m_ErrorLabel.gameObject.SetActive(false);
        m_LoadingIndicator.SetActive(true);
    }

    protected void _DisplayError(string lMessage)
    {
        m_LoadingIndicator.SetActive(false);
        m_ErrorLabel.text = lMessage;
        m_ErrorLabel.gameObject.SetActive(true);
    }
}
