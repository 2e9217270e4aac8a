/*
 * The toast shown by ToastManager. Set fills it from a ToastMessageData: the message, an optional
 * reward description, reward icon (an atlas sprite or a texture loaded from Resources) and
 * amount/total progress, with the daily-word layout or the normal one. Show plays the in sound and
 * starts the visible time; once the in-tween and m_VisibleTime have passed, the same tween plays
 * back out, and isAnimatingOut tells the manager that the next finished tween is the end of the
 * toast. UnloadTextures lets go of a loaded reward texture once the toast has gone out.
 */
using UnityEngine;

public class Toaster : MonoBehaviour
{
    [Header("-= Layouts =-")]
    [SerializeField] private GameObject m_AutoLayout;
    [SerializeField] private GameObject m_DailyLayout;

    [Header("-= Content =-")]
    [SerializeField] private UILabel m_MessageLabel;
    [SerializeField] private UILabel m_RewardDescLabel;
    [SerializeField] private UISprite m_RewardSprite;
    [SerializeField] private UITexture m_RewardTexture;
    [SerializeField] private UILabel m_ProgressLabel;

    [SerializeField] private float m_VisibleTime = 3f;

    private UITweener m_Tween;
    private bool m_Showing;
    private bool m_AnimatingOut;
    private float m_TimeLeft;
    private AudioPoolClip m_SoundIn;
    private AudioPoolClip m_SoundOut;

    private UITweener Tween
    {
        get
        {
            if (m_Tween == null)
            {
                // The tween that ToastManager plays in is the first one on the first child.
                m_Tween = transform.GetChild(0).GetComponents<UITweener>()[0];
            }
            return m_Tween;
        }
    }

    public void Set(ToastMessageData lData)
    {
        bool lDaily = lData.layout == ToastMessageData.LayoutType.Daily;
        if (m_AutoLayout != null)
        {
            m_AutoLayout.SetActive(!lDaily);
        }
        if (m_DailyLayout != null)
        {
            m_DailyLayout.SetActive(lDaily);
        }

        m_MessageLabel.text = lData.message;

        if (m_RewardDescLabel != null)
        {
            m_RewardDescLabel.gameObject.SetActive(!string.IsNullOrEmpty(lData.rewardDesc));
            m_RewardDescLabel.text = lData.rewardDesc;
        }

        if (m_RewardSprite != null)
        {
            bool lHasSprite = !string.IsNullOrEmpty(lData.rewardSprite);
            m_RewardSprite.gameObject.SetActive(lHasSprite);
            if (lHasSprite)
            {
                SingletonMonoBehaviour<UI>.Instance.SetSprite(m_RewardSprite, lData.rewardSprite);
            }
        }

        if (m_RewardTexture != null)
        {
            Texture2D lTexture = string.IsNullOrEmpty(lData.rewardTexturePath) ? null : Resources.Load<Texture2D>(lData.rewardTexturePath);
            m_RewardTexture.gameObject.SetActive(lTexture != null);
            m_RewardTexture.mainTexture = lTexture;
        }

        if (m_ProgressLabel != null)
        {
            m_ProgressLabel.gameObject.SetActive(lData.total > 0);
            m_ProgressLabel.text = string.Format("{0}/{1}", Mathf.Min(lData.amount, lData.total), lData.total);
        }

        m_SoundIn = lData.rewardSoundIn;
        m_SoundOut = lData.rewardSoundOut;
    }

    public void Show()
    {
        m_Showing = true;
        m_AnimatingOut = false;
        m_TimeLeft = Tween.duration + m_VisibleTime;
        if (m_SoundIn != null)
        {
            m_SoundIn.PlayClip();
        }
    }

    public bool isAnimatingOut()
    {
        return m_AnimatingOut;
    }

    public void UnloadTextures()
    {
        // The in-tween finishing also lands here; the texture is only let go once the toast is out.
        if (!m_AnimatingOut || m_RewardTexture == null || m_RewardTexture.mainTexture == null)
        {
            return;
        }
        Texture lTexture = m_RewardTexture.mainTexture;
        m_RewardTexture.mainTexture = null;
        Resources.UnloadAsset(lTexture);
    }

    private void Update()
    {
        if (!m_Showing || m_AnimatingOut)
        {
            return;
        }

        // Unscaled, so a toast still leaves while the game is paused.
        m_TimeLeft -= Time.unscaledDeltaTime;
        if (m_TimeLeft <= 0f)
        {
            m_AnimatingOut = true;
            m_Showing = false;
            Tween.PlayReverse();
            if (m_SoundOut != null)
            {
                m_SoundOut.PlayClip();
            }
        }
    }
}
