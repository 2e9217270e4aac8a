using UnityEngine;

public class ScreenFade : SingletonMonoBehaviour<ScreenFade>
{
	private enum eFadeState
     {
         None = 0, 
		 FadeIn,
		 FadeOut,
		 Delay
    }
	
    public delegate void UICallback();

	private TweenAlpha m_ScreenFade;
	private UICallback m_FadeCallback;
	
	private eFadeState m_FadeState;
	private eFadeState m_NextFadeState;
	private float m_FadeStateDelay;

    private UIPanel m_Panel;
    private GameObject m_FadePanelGameObject;
	private bool m_DisableFadePanelOnComplete;

    private UISprite m_FadeSprite;

    public void Start()
    {
		m_Panel = SingletonMonoBehaviour<UI>.Instance.GetPanel("Fade");
        if (m_Panel == null)
        {
            MoonBug.LogError("Fade panel came back as null");
            return;
        }
        m_FadePanelGameObject = m_Panel.gameObject;
        m_FadeSprite = SingletonMonoBehaviour<UI>.Instance.GetSprite("ManagedSprite Fade");
        m_ScreenFade = m_FadeSprite.gameObject.GetComponent<TweenAlpha>();
    }

    void Update()
    {
        if (Time.deltaTime < 0.2) // if the deltatime is greater than .2f, we're loading ... we don't want to worry about the fade
        {
            switch (m_FadeState)
            {
                case eFadeState.None:
					break;
            
				case eFadeState.Delay:
					m_FadeStateDelay -= Time.unscaledDeltaTime;
					if (m_FadeStateDelay <= 0)
					{
						m_FadeState = m_NextFadeState;
					}
					break;

                case eFadeState.FadeIn:
                    if( !m_FadePanelGameObject.activeSelf )
                        m_FadePanelGameObject.SetActive(true);
                    
					m_FadeState = eFadeState.None;
					
					m_ScreenFade.PlayReverse();
					m_ScreenFade.ResetToBeginning();
					m_ScreenFade.PlayReverse();
					m_DisableFadePanelOnComplete = false;
					break;

                case eFadeState.FadeOut:
                    if( !m_FadePanelGameObject.activeSelf )
                        m_FadePanelGameObject.SetActive(true);
                    
					m_FadeState = eFadeState.None;

					m_ScreenFade.PlayForward();
					m_ScreenFade.ResetToBeginning();
					m_ScreenFade.PlayForward();
					m_DisableFadePanelOnComplete = true;
					break;
            }
        }
    }

	//! \brief Function that the outside world uses to request a fade.
	//! \param lFadeIn If true, fadein, otherwise, fadeout
	//! \param lColor Colour to fade.
	//! \param lCallback When the fade is complete, call this callback
	//! \param lTime How long to fade
	public void FadeScreen(bool lFadeIn, Color lColor, UICallback lCallback, float lDelay, float lTime)
	{
		m_FadeCallback = lCallback;

		m_ScreenFade.enabled = false;

		m_ScreenFade.duration = lTime;
		// Setting delay to ~0 because the delay call is what invokes the onfinished callback and we want to avoid that
		// cant use 0 because 0 will keep the delay value set from shader inspector
        m_ScreenFade.delay = 0.001f;

		m_FadeState = eFadeState.None;
		if (lFadeIn)
		{
	        if (lTime > 0)
	        {
	            lColor.a = 0.01f;
		        m_FadeState = eFadeState.FadeIn;
	        }
	        else
	        {
	            lColor.a = 1.0f;
				if( !m_FadePanelGameObject.activeSelf )
					m_FadePanelGameObject.SetActive(true);
	        }
		}
	    else
	    {
	        if (lTime > 0)
	        {
	            lColor.a = 1.0f;
		        m_FadeState = eFadeState.FadeOut;
				if( !m_FadePanelGameObject.activeSelf )
					m_FadePanelGameObject.SetActive(true);
		    }
	        else
	        {
	            lColor.a = 0;
				if( m_FadePanelGameObject.activeSelf )
					m_FadePanelGameObject.SetActive(false);
			}
		}
        m_ScreenFade.value = lColor.a;
        m_FadeSprite.color = lColor;

        if (lDelay > 0)
		{
			m_FadeStateDelay = lDelay;
			m_NextFadeState = m_FadeState;
			m_FadeState = eFadeState.Delay;
		}
		
		// Force create the draw calls so that we don't see NGUI redraw anything after this frame.
		// In the EndlessRunner screen the HUD items in the fade are redawn the next frame. This causes flickering.
		if(m_FadePanelGameObject.activeSelf)
		{
			NGUITools.ImmediatelyCreateDrawCalls(m_FadePanelGameObject);
		}
	}

	public void FadeCallback()
    {
        if( m_FadeCallback != null )
        {
            UICallback callback = m_FadeCallback;
            m_FadeCallback = null;
            callback();
        }
		if( m_DisableFadePanelOnComplete )
			m_FadePanelGameObject.SetActive(false);
    }

    // We could have used fade like above, but we're modifying a fade that's been created by the FadeNGUI script from their samples
    // So we're not certain we want to bend it to our use

	// Red flash in the screen
	public void Flash()
	{
        SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Flash", true);
	}

    public void FlashCallback()
    {
        UIPanel flash = SingletonMonoBehaviour<UI>.Instance.GetPanel("Flash");
        flash.gameObject.SetActive(false);
    }

	public void FlashDeath()
	{
		FadeScreen(false, Color.white, null, 0, 1 );
	}
	
	public void ResetAll()
	{
        SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Flash", false);
	}
}
