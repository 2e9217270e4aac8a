using UnityEngine;

//A copy of the NGUI  script which was amended to call the Play() method in our UISoundManager
public class UIFFPlaySound : MonoBehaviour
{
    /// <summary>
    /// Type of event that will trigger the sound.
    /// </summary>

    public enum Trigger
    {
        OnClick,
        OnMouseOver,
        OnMouseOut,
        OnPress,
        OnRelease,
        Custom,
        OnEnable,
        OnDisable,
    }

    /// <summary>
    /// Event that will trigger the sound to be played.
    /// </summary>

    public Trigger trigger = Trigger.OnClick;
    public string m_SoundName = string.Empty;


    /// <summary>
    /// Mouse or touch hover status -- used in conjunction with 'trigger' property.
    /// </summary>

    bool mIsOver = false;

    bool canPlay
    {
        get
        {
            if (!enabled) return false;
            UIButton btn = GetComponent<UIButton>();
            return (btn == null || btn.isEnabled);
        }
    }

    void OnEnable() { if (trigger == Trigger.OnEnable) _PlaySound(); }
    void OnDisable() { if (trigger == Trigger.OnDisable) _PlaySound(); }

    void OnHover(bool isOver)
    {
        if (trigger == Trigger.OnMouseOver)
        {
            if (mIsOver == isOver) return;
            mIsOver = isOver;
        }

        if (canPlay && ((isOver && trigger == Trigger.OnMouseOver) ||
            (!isOver && trigger == Trigger.OnMouseOut)))
        {
            _PlaySound();
        }
    }

    void OnPress(bool isPressed)
    {
        if (trigger == Trigger.OnPress)
        {
            if (mIsOver == isPressed) return;
            mIsOver = isPressed;
        }

        if (canPlay && ((isPressed && trigger == Trigger.OnPress) ||
            (!isPressed && trigger == Trigger.OnRelease)))
        {
            _PlaySound();
            return;
        }
    }

    void OnClick() { if (canPlay && trigger == Trigger.OnClick) _PlaySound(); }

    void OnSelect(bool isSelected)
    {
        if (canPlay && (!isSelected || UICamera.currentScheme == UICamera.ControlScheme.Controller))
            OnHover(isSelected);
    }

    /// <summary>
    /// Manually trigger the sound. Will happen regardless of the 'trigger' setting.
    /// </summary>

    public void Play()
    {
        _PlaySound();
    }

    private void _PlaySound()
    {
        if (!string.IsNullOrEmpty(m_SoundName))
        {
            AudioPoolRandomClip audioClip = SingletonMonoBehaviour<UISoundManager>.Instance.GetSound(m_SoundName);
            if (audioClip != null)
			{
                audioClip.PlayClip(null);
			}
				
        }
    }
}
