/*
 * Turns touch, mouse and gamepad input into per-frame direction, tap and double-tap flags on an
 * InputController it creates in Awake, and fills that controller's tilt. Each active, unpaused
 * Update first clears the flags, then reads the first touch on mobile or the left mouse button
 * elsewhere, and falls back to the joystick only when the pointer produced no event. Pointer input
 * runs through a gesture state machine: a press records a start point, movement past a minimum
 * distance is classified once into a direction, and a release with no direction is a tap.
 */
using UnityEngine;

public class SwipeInterpreter : SingletonMonoBehaviour<SwipeInterpreter>
{
    //Types
    protected enum SwipeState : int { Begin, Moving, End, Cancel }

    #region Callbacks
    // Callback Types
    public delegate bool ProcessPointCallback( Vector3 position );

    private ProcessPointCallback m_Debug_StartCallback = null;
    public ProcessPointCallback Debug_StartCallback
    {
        get { return m_Debug_StartCallback; }
        set { m_Debug_StartCallback = value; }
    }

    private ProcessPointCallback m_Debug_PressCallback = null;
    public ProcessPointCallback Debug_PressCallback
    {
        get { return m_Debug_PressCallback; }
        set { m_Debug_PressCallback = value; }
    }
    #endregion Callbacks

    /// <summary>
    /// True from the press that starts a gesture until its release or cancel; only StartPoint sets
    /// it.
    /// </summary>
    private bool m_IsDown = false;

    //Screen position where the touch started
    private Vector3 m_NspDownAt = Vector3.zero;

    //Was the touch detected
    private bool m_Detected = false;

    private InputController m_InputController = null;
    public InputController InputController
    {
        get { return m_InputController; }
    }

    //How much should be tolerated between taps, for them to be considered double tap
    public float m_TapTolerance = 1.0f;
    /// <summary>
    /// Starts at negative infinity so the first tap can never be a double tap: the elapsed time is
    /// infinite, never below the tolerance.
    /// </summary>
    private float m_TapTime = float.NegativeInfinity;

    //How much should the delta-y be tolerated for a swipe to be still considered side-way
    public float m_SwipeDelta_4_3 = 0.6f;

    //How much should the delta-y be tolerated for a swipe to be still considered side-way
    public float m_SwipeDelta_16_9 = 0.6f;

    //How much should the punch-by-punch tilt dampen effect
    public float m_DampenerValue = 0.3f;

    //Swipe distance (relative to screen size)
    private float m_SwipeMinDist = 40.0f;

    //Delta intolerance used to detect left, right, up and down swipes
    [SerializeField]
    private float m_Aspect = 0.6f;

    private bool m_Active = false;
    public bool SwipeActive
    {
        get { return m_Active; }
        set { m_Active = value; }
    }

    /*
     * ~ Functions ~
     */
    public override void Awake()
    {
        base.Awake();

        m_InputController = new InputController();
    }

    public virtual void Start()
    {
        // Minimum swipe length is 4% of screen height, e.g. 43.2 pixels on a 1080-pixel-high
        // screen.
        m_SwipeMinDist = Screen.height * 0.04f;

        // Overwrites the serialized m_Aspect by blending the two tolerances by the factor from
        // AspectControl; with both defaults at 0.6 the result stays 0.6.
        m_Aspect = Mathf.Lerp( m_SwipeDelta_4_3, m_SwipeDelta_16_9, AspectControl.Instance.AspectDelta );
    }

    public virtual void Update()
    {
        // While inactive or paused at time scale zero, the controller flags are not cleared
        // either, so they keep their last values.
        if ( m_Active && Time.timeScale > 0.0f )
        {
            bool Inputed = false;

            // Must precede all reading, since it clears the flags that this frame's input then
            // sets.
            this.InputController.Update();

            // On mobile, tilt is a low-pass filter of the accelerometer: with 0.3, a steady
            // reading of 1 from a tilt of 0 gives 0.7, then 0.91, approaching 1.
            if ( Application.isMobilePlatform )
            {
                //Mobile Inputs
                if ( Input.touches.Length > 0 )
                {
                    // Only the first touch counts; a stationary touch returns false, which lets
                    // the joystick run this frame.
                    Inputed = ProcessSwipeFromTouch( Input.touches[ 0 ] );
                }

                //Use dampener to soften the transition between in and out of bounds
                m_InputController.m_Tilt = ( m_InputController.m_Tilt * m_DampenerValue ) + ( 1.0f - m_DampenerValue ) * Input.acceleration.x;
            }
            else
            {
                //WebPlayer INput
                //or
                //Standalone PC and Mac Input
                Inputed = ProcessSwipeFromMouse();
            }

            if ( !Inputed )
            {
                ProcessSwipeFromJoystick();
            }
        }
    }

