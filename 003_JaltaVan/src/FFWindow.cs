/*
 * Draws a pooled window frame around this object and animates it in and out. On enable it takes a
 * frame root from FFWindowManager's pool, then sets the root's layer, depth, tint and blur and
 * sizes its frame, collider and decal. On disable it hands the root back. OpenWindow and
 * CloseWindow start a timed tween that LateUpdate runs on unscaled time. The tween fades the
 * background widget and moves this transform between m_StartPosition and the resting position
 * captured by ResetToStart, using the manager's curves and sounds. A finished close can hide a
 * named panel through UI.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FFWindow : MonoBehaviour
{
    public bool m_Fullscreen;
    public bool m_FullscreenWidth;
    public bool m_FullscreenHeight;
    public int m_Width;
    public int m_Height;
    public int m_FullScreenPaddingX;
    public int m_FullScreenPaddingY;
    public Color m_Colour;
    public bool m_TintBackground;
    public bool m_BlurBackground;
    public int m_Depth;
    public bool m_UIForegroundLayer;
    public bool m_Animate;
    public bool m_Manual;
    public bool m_UpdateWidget;

    [HideInInspector]
    [SerializeField] private Transform m_Transform;
    [SerializeField] [HideInInspector] private Transform m_WindowRootTransform;
    [SerializeField] [HideInInspector] private Transform m_WindowTransform;

    public float m_Time = 0.5f;
    public Vector3 m_StartPosition = Vector3.zero;

    /// <summary>
    /// Becomes true on the first enable and is never cleared, so ResetToStart captures the resting
    /// position as the open target only once.
    /// </summary>
    private bool m_FirstRun;
    /// <summary>
    /// Seconds left in the running tween: above zero while animating, zero or below once it has
    /// finished.
    /// </summary>
    private float m_AnimateTime;
    private Vector3 m_AnimateEndPosition;
    /// <summary>
    /// m_AnimateState is the tween running now, or None when idle; m_CurrentAnimateState is the
    /// last finished direction, which OpenWindow and CloseWindow use to ignore a repeated request.
    /// </summary>
    private eAnimationState m_AnimateState;
    private eAnimationState m_CurrentAnimateState;
    private int m_TargetLayer;
    private string m_ClosePanel = string.Empty;
    private UIWidget m_Widget;

    private enum eAnimationState
    {
        None = 0,
        In,
        Out,
    }

    public int Width
    {
        get
        {
            return m_Width;
        }
        set
        {
            m_Width = value;
            UpdateWindow();
        }
    }

    public int Height
    {
        get
        {
            return m_Height;
        }
        set
        {
            m_Height = value;
            UpdateWindow();
        }
    }

    public bool IsAnimating
    {
        get
        {
            return m_AnimateTime > 0.0f;
        }
    }

    private void Awake()
    {
        // The layer is chosen only here, so changing m_UIForegroundLayer after Awake has no effect
        // on this window.
        m_TargetLayer = LayerMask.NameToLayer(m_UIForegroundLayer ? "UIFore" : "UI");
    }

    private void OnEnable()
    {
        if (FFWindowManager.Instance != null)
        {
            m_Transform = transform;
            // Stack.Pop throws when the pool is empty, so the manager needs a free root for every
            // window enabled at the same time.
            m_WindowRootTransform = FFWindowManager.Instance.PopWindow(m_Transform);
            if (m_WindowRootTransform != null)
            {
                Generic.ForceLayer(m_WindowRootTransform.gameObject, m_TargetLayer);

                m_WindowRootTransform.GetComponent<UIPanel>().depth = m_Depth;
                // The root must have these child paths; FindChild returns null for a missing one,
                // and the GetComponent or SetActive call that follows then throws.
                m_Widget = m_WindowRootTransform.FindChild("Background").GetComponent<UIWidget>();
                m_WindowRootTransform.FindChild("Background/FadeBackground").gameObject.SetActive(m_TintBackground);
                m_WindowRootTransform.FindChild("Background/BlurredBackground").gameObject.SetActive(m_BlurBackground);
                m_WindowTransform = m_WindowRootTransform.FindChild("Texture Frame");

                UpdateWindow();
                RepositionDecal();

                // Clears any tween that was still running when this object was last disabled.
                m_AnimateState = eAnimationState.None;
                m_AnimateTime = 0.0f;

                // The class also runs in edit mode; tweens and alpha changes are applied only in
                // play mode.
                if ( Application.isPlaying )
                {
                    if ( m_Animate )
                    {
                        ResetToStart();

                        if ( m_Manual == false )
                        {
                            // A manual window stays at m_StartPosition until something calls
                            // OpenWindow.
                            OpenWindow();
                        }
                    }
                    else
                    {
                        m_Widget.alpha = 1.0f;
                    }
                }

                // PushWindow deactivated the root, so it is shown again only after all settings
                // are applied.
                m_WindowRootTransform.gameObject.SetActive(true);

                m_FirstRun = true;
            }
        }
    }

    public void ResetToStart()
    {
        if ( m_Animate )
        {
            // On the first call the position set in the scene becomes the open position; later
            // calls keep it and only snap back to m_StartPosition.
            if ( !m_FirstRun )
            {
                m_AnimateEndPosition = m_Transform.localPosition;
            }

            m_Transform.localPosition = m_StartPosition;
            // Marks the window as closed so that a following OpenWindow is not ignored.
            m_CurrentAnimateState = eAnimationState.Out;
            m_FirstRun = true;
        }
    }

    private void RepositionDecal()
    {
        Transform decal = m_WindowRootTransform.FindChild("Texture Frame/Texture Decal");
        UITexture widget = decal.GetComponent<UITexture>();
        Rect rect = widget.uvRect;

        // The random offset, in steps of 1/1024 from 0 to 1023/1024, gives each pooled window a
        // different part of the decal.
        rect.x = Random.Range(0, 1024) / 1024.0f;
        rect.y = Random.Range(0, 1024) / 1024.0f;
        // The UV size is window pixels over texture pixels: a 512-wide window on a 256-wide
        // texture gets a width of 2.0, spanning the texture twice.
        rect.width = (float)m_Width / (float)widget.mainTexture.width;
        rect.height = (float)m_Height / (float)widget.mainTexture.height;

        widget.uvRect = rect;
        widget.color = m_Colour;
    }

    private void OnDisable()
    {
        if ( m_WindowRootTransform != null )
        {
            // PushWindow deactivates the root; clearing the references stops UpdateWindow and
            // LateUpdate from moving a root that the pool now owns.
            FFWindowManager.Instance.PushWindow(m_WindowRootTransform);
            m_WindowRootTransform = null;
            m_WindowTransform = null;
        }
    }

    public void OpenWindow()
    {
        if ( m_AnimateState == eAnimationState.None )
        {
            // An idle window that is already open ignores the call, so the sound is not replayed.
            if ( m_CurrentAnimateState == eAnimationState.In ) return;
            m_AnimateTime = m_Time;
        }
        else
        {
            // Reversing mid-tween keeps progress continuous: with m_Time 0.5 and 0.2 s of a close
            // left, the open starts with 0.3 s left, so the alpha stays at 0.4 across the switch.
            if ( m_AnimateState == eAnimationState.In ) return;
            m_AnimateTime = (m_Time - m_AnimateTime);
        }

        m_AnimateState = eAnimationState.In;
        FFWindowManager.Instance.m_WindowAudioIn.PlayClip();
    }

    public void CloseWindow(string lPanel)
    {
        // The panel name is stored even when the call is ignored below; it is read only when a
        // close tween finishes.
        m_ClosePanel = lPanel;

        if ( m_AnimateState == eAnimationState.None )
        {
            if ( m_CurrentAnimateState == eAnimationState.Out ) return;
            m_AnimateTime = m_Time;
        }
        else
        {
            if ( m_AnimateState == eAnimationState.Out ) return;
            m_AnimateTime = (m_Time - m_AnimateTime);
        }

        m_AnimateState = eAnimationState.Out;
        FFWindowManager.Instance.m_WindowAudioOut.PlayClip();
    }

    private void UpdateWindow()
    {
        if ( m_WindowRootTransform != null )
        {
            // The root sits at the world origin and only the frame follows this transform.
            m_WindowRootTransform.position = Vector3.zero;
            m_WindowTransform.position = m_Transform.position;
            m_WindowTransform.rotation = m_Transform.rotation;
            
            UIWidget widget = m_WindowTransform.GetComponent<UIWidget>();

            if ( m_Fullscreen || m_FullscreenWidth || m_FullscreenHeight)
            {
                if ( m_Fullscreen || m_FullscreenWidth )
                {
                    // The width keeps the screen's aspect ratio against a height of 800: on a
                    // 1920x1080 screen, 800/1080*1920 rounds to 1422, and m_FullScreenPaddingX is
                    // added to that.
                    int width = Mathf.RoundToInt((800.0f / NGUITools.screenSize.y) * NGUITools.screenSize.x) + m_FullScreenPaddingX;
                    widget.width = width;
                    // The computed sizes are written back to m_Width and m_Height, so the decal
                    // UVs and the optional widget match the frame.
                    m_Width = width;
                }
                else
                {
                    widget.width = m_Width;
                }
                
                if ( m_Fullscreen || m_FullscreenHeight )
                {
                    int height = 800 + m_FullScreenPaddingY;
                    widget.height = height;
                    m_Height = height;
                }
                else
                {
                    widget.height = m_Height;
                }
            }
            else
            {
                widget.width = m_Width;
                widget.height = m_Height;
            }

            BoxCollider2D collider = m_WindowTransform.GetComponent<BoxCollider2D>();
            Vector2 size = Vector2.zero;
            size.x = widget.width;
            size.y = widget.height;
            collider.size = size;

            if ( m_UpdateWidget )
            {
                widget = GetComponent<UIWidget>();

                if ( widget != null )
                {
                    widget.width = m_Width;
                    widget.height = m_Height;
                }
            }

            RepositionDecal();
        }
    }

    private void LateUpdate()
    {
        if ( Application.isPlaying )
        {
            switch ( m_AnimateState )
            {
                case eAnimationState.In:

                // Unscaled time keeps windows animating while Time.timeScale is zero; progress
                // runs from 0 to 1, and m_Time must be above zero or this step divides by zero.
                m_AnimateTime -= Time.unscaledDeltaTime;
                float time = 1.0f - (m_AnimateTime * (1.0f / m_Time));

                if ( m_Widget != null )
                {
                    m_Widget.alpha = Mathf.Lerp(0.0f, 1.0f, time);
                }

                float tweenTime = FFWindowManager.Instance.m_WindowMovemnt_In.Evaluate(time);
                // Both directions blend the same two points by the curve value, so the Out curve
                // decides which way the window travels.
                m_Transform.localPosition = (m_StartPosition * (1.0f - tweenTime)) + (m_AnimateEndPosition * tweenTime);

                if ( m_AnimateTime <= 0.0f )
                {
                    // Snaps to the exact end, because the last step usually takes the remaining
                    // time past zero.
                    m_Transform.localPosition = m_AnimateEndPosition;

                    m_CurrentAnimateState = m_AnimateState;
                    m_AnimateState = eAnimationState.None;

                    if ( m_Widget != null )
                    {
                        m_Widget.alpha = 1.0f;
                    }
                }

                break;

                case eAnimationState.Out:

                m_AnimateTime -= Time.unscaledDeltaTime;
                time = 1.0f - (m_AnimateTime * (1.0f / m_Time));

                if ( m_Widget != null )
                {
                    m_Widget.alpha = Mathf.Lerp(1.0f, 0.0f, time);
                }

                tweenTime = FFWindowManager.Instance.m_WindowMovemnt_Out.Evaluate(time);
                m_Transform.localPosition = (m_StartPosition * (1.0f - tweenTime)) + (m_AnimateEndPosition * tweenTime);

                if ( m_AnimateTime <= 0.0f )
                {
                    m_Transform.localPosition = m_StartPosition;

                    m_CurrentAnimateState = m_AnimateState;
                    m_AnimateState = eAnimationState.None;

                    if ( !string.IsNullOrEmpty(m_ClosePanel) )
                    {
                        // Hides the panel passed to CloseWindow once the window has finished
                        // leaving.
                        UI.Instance.DisplayPanel(m_ClosePanel, false);
                    }

                    if ( m_Widget != null )
                    {
                        m_Widget.alpha = 0.0f;
                    }
                }

                break;
            }
        }

        if ( m_WindowRootTransform != null )
        {
	        // This also runs in edit mode, keeping the frame on this object while the object is
	        // moved in the scene.
	        m_WindowTransform.position = m_Transform.position;
        }
    }
}