    protected virtual bool ProcessSwipeFromTouch( Touch touch )
    {
        switch ( touch.phase )
        {
            case TouchPhase.Began:
                {
                    ProcessSwipe( SwipeState.Begin, touch.position );
                    return true;
                }
            case TouchPhase.Moved:
                {
                    ProcessSwipe( SwipeState.Moving, touch.position );
                    return true;
                }
            case TouchPhase.Ended:
                {
                    ProcessSwipe( SwipeState.End, touch.position );
                    return true;
                }
            case TouchPhase.Canceled:
                {
                    ProcessSwipe( SwipeState.Cancel, touch.position );
                    return true;
                }
        }

        return false;
    }

    /// <summary>
    /// Builds press, move and release phases from the button state and m_IsDown; with the button up
    /// and no gesture open it returns false so the joystick is read.
    /// </summary>
    protected virtual bool ProcessSwipeFromMouse()
    {
        bool l_down = Input.GetMouseButton( 0 );

        if ( l_down && !m_IsDown )
        {
            ProcessSwipe( SwipeState.Begin, Input.mousePosition );
            return true;
        }
        else if ( !l_down && m_IsDown )
        {
            ProcessSwipe( SwipeState.End, Input.mousePosition );
            return true;
        }
        else if ( l_down && m_IsDown )
        {
            ProcessSwipe( SwipeState.Moving, Input.mousePosition );
            return true;
        }

        return false;
    }


    protected virtual void ProcessSwipeFromJoystick()
    {
        // GamePad Movement
        if ( Input.GetAxis( "Horizontal" ) > 0.5f )
        {
            m_InputController.SetState( InputController.State.Right, true );
            // Marking a detection also stops any open pointer gesture from being classified again
            // or read as a tap on release.
            m_Detected = true;
        }
        else if ( Input.GetAxis( "Horizontal" ) < -0.5f )
        {
            m_InputController.SetState( InputController.State.Left, true );
            m_Detected = true;
        }

        //Handle up and down
        if ( Input.GetAxis( "Vertical" ) > 0.5f )
        {
            m_InputController.SetState( InputController.State.Up, true );
            m_Detected = true;
        }
        else if ( Input.GetAxis( "Vertical" ) < -0.5f )
        {
            m_InputController.SetState( InputController.State.Down, true );
            m_Detected = true;
        }

        if ( !Application.isMobilePlatform )
        {
            // Desktop tilt is the Tilt axis plus the acceleration x, limited to -1..1.
            m_InputController.m_Tilt = Input.GetAxis( "Tilt" );
            m_InputController.m_Tilt += Input.acceleration.x;
            m_InputController.m_Tilt = Mathf.Clamp( m_InputController.m_Tilt, -1.0f, 1.0f );
        }
    }

    protected virtual void ProcessSwipe( SwipeState state, Vector3 position )
    {
        switch ( state )
        {
            case SwipeState.Begin:
                {
                    // A second Begin while a gesture is open is ignored, keeping the first start
                    // point.
                    if ( !m_IsDown )
                    {
                        StartPoint( position );

                        // Clearing m_Detected lets this gesture be classified; once set, later
                        // movement is ignored and the release is not a tap.
                        m_Detected = false;
                    }
                }
                break;

            case SwipeState.Moving:
                {
                    // If the press was missed, the gesture starts at this position, so this first
                    // move has zero distance and cannot count as a swipe.
                    if ( !m_Detected )
                    {
                        if ( !m_IsDown )
                        {
                            StartPoint( position );
                        }

                        m_Detected = ProcessPoint( position );
                    }
                }
                break;
            case SwipeState.End:
                {
                    if ( m_IsDown )
                    {
                        // A release gets one last chance to be classified as a swipe before it is
                        // treated as a tap.
                        if ( !m_Detected )
                        {
                            m_Detected = ProcessPoint( position );
                        }

                        // Example with a 1 s tolerance: taps at 2.0 s and 2.6 s make the second a
                        // double tap, then m_TapTime is cleared so a third tap at 3.0 s is single
                        // again; Tap is set in both cases.
                        if ( !m_Detected )
                        {
                            //Tap or Double Tap
                            if ( Time.timeSinceLevelLoad - m_TapTime < m_TapTolerance )
                            {
                                m_InputController.SetState( InputController.State.DoubleTap, true );
                                m_TapTime = float.NegativeInfinity;
                            }
                            else
                            {
                                //Tap
                                m_TapTime = Time.timeSinceLevelLoad;
                            }

                            m_InputController.SetState( InputController.State.Tap, true );

                            // The tap position is where the press started, not where it ended.
                            InputController.m_TapPosition = m_NspDownAt;
                        }
                        else
                        {
                            if ( m_Debug_PressCallback != null )
                            {
                                m_Debug_PressCallback( position );
                            }
                        }
                    }

                    m_IsDown = false;
                }
                break;
            case SwipeState.Cancel:
                {
                    // A cancelled gesture ends with no tap or swipe reported.
                    m_IsDown = false;
                }
                break;
        }//end switch-case

    }//ProcessSwipe()


    private void StartPoint( Vector3 position )
    {
        m_IsDown = true;
        m_NspDownAt = position;

        if ( m_Debug_StartCallback != null )
        {
            m_Debug_StartCallback( position );
        }
    }


    private bool ProcessPoint( Vector3 position )
    {
        float dist = Vector2.Distance( position, m_NspDownAt );

        //MinDist = tolerance to the touch/mouse/joystick/keyboard
        if ( dist > m_SwipeMinDist )
        {
            // m_Aspect bounds the y part of the unit direction: at 0.6, drags within about 37
            // degrees of horizontal are sideways. A drag of (-50, 20) normalises to about (-0.93,
            // 0.37) and becomes Left; (10, 60) gives y about 0.99 and becomes Up.
            Vector2 direction = position - m_NspDownAt;
            direction.Normalize();

            //Left
            if ( direction.x < 0.0f && direction.y >= -m_Aspect && direction.y <= m_Aspect )
            {
                m_InputController.SetState( InputController.State.Left, true );
            }
            //Right
            else if ( direction.x > 0.0f && direction.y >= -m_Aspect && direction.y <= m_Aspect )
            {
                m_InputController.SetState( InputController.State.Right, true );
            }
            //Up
            else if ( direction.y > 0.0f )
            {
                m_InputController.SetState( InputController.State.Up, true );
            }
            //Down
            else if ( direction.y < 0.0f )
            {
                m_InputController.SetState( InputController.State.Down, true );
            }
            else
            {
                return false;
            }

            //Press Callback
            if ( m_Debug_PressCallback != null )
            {
                m_Debug_PressCallback( position );
            }

            return true;
        }

        return false;
    }

    private bool ProcessPointSquare( Vector3 position )
    {
        // Needs twice the usual distance and tests each axis against 0.25, so a vertical and a
        // horizontal flag can be set together: a diagonal drag normalising to (0.71, 0.71) sets
        // both Up and Right.
        float dist = Vector2.Distance( position, m_NspDownAt );

        //MinDist = tolerance to the touch/mouse/joystick/keyboard
        if ( dist > m_SwipeMinDist * 2.0f )
        {
            Vector2 direction = position - m_NspDownAt;
            direction.Normalize();


            float t = 0.25f;

            //Up/Down Priority
            if ( direction.y > t )
            {
                m_InputController.SetState( InputController.State.Up, true );
            }
            else if ( direction.y < -t )
            {
                m_InputController.SetState( InputController.State.Down, true );
            }

            //Left/Right + Up/Down
            if ( direction.x < -t )
            {
                m_InputController.SetState( InputController.State.Left, true );
            }
            else if ( direction.x > t )
            {
                m_InputController.SetState( InputController.State.Right, true );
            }

            //Press Callback
            if ( m_Debug_PressCallback != null )
            {
                m_Debug_PressCallback( position );
            }

            return true;
        }

        return false;
    }

    public void Reset()
    {
        // Clears every flag and the open gesture, and forgets the last tap so the next tap cannot
        // become a double tap.
        m_InputController.Reset();

        m_Detected = false;
        m_IsDown = false;
        m_NspDownAt = Vector3.zero;
        m_TapTime = float.NegativeInfinity;
    }
}//End Class:SwipeInterpreter
